using System.Collections.Generic;

namespace Pelbenix.Bms.AlarmService
{
    /// <summary>
    /// Holds the offline BQMS modules of all banks: the server's BQMS proxies update the list,
    /// a remote client sets it from the server's answer. Several threads use the list, so users
    /// lock this instance around each access.
    /// </summary>
    public class BqmsModuleObserver
    {
        private static readonly BqmsModuleObserver _instance = new BqmsModuleObserver();

        public static BqmsModuleObserver Instance => _instance;

        public List<ModuleStatus> listModuleStatus { get; private set; } = new List<ModuleStatus>();

        public void SetListModuleStatus(List<ModuleStatus> list)
        {
            lock (this)
            {
                listModuleStatus = list ?? new List<ModuleStatus>();
            }
        }
    }
}
