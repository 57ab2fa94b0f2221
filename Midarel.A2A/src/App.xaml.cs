using System.Windows;
using CommonServiceLocator;
using Microsoft.Practices.Prism.Regions;
using Midarel.A2A.Views;
using Unity;

namespace Midarel.A2A
{
    /// <summary>
    /// The program: creates the Unity container and the service locator over it, shows the splash
    /// while the shell is made and MainModule fills its regions, then shows the shell.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            IUnityContainer container = new UnityContainer();
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(container));
            container.RegisterInstance<IRegionManager>(new RegionManager());

            var splash = container.Resolve<SplashView>();
            splash.Show();

            // The shell is made first, so its regions exist when the module navigates into them and
            // the tab views are made before the module loads the default settings.
            var shell = new Shell();
            container.Resolve<MainModule>().Initialize();

            this.MainWindow = shell;
            shell.Show();
            splash.Close();
        }
    }
}
