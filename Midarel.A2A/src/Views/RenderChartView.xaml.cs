/*
 * Report chart control that binds a ReportViewModel in its constructor or starts without one, and
 * passes itself to any IView data context as TargetView.
 */
using System.Windows;
using Midarel.A2A.ViewModels;

namespace Midarel.A2A.Views
{
    /// <summary>
    /// レポート画面のView
    /// </summary>
    public partial class RenderChartView : System.Windows.Controls.UserControl
    {
        #region Public Methods

        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RenderChartView(ReportViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContext = viewModel;
        }

        public RenderChartView()
        {
            this.InitializeComponent();
        }

        #endregion

        #endregion
        #region Public Methods

        /// <summary>
        /// The control itself becomes TargetView here, not its window; a null or non-IView
        /// DataContext is ignored.
        /// </summary>
        public void Control_DataContextChanged(
            object sender,
            DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is IView)
            {
                ((IView)this.DataContext).TargetView = this;
            }
        }

        #endregion

    }
}
