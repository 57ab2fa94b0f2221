/*
 * Output settings window that binds an OutputViewModel as DataContext and passes itself to any
 * IView data context as its TargetView.
 */
using System.Windows;
using Midarel.A2A.ViewModels;

namespace Midarel.A2A.Views
{
    /// <summary>
    /// 出力設定画面のView
    /// </summary>
    public partial class OutputView : Window
    {
        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public OutputView(OutputViewModel viewModel)
        {
            this.InitializeComponent();

            // ViewにDataContext属性が無いとエラー発生するのをここで防ぐ。
            this.DataContext = viewModel;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Any new DataContext that implements IView receives this window as TargetView; other
        /// contexts, null included, are left untouched.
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
