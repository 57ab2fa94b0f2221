using System.Windows;

namespace Midarel.A2A.ViewModels
{
    /// <summary>
    /// A view model that holds a reference to its view.
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// The view this view model works on.
        /// </summary>
        FrameworkElement TargetView { get; set; }
    }
}
