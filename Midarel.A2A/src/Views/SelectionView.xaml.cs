/*
 * Equipment selection control; the constructor loads its XAML content, then binds the given
 * SelectionViewModel as DataContext.
 */
using System.Windows.Controls;
using Midarel.A2A.ViewModels;

namespace Midarel.A2A.Views
{
    /// <summary>
    /// 機器選定のView
    /// </summary>
    public partial class SelectionView : UserControl
    {
        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SelectionView(SelectionViewModel viewModel)
        {
            InitializeComponent();

            // ViewにDataContext属性が無いとエラー発生するのをここで防ぐ。
            this.DataContext = viewModel;
        }
        #endregion
    }
}
