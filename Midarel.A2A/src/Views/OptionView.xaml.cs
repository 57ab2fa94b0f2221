/*
 * Option screen control; the constructor loads its XAML content, then binds the given
 * OptionViewModel as DataContext.
 */
using System.Windows.Controls;
using Midarel.A2A.ViewModels;

namespace Midarel.A2A.Views
{
    /// <summary>
    /// オプション画面のView
    /// </summary>
    public partial class OptionView : UserControl
    {
        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public OptionView(OptionViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContext = viewModel;
        }

        #endregion
    }
}
