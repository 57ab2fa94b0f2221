/*
 * Holds one shared instance per process, built lazily on the first read of Instance, with the
 * containers and maps the server layer shares. Reset builds all the containers and maps anew but
 * leaves RepositoryContainer, ModbusService and the event subscribers untouched.
 * RepositoryContainer stays null until InitRepositoryContainer is called, so TryGetInfoRepository
 * returns false before that. Device additions and removals are announced through the AddDevice and
 * RemoveDevice events.
 */
using NLog;
using System;
using System.Collections.Concurrent;
using System.Threading;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Bms.ServerLayer
{
    public class ServerContext
    {
        public event DeviceIdHandler AddDevice;
        public event DeviceIdHandler RemoveDevice;

        public BankDbContainer BankDbContainer { get; private set; }

        public DeviceToBankMap DeviceToBankMap { get; private set; }

        public ConcurrentDictionary<string, Guid> KeyDeviceIdMap { get; private set; }

        public DeviceContainer DeviceContainerWithRegisted { get; private set; }

        public DeviceChannelContainer DeviceChannelContainer { get; private set; }

        public DeviceContainer DeviceContainerWithoutRegisted { get; private set; }

        public SystemLogContainer SystemLogContainer { get; private set; }

        public IRepositoryContainer RepositoryContainer { get; private set; }

        public IModbusService ModbusService{ get; set; }

        public ConcurrentDictionary<Guid, Thread> SnmpThreahMap { get; set; }

        #region 构造器

        /// <summary>
        /// Lazy&lt;T&gt; built with only a factory is thread-safe by default, so the private
        /// constructor runs once even if several threads read Instance at the same time.
        /// </summary>
        private static readonly Lazy<ServerContext> Lazy = new Lazy<ServerContext>(() => new ServerContext());

        public static ServerContext Instance => Lazy.Value;

        private ServerContext()
        {
            Reset();
        }

        /// <summary>
        /// Swaps in new objects rather than clearing the old ones, so code that kept a reference to
        /// an earlier container still sees the old contents.
        /// </summary>
        public void Reset()
        {
            BankDbContainer = new BankDbContainer();
            // Must come after the new BankDbContainer is created, because the map is built over
            // that exact instance.
            DeviceToBankMap = new DeviceToBankMap(BankDbContainer);
            KeyDeviceIdMap = new ConcurrentDictionary<string, Guid>();

            DeviceChannelContainer = new DeviceChannelContainer();


            DeviceContainerWithRegisted = new DeviceContainer();
            DeviceContainerWithoutRegisted = new DeviceContainer();
            SystemLogContainer = new SystemLogContainer();
            SnmpThreahMap = new ConcurrentDictionary<Guid, Thread>();
        }
        #endregion


        /// <summary>
        /// Succeeds only when the bank exists and has DeviceInfo; an unknown bank, or a bank with
        /// no DeviceInfo, gives false and Guid.Empty.
        /// </summary>
        public bool TryGetDeviceIdByBankID(Guid bankId,out Guid deviceId)
        {
            if(BankDbContainer.TryGetBank(bankId,out Bank bank))
            {
                if(bank.DeviceInfo!=null)
                {
                    deviceId = bank.DeviceInfo.Id;
                    return true;
                }
            }
            deviceId = Guid.Empty;
            return false;
        }

        public bool TryGetInfoRepository(out IInfoRepository infoRepository)
        {
            if (RepositoryContainer != null)
            {
                infoRepository = RepositoryContainer.InfoRepository;
                return true;
            }

            infoRepository = null;
            return false;
        }

        public void InitRepositoryContainer(IRepositoryContainer repositoryContainer)
        {
            RepositoryContainer = repositoryContainer;
        }

        public void NotifyAddDevice(Guid deviceId)
        {
            // With no subscribers the null-conditional call does nothing, and handlers run on the
            // caller's thread.
            AddDevice?.Invoke(this,deviceId);
        }

        public void NoitfyRemoveDevice(Guid deviceId)
        {
            RemoveDevice?.Invoke(this,deviceId);
        }



        public delegate void DeviceIdHandler(ServerContext context,Guid deviceId);
    }
}
