using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace LorraVan
{
    /// <summary>
    /// Found by ManagedInstallerClass (--install / --uninstall): installs Snet2Demone as an
    /// automatically started service under the local system account.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller
            {
                ServiceName = Snet2Demone.Name,
                DisplayName = Snet2Demone.Name,
                StartType = ServiceStartMode.Automatic
            });
        }
    }
}
