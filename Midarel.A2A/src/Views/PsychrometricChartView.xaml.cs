/*
 * Psychrometric chart control with two constructors: one binds the given
 * PsychrometricChartViewModel as DataContext, and the parameterless one only loads the XAML,
 * leaving DataContext to be set later, as ImagePsychrometricViewModel does.
 */
using System.Windows.Controls;
using Midarel.A2A.ViewModels;

namespace Midarel.A2A.Views
{
    /// <summary>
    /// 湿度図のView
    /// </summary>
    public partial class PsychrometricChartView : UserControl
    {
        #region Constructors

        /// <summary>
        /// 外から追加したbindとマッチする
        /// </summary>
        public PsychrometricChartView(PsychrometricChartViewModel viewModel)
        {
            InitializeComponent();

            // ViewにDataContext属性が無いとエラー発生するのをここで防ぐ。
            this.DataContext = viewModel;
        }

        /// <summary>
        /// デザイン作成用のコード
        /// </summary>
        public PsychrometricChartView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
