/*
 * User control for the operation area that only loads its XAML content; it takes no view model and
 * sets no DataContext.
 */
using System.Windows.Controls;

namespace Midarel.A2A.Views
{
    /// <summary>
    /// 操作領域View
    /// </summary>
    public partial class ContentsView : UserControl
    {
        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ContentsView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
