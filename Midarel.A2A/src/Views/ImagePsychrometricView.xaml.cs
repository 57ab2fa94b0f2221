#region Resources
using System.Windows;
using Midarel.A2A.ViewModels;
#endregion

namespace Midarel.A2A.Views
{
    /// <summary>
    /// Off-screen window holding the PsychrometricChartView whose image ImagePsychrometricViewModel makes.
    /// </summary>
    public partial class ImagePsychrometricView : Window
    {
        public ImagePsychrometricView(ImagePsychrometricViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            // The chart view has no DataContextChanged hook, so the view model is given it here.
            viewModel.TargetView = PsychrometricChart;
            Left = -(Width + 15);
            Top = -(Height + 30);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ((ImagePsychrometricViewModel)this.DataContext).SetInitialChartImage();
        }
    }
}
