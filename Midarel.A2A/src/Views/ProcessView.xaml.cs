/*
 * Shows the processing view with its view model. When the data context implements IView, it gets a
 * reference back to this window through TargetView.
 */
#region using

using System.Windows;
using System.Windows.Controls;
using Midarel.A2A.ViewModels;
using Midarel.A2A.Views;

#endregion

namespace Midarel.A2A.Views
{
    /// <summary>
    ///     空調負荷処理システム 処理中画面
    /// </summary>
    public partial class ProcessView
    {
        #region constructor

        /// <summary>
        ///     空調負荷処理システム 処理中画面クラスのコンストラクタ
        /// </summary>
        /// <param name="viewModel">処理中画面ViewModelオブジェクト</param>
        public ProcessView(ProcessViewModel viewModel)
        {
            this.InitializeComponent();
            // Setting DataContext here raises DataContextChanged, which is where the view model
            // receives its TargetView.
            this.DataContext = viewModel;
        }

        #endregion

        #region event

        /// <summary>
        ///     DataContextChangedイベントハンドラ
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">イベント引数</param>
        public void Control_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only view models implementing IView get the back reference; other data contexts are
            // left alone.
            if (this.DataContext is IView)
            {
                ((IView)this.DataContext).TargetView = this;
            }
        }

        #endregion
    }
}
