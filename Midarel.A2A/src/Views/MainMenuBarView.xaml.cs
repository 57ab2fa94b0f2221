/*
 * Menu bar control for the main window; the constructor loads its XAML content, then binds the
 * given MainMenuBarViewModel as DataContext.
 */
using System.Windows.Controls;
using Midarel.A2A.ViewModels;

namespace Midarel.A2A.Views
{
    /// <summary>
    /// メインウィンドウのメニューView
    /// </summary>
    public partial class MainMenuBarView : UserControl
    {

        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainMenuBarView(MainMenuBarViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContext = viewModel;
        }

        #endregion
    }
}
