/*
 * Calculation settings window whose constructor loads its XAML content and binds the given
 * CalculationSettingViewModel as DataContext.
 */
using System.Windows;
using Midarel.A2A.ViewModels;

namespace Midarel.A2A.Views
{
    /// <summary>
    /// 計算設定画面のView
    /// </summary>
    public partial class CalculationSettingView : Window
    {

        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CalculationSettingView(CalculationSettingViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContext = viewModel;
        }

        #endregion
    }
}
