#region Resources
using System.Windows;
using Midarel.A2A.ViewModels;
#endregion

namespace Midarel.A2A.Views
{
    /// <summary>
    /// Screen that contains the RenderChartView which is used to send its 
    /// image to the image calculate endpoint 
    /// </summary>
    public partial class ImageCalculateView : Window
    {
        /// <summary>
        /// Initializes the ImageCalculateView with the given viewmodel and 
        /// moves it off screen
        ///     viewModel: view model that is to be used in this view
        /// </summary>
        public ImageCalculateView(ImageCalculateViewModel viewModel)
        {
            InitializeComponent();
            // Window_Loaded casts DataContext to ImageCalculateViewModel, so it must be assigned
            // before the window loads.
            DataContext = viewModel;
            // Placing the window just past the top-left of the screen keeps it out of sight while
            // it still renders the chart; a Width of 800 gives Left -815.
            Left = -(Width + 15);
            Top = -(Height + 30);
        }

        /// <summary>
        /// Sets the initial chart image once the window has loaded
        /// </summary>
        private void Window_Loaded(
            object sender, RoutedEventArgs e)
        {
            ( (ImageCalculateViewModel)this.DataContext ).
                SetInitialChartImage();
        }
    }
}
