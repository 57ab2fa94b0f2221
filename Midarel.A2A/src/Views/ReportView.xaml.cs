/*
 * Report window that binds a ReportViewModel and then sets the current thread's UI culture from
 * the view model's SelectCultureInfo.
 */
using System.Threading;
using System.Windows;
using Midarel.A2A.ViewModels;

namespace Midarel.A2A.Views
{
    /// <summary>
    /// レポート画面
    /// </summary>
    public partial class ReportView : Window
    {
        #region Public Methods
        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ReportView(ReportViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;

            // 画面用言語設定を明示指定する
            System.Threading.Thread.CurrentThread.CurrentUICulture = viewModel.SelectCultureInfo;
        }



        #endregion
        #endregion
    }
}
