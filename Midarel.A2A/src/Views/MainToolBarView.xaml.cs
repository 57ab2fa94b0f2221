/*
 * Toolbar control for the main window; the constructor loads its XAML content, then binds the
 * given MainToolBarViewModel as DataContext.
 */
using System.Windows.Controls;
using Midarel.A2A.ViewModels;

namespace Midarel.A2A.Views
{
    /// <summary>
    /// メインウィンドウのツールバーView
    /// </summary>
    public partial class MainToolBarView : UserControl
    {
        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainToolBarView(MainToolBarViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
        }

        #endregion
    }
}
