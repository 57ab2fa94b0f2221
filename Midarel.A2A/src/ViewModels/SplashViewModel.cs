using Midarel.A2A.Utilities;

namespace Midarel.A2A.ViewModels
{
    /// <summary>
    /// スプラッシュ画面のViewModel
    /// </summary>
    public class SplashViewModel
    {
        public string ApplicationName
        {
            get { return ApplicationUtility.GetAppName(); }
        }

        public string Version
        {
            get { return typeof(SplashViewModel).Assembly.GetName().Version.ToString(); }
        }
    }
}
