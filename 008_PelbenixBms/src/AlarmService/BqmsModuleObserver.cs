using System.Collections.Generic;

namespace Pelbenix.Bms.AlarmService
{
    /// <summary>
    /// Module states of the BQMS banks: written by the BQMS proxies on the server, replaced as a
    /// whole on a remote client from the server's module status reply.
    /// </summary>
    public class BqmsModuleObserver
    {
        public static BqmsModuleObserver Instance { get; } = new BqmsModuleObserver();

        public List<ModuleStatus> listModuleStatus = new List<ModuleStatus>();

        public void SetListModuleStatus(List<ModuleStatus> list)
        {
            listModuleStatus = list ?? new List<ModuleStatus>();
        }
    }
}
