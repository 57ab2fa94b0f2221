using System.Windows;

namespace Midarel.A2A.Views
{
    /// <summary>
    /// メインウィンドウ: HeaderRegion (menu and toolbar) above ContentsRegion.
    /// </summary>
    public partial class Shell : Window
    {
        public Shell()
        {
            this.InitializeComponent();
        }
    }
}
