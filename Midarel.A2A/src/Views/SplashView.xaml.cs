/*
 * Splash window whose constructor loads its XAML content and binds the given SplashViewModel as
 * DataContext.
 */
using System.Windows;
using Midarel.A2A.ViewModels;

namespace Midarel.A2A.Views
{
    /// <summary>
    /// スプラッシュ画面のView
    /// </summary>
    public partial class SplashView : Window
    {

        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SplashView(SplashViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
        }
        #endregion

    }
}
