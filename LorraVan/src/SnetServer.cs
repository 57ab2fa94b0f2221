using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using LorraVan.Device;
using LorraVan.Remote;
using Pelbenix.BMS;
using Pelbenix.Bms.AlarmService;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Bms.Util;
using Pelbenix.Linkers;
using Pelbenix.Module.DataService.MariadbMybatis;
using Pelbenix.Module.LinkService.Dnpms;
using Pelbenix.Module.Modbus;
using Pelbenix.Module.Snmpd;

namespace LorraVan
{
    /// <summary>
    /// Creates every service of the server, joins the remote requests to the services that serve
    /// them, and starts and stops them together. Settings files are read from the exe's folder.
    /// </summary>
    public class SnetServer
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public const string LinkerConfigFileName = "Linker.xml";
        public const string SnmpOptionFileName = "Snmpd.xml";

        /// <summary>
        /// Pause between DoRun passes of the device services; the next pass is armed when one ends,
        /// so a slow pass never overlaps the next.
        /// </summary>
        private const int RunInterval = 500;

        private readonly IContainer _container;
        private readonly ILinkerContext _linkerContext;
        private readonly ServerContext _serverContext;

        private IModbusService _modbusService;
        private SnmpdService _snmpdService;
        private DnpmsProxyService _dnpmsProxyService;
        private DeviceService _deviceService;
        private RemoteResponseService _remoteResponseService;
        private Timer _runTimer;
        private readonly object _runTimerLock = new object();

        public SnetServer(IContainer container)
        {
            _container = container;
            _linkerContext = container.Resolve<ILinkerContext>();
            _serverContext = container.Resolve<ServerContext>();
        }

        public void Init()
        {
            log.Info("Init SnetServer");
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            _linkerContext.LoadConfiguration(Path.Combine(baseDirectory, LinkerConfigFileName));
            // The program type picks the Modbus map and the remote and alarm variants; absent or
            // unknown keeps the current type.
            if (Enum.TryParse(ConfigurationManager.AppSettings["ProgramType"], out Definitions.eProgramType programType)
                && Enum.IsDefined(typeof(Definitions.eProgramType), programType))
            {
                Definitions.ProgramType = programType;
            }
            ServerOption.Instance.LinkKeyMode = LinkKeyMode.ModeBank;

            var repositoryContainer = new RepositoryContainer();
            _serverContext.InitRepositoryContainer(repositoryContainer);
            LoadStoredBanks(repositoryContainer);

            _modbusService = CreateModbusService();
            _serverContext.ModbusService = _modbusService;

            _snmpdService = new SnmpdService(new Option().LoadConfig(Path.Combine(baseDirectory, SnmpOptionFileName)));
            _snmpdService.Init();
            AlarmObserver.Instance.UpdatedAlarmItem += AlarmObserverOnUpdatedAlarmItem;

            _dnpmsProxyService = new DnpmsProxyService(_container);
            _dnpmsProxyService.Init();

            _deviceService = new DeviceService(_container);
            _deviceService.Init();

            _remoteResponseService = new RemoteResponseService(_container);
            JoinRemoteEvents();
            _remoteResponseService.Init();
        }

        public void Start()
        {
            if (_modbusService != null)
            {
                _modbusService.Start();
                log.Info("Start ModbusService ({0})", _modbusService.GetType().Name);
            }

            _snmpdService.Start();
            log.Info("Start SnmpdService (udp {0})", _snmpdService.Option.Port);

            _deviceService.Start();
            _remoteResponseService.Start();

            _runTimer = new Timer(DoRun, null, RunInterval, Timeout.Infinite);
            log.Info("SnetServer started");
        }

        public void Stop()
        {
            log.Info("Stop SnetServer");
            lock (_runTimerLock)
            {
                _runTimer?.Dispose();
                _runTimer = null;
            }

            _remoteResponseService?.Stop();
            _deviceService?.Stop();
            _dnpmsProxyService?.Reset();

            // Each SNMP polling thread ends once its bank is out of the container, within one pass
            // of its loop; its entry goes too, so that a later start polls again.
            foreach (var bank in _serverContext.BankDbContainer.ToBankArray())
            {
                _serverContext.BankDbContainer.TryRemove(bank.Id, out _);
            }
            foreach (var pair in _serverContext.SnmpThreahMap)
            {
                pair.Value.Join(10000);
                _serverContext.SnmpThreahMap.TryRemove(pair.Key, out _);
            }

            AlarmObserver.Instance.UpdatedAlarmItem -= AlarmObserverOnUpdatedAlarmItem;
            _snmpdService?.Stop();

            _modbusService?.Stop();
            _serverContext.ModbusService = null;
            log.Info("SnetServer stopped");
        }

        private void DoRun(object state)
        {
            try
            {
                _deviceService.DoRun();
                _dnpmsProxyService.DoRun();
                foreach (var bank in _serverContext.BankDbContainer.ToBankArray())
                {
                    _modbusService?.UpdateNetState(bank);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            lock (_runTimerLock)
            {
                _runTimer?.Change(RunInterval, Timeout.Infinite);
            }
        }

        /// <summary>
        /// EEPS programs publish the EEPS register map; the others the multi-bank map on the
        /// configured port. ModbusOff turns Modbus off.
        /// </summary>
        private IModbusService CreateModbusService()
        {
            var option = new ModbusOption();
            if (bool.TryParse(ConfigurationManager.AppSettings["ModbusOff"], out var off))
            {
                option.Off = off;
            }
            if (int.TryParse(ConfigurationManager.AppSettings["ModbusPort"], out var port))
            {
                option.Port = port;
            }

            if (option.Off)
            {
                return null;
            }

            if (Definitions.ProgramType == Definitions.eProgramType.EEPS)
            {
                return new ModbusEEPSService(_container);
            }

            var modbusService = new ModbusService(_container);
            modbusService.Option.Port = option.Port;
            return modbusService;
        }

        /// <summary>
        /// Puts the stored sites, banks and their devices back into the server context, each bank
        /// starting as a bank added by a remote client does, with its cell memos, then the open alarms.
        /// </summary>
        private void LoadStoredBanks(IRepositoryContainer repositoryContainer)
        {
            var infoRepository = repositoryContainer.InfoRepository;
            var bankDbContainer = _serverContext.BankDbContainer;

            foreach (var site in infoRepository.FindAll<Site>())
            {
                bankDbContainer.SiteDic[site.Id] = site;
            }

            var unitChannels = infoRepository.FindAll<UnitChannel>();
            var cellInfos = infoRepository.FindAll<CellInfo>();
            // Each bank comes with its device and bank info.
            foreach (var bank in infoRepository.FindAll<Bank>())
            {
                var device = bank.DeviceInfo;
                if (device == null || device.Id == Guid.Empty)
                {
                    log.Warn("bank {0} has no device, not loaded", bank.Id);
                    continue;
                }

                var alarmStandards = new AlarmStandards();
                foreach (var item in infoRepository.FindAlarmStandards(bank.Id))
                {
                    alarmStandards.SetDbData(item);
                }
                bank.AlarmStandards = alarmStandards;
                bank.DeviceChannel = new DeviceChannel(device.Id, unitChannels.Where(uc => uc.Id == device.Id).ToList());
                bank.CellList = Enumerable.Range(1, bank.NumOfCells).Select(no => new Cell { CellNo = no }).ToList();
                bank.CellInfoList = cellInfos.Where(ci => ci.BankId == bank.Id).ToList();
                bank.CellStatistic = new CellStatistic();
                bank.AlarmSummary = new AlarmSummary();
                bank.DryIo = new DryIo();
                bank.DryIo.SetEnable(null);

                bankDbContainer.InitBank(bank);

                // Keyed the way a remote client's new bank is keyed (Pelbenix.Module.RemoteService's ResponseAddNewBank).
                var linkKey = ServerOption.Instance.LinkKeyMode == LinkKeyMode.IP
                    ? device.LinkInfo.Split(':')[0]
                    : device.LinkInfo;
                _serverContext.KeyDeviceIdMap.TryAdd(linkKey, device.Id);
                _serverContext.DeviceContainerWithRegisted.Add(device);
                _serverContext.DeviceChannelContainer.Add(bank.DeviceChannel);
                _serverContext.DeviceToBankMap.RegistDeviceToBankId(device.Id, 1, bank.Id);
            }

            AlarmObserver.Instance.Init(repositoryContainer.MemRepository.FindAll<AlarmItem>());
            log.Info("loaded {0} banks, {1} sites", bankDbContainer.ToBankArray().Count, bankDbContainer.SiteDic.Count);
        }

        /// <summary>
        /// Each remote request names a bank; it is served through the bank's device.
        /// </summary>
        private void JoinRemoteEvents()
        {
            var remote = _remoteResponseService;

            remote.RequestMeasuringResistanceByBankId += bankId =>
            {
                if (TryGetDevice(bankId, out var device) && !_dnpmsProxyService.RequestMeasuringResistance(device.Id))
                {
                    _deviceService.RequestMeasuringResistance(device.DeviceType, device.Id);
                }
            };
            remote.RequestStopMeasuringByBankId += bankId =>
            {
                if (TryGetDevice(bankId, out var device))
                {
                    _deviceService.RequestStopMeasuring(device.DeviceType, device.Id);
                }
            };
            remote.RequestResetByBankId += bankId =>
            {
                if (TryGetDevice(bankId, out var device))
                {
                    _deviceService.RequestReset(device.DeviceType, device.Id);
                }
            };
            remote.RequestRecordDataByBankId += bankId =>
            {
                if (TryGetDevice(bankId, out var device))
                {
                    _deviceService.RequestRecordData(device.DeviceType, device.Id);
                }
            };
            remote.ChangePeriodByBankId += (bankId, period) =>
            {
                if (TryGetDevice(bankId, out var device))
                {
                    _deviceService.RequestChangePeriod(device.Id, period, device.DeviceType);
                }
            };
            remote.DCAlarmSet2DevByBankId += bankId =>
            {
                if (TryGetDevice(bankId, out var device) && _serverContext.BankDbContainer.TryGetBank(bankId, out var bank))
                {
                    _deviceService.DcAlarmSetToDevice(device.Id, device.NumOfUnit, bank.AlarmStandards, device);
                }
            };
            remote.CellAlarmSet2DevByBankId += bankId =>
            {
                if (TryGetDevice(bankId, out var device) && _serverContext.BankDbContainer.TryGetBank(bankId, out var bank))
                {
                    _deviceService.CellAlarmSetToDevice(device.Id, device.NumOfUnit, bank.AlarmStandards, device);
                }
            };
            remote.AlarmRefUpdateByBankId += bankId =>
            {
                if (!_serverContext.BankDbContainer.TryGetBankDb(bankId, out var bankDb))
                {
                    return;
                }

                // The cells are set again, as the Modbus service's AlarmRefUpdateApply does, so that their states
                // are judged against the new alarm references.
                foreach (var cell in bankDb.ToCellList(new DateTime()))
                {
                    bankDb.SetCellValue(cell.CellNo, new Voltage { Value = cell.Voltage.Value },
                        new Resistance { Value = cell.Resistance.Value }, new Temperature { Value = cell.Temperature.Value });
                }
            };
            // The agent reads the bank list (and OIDs) when it is built.
            remote.OidListChanged += (sender, args) =>
            {
                _snmpdService.Init();
                _snmpdService.Start();
            };
        }

        private bool TryGetDevice(Guid bankId, out DeviceInfo deviceInfo)
        {
            deviceInfo = null;
            return _serverContext.TryGetDeviceIdByBankID(bankId, out var deviceId)
                   && _serverContext.DeviceContainerWithRegisted.TryGet(deviceId, out deviceInfo);
        }

        private void AlarmObserverOnUpdatedAlarmItem(AlarmObserver observer, AlarmItem item)
        {
            _snmpdService.SendTrapV1EntSpecific(item);
        }
    }
}
