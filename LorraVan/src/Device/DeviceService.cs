/*
 * Sits between device network links and the device-type services that speak each device family's
 * protocol. Init opens a listen manager on two device linkers, and Start begins accepting
 * connections and starts a one-second timer. Each completed link is looked up by its key. A known,
 * registered device is bound to the BDS, IPQMS or BQMS proxy service by its type; anything else
 * waits in a keyed table of unregistered linkers. Requests from above are routed by device type to
 * those services or to DeviceSnmpService. When a device is registered later through
 * ServerContext.AddDevice, its waiting linker is bound.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Pelbenix.BMS;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Linkers;
using Pelbenix.Module.LinkService.Bds;
using Pelbenix.Module.LinkService.Bds.Proxy;
using Pelbenix.Module.LinkService.Ipqms;

namespace LorraVan.Device
{
    public class DeviceService
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Kept so Init can resolve the linker context after construction.
        /// </summary>
        private readonly IComponentContext _container;

        /// <summary>
        /// Set by Init and used by Start, so Init must run first; Stop disposes it and sets it back
        /// to null.
        /// </summary>
        private ListenManager _listenManager;

        private readonly ServerContext _serverContext;

        /// <summary>
        /// Linkers that connected with no registered device, keyed by the same link key that
        /// TempSaveUnregistDeviceLinker stores as DeviceInfo.LinkInfo; that key is how
        /// ServerContextOnAddDevice and LinkerOnLinkClosed find them again.
        /// </summary>
        private readonly ConcurrentDictionary<string, ILinker> _unregistLinkerDic = new ConcurrentDictionary<string, ILinker>();

        private readonly BqmsProxyService _bqmsProxyService;
        private readonly BdsLinkService _bdsLinkService;
        private readonly IpqmsLinkService _ipqmsLinkService;

        /// <summary>
        /// Created in Start and disposed in Stop.
        /// </summary>
        private Timer _timer;

        public DeviceService(IComponentContext container)
        {
            _container = container;
            _serverContext = container.Resolve<ServerContext>();
            // Subscribing here means a device registered at any time after construction can take
            // over a linker still waiting in _unregistLinkerDic.
            _serverContext.AddDevice += ServerContextOnAddDevice;
            _bqmsProxyService = new BqmsProxyService(container);
            _bdsLinkService = new BdsLinkService(container.Resolve<ILinkerContext>(), new BdsProxyProcessor(), new BdsProxyContainer());
            _ipqmsLinkService = new IpqmsLinkService(container.Resolve<ILinkerContext>());
        }

        public void Init()
        {
            log.Info("Init DeviceService");
            var linkerContext = _container.Resolve<ILinkerContext>();
            _listenManager = linkerContext.GetListenManager("Device Linkers");
            // The handler is attached before any link is added or started, so no completed link is
            // missed.
            _listenManager.LinkCompleted += ListenManagerOnLinkCompleted;

            //連接DeviceSocket端Port號為9000
            var linker = linkerContext.CreateLinker("Tcp9000");
            //連接DeviceSocket端Port號為4917
            var linker2 = linkerContext.CreateLinker("Tcp4917");
            //Port號為9000或4917的Device有連接任一port即可
            _listenManager.AddLink(linker);
            _listenManager.AddLink(linker2);
        }

        public void Start()
        {
            log.Info("Start DeviceService");
            // Accepting starts only here; until then the linkers added in Init receive nothing.
            _listenManager.StartLink();

            // One two-byte message instance is built once and written again on every tick.
            var idleMsg = new WriteMessage
            {
                MessageData = new byte[2],
                MsgSize = 2
            };
            // The first tick comes after 1000 ms and then every 1000 ms; each tick writes the idle
            // message to every linker still waiting unregistered, while bound linkers are not
            // written to here.
            _timer = new Timer(state =>
            {
                foreach (var keyValuePair in _unregistLinkerDic)
                {
                    keyValuePair.Value.WriteMessage(idleMsg);
                }
            }, null, 1000, 1000);
        }

        public void Stop()
        {
            // The null check lets Stop run even if Init never ran.
            if (_listenManager != null)
            {
                _listenManager.Dispose();
                _listenManager = null;
            }

            _timer.Dispose();
            _timer = null;
        }

        /// <summary>
        /// Only BDS_ICOM is sent to the BDS service, which gives the result; every other type
        /// returns false without sending anything.
        /// </summary>
        public bool RequestFirmware(DeviceType type, Guid proxyId)
        {
            switch (type)
            {
                case DeviceType.BDS_ICOM:
                    return _bdsLinkService.RequestFirmwareVersion(proxyId);
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// BDS_ICOM and IPQMS pass on their service's result; any other type, BDS_PRO included,
        /// returns false.
        /// </summary>
        public bool RequestRecordData(DeviceType type, Guid proxyId)
        {
            switch (type)
            {
                case DeviceType.BDS_ICOM:
                    return _bdsLinkService.RequestRecordData(proxyId);
                case DeviceType.IPQMS:
                    return _ipqmsLinkService.RequestRecordData(proxyId);
                default:
                    break;
            }

            return false;
        }
        /// <summary>
        /// For the SNMP group the device is found through ServerContext by proxy id and its stored
        /// status is set to MEASURING_RESISTANCE, so nothing is written to a linker here; the
        /// guarded case also catches any other type that IsSnmpDevice accepts. Types not matched
        /// fall through silently.
        /// </summary>
        public void RequestMeasuringResistance(DeviceType type, Guid proxyId)
        {
            switch (type)
            {
                case DeviceType.CMU:
                case DeviceType.BQMS:
                case DeviceType.GRS680:
                    _bqmsProxyService.RequestMeasuringResistance(proxyId);
                    break;
                case DeviceType.IPQMS:
                    _ipqmsLinkService.RequestStartMeasuring(proxyId);
                    break;
                case DeviceType.BDS_ICOM:
                case DeviceType.BDS_PRO:
                    _bdsLinkService.RequestStartMeasuring(proxyId);
                    break;
                case DeviceType.HMU:
                case DeviceType.ST:
                case DeviceType.TS:
                case DeviceType.TU:
                case DeviceType.NAU:
                case DeviceType snmpType when DeviceSnmpService.IsSnmpDevice(snmpType):
                    //중앙 snmp db영역 변경하여 명령 수행.
                    DeviceSnmpService.SetStatus(
                        DeviceSnmpService.DeviceInfoFromProxyId(_serverContext, proxyId),
                        DeviceState.MEASURING_RESISTANCE);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only the BQMS-family types and the SNMP group have a reset; HMU and ST are not listed,
        /// so they are reset only if IsSnmpDevice accepts them, and other types are ignored.
        /// </summary>
        public void RequestReset(DeviceType type, Guid proxyId)
        {
            switch (type)
            {
                case DeviceType.CMU:
                case DeviceType.BQMS:
                case DeviceType.GRS680:
                    _bqmsProxyService.RequestReset(proxyId);
                    break;
                case DeviceType.TS:
                case DeviceType.TU:
                case DeviceType.NAU:
                case DeviceType snmpType when DeviceSnmpService.IsSnmpDevice(snmpType):
                    //중앙 snmp db영역 변경하여 명령 수행.
                    DeviceSnmpService.SetReset(DeviceSnmpService.DeviceInfoFromProxyId(_serverContext, proxyId));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Measuring is stopped by setting an SNMP device's stored status back to NORMAL; CMU, BQMS
        /// and GRS680 have no case and are ignored.
        /// </summary>
        public void RequestStopMeasuring(DeviceType type, Guid proxyId)
        {
            switch (type)
            {
                case DeviceType.IPQMS:
                    _ipqmsLinkService.RequestStopMeasuring(proxyId);
                    break;
                case DeviceType.BDS_ICOM:
                case DeviceType.BDS_PRO:
                    _bdsLinkService.RequestStopMeasuring(proxyId);
                    break;
                case DeviceType.HMU:
                case DeviceType.ST:
                case DeviceType.TS:
                case DeviceType.TU:
                case DeviceType.NAU:
                case DeviceType snmpType when DeviceSnmpService.IsSnmpDevice(snmpType):
                    //중앙 snmp db영역 변경하여 명령 수행.
                    DeviceSnmpService.SetStatus(DeviceSnmpService.DeviceInfoFromProxyId(_serverContext, proxyId), DeviceState.NORMAL);
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// The branch tests only for BDS_ICOM: every other type, BDS_PRO included, goes to the
        /// IPQMS service, and NumOfUnit is not passed on in that branch.
        /// </summary>
        public void DcAlarmSetToDevice(Guid proxyId, int NumOfUnit, AlarmStandards alarm, DeviceInfo deviceinfo)
        {
            if (deviceinfo.DeviceType == DeviceType.BDS_ICOM)
            {
                _bdsLinkService.DcAlarmSetToDevice(proxyId, NumOfUnit, alarm);
            }
            else
            {
                _ipqmsLinkService.DcAlarmSetToDevice(proxyId, alarm);
            }
        }
        /// <summary>
        /// Same routing as DcAlarmSetToDevice, for cell alarm standards instead of DC ones.
        /// </summary>
        public void CellAlarmSetToDevice(Guid proxyId, int NumOfUnit, AlarmStandards alarm, DeviceInfo deviceinfo)
        {
            if (deviceinfo.DeviceType == DeviceType.BDS_ICOM)
            {
                _bdsLinkService.CellAlarmSetToDevice(proxyId, NumOfUnit, alarm);
            }
            else
            {
                _ipqmsLinkService.CellAlarmSetToDevice(proxyId, alarm);
            }
        }
        public void RequestChangePeriod(Guid proxyId, int period, DeviceType deviceType)
        {
            // Runs on the thread pool, so the caller returns at once and gets no result;
            // exceptions stay inside the task.
            Task.Factory.StartNew(() =>
            {
                if (deviceType == DeviceType.BQMS)
                {
                    //설비 주기설정 (IR 발표주기 설정)
                    _bqmsProxyService.RequestSetIrPeriodV2(proxyId, period);
                    return;
                }

                //발표주기는 모든단말DB 동일 수행. 
                if (deviceType == DeviceType.HMU || deviceType == DeviceType.ST || deviceType == DeviceType.TS || deviceType == DeviceType.TU || deviceType == DeviceType.NAU
                    || DeviceSnmpService.IsSnmpDevice(deviceType))
                {
                    DeviceSnmpService.SetPeriod(DeviceSnmpService.DeviceInfoFromProxyId(_serverContext, proxyId), period);
                    return;
                }

                // Types not handled above are offered to IPQMS first; only when it returns false
                // is the same request sent to BDS. For example, CMU has no branch of its own and
                // reaches IPQMS and then BDS.
                var rst_IPMQS = _ipqmsLinkService.RequestChangePeriod(proxyId, period);
                if (rst_IPMQS)
                {
                    return;
                }

                _bdsLinkService.RequestChangePeriod(proxyId, period);
                return;
            });
        }

        private void ListenManagerOnLinkCompleted(ILinker linker)
        {
            log.Info("link device : {0}:{1}", linker.LinkerName, linker.HandleKeyword);
            // In ModeBank the short keyword is the lookup key; otherwise the full keyword is.
            // Either way it is the key stored as LinkInfo for a waiting device.
            var linkKey = ServerOption.Instance.LinkKeyMode == LinkKeyMode.ModeBank
                ? linker.ShortKeyword
                : linker.Keyword;
            var keyDeviceIdMap = _serverContext.KeyDeviceIdMap;
            if (keyDeviceIdMap.TryGetValue(linkKey, out var deviceId))
            {
                log.Info("등록된 키에 있음. {0}", linkKey);
                if (_serverContext.DeviceContainerWithRegisted.TryGet(deviceId, out var deviceInfo))
                {
                    log.Info("등록된 장치에 존재함. {0}", deviceInfo);
                    // A channel object is kept per device id and reused across reconnects; one is
                    // created only on the first bind.
                    if (!_serverContext.DeviceChannelContainer.TryGet(deviceId, out var dc))
                    {
                        dc = new DeviceChannel(deviceId);
                        _serverContext.DeviceChannelContainer.Add(dc);
                    }
                    BindingDevice(linker, deviceInfo, dc);

                    // The close handler is attached only after binding, so a close marks the bound
                    // device offline.
                    linker.LinkClosed += LinkerOnLinkClosed;
                }
                else
                {
                    // The key points at an id that has no registered device, so the mapping is
                    // dropped and the removed id becomes the TagId, making the placeholder device
                    // reuse it.
                    keyDeviceIdMap.TryRemove(linkKey, out deviceId);
                    linker.TagId = deviceId;
                    TempSaveUnregistDeviceLinker(linkKey, linker);
                }
            }
            else
            {
                // An unknown key gets a fresh id, which becomes the id of the placeholder
                // DeviceInfo below.
                linker.TagId = Guid.NewGuid();

                TempSaveUnregistDeviceLinker(linkKey, linker);
            }
        }

        /// <summary>
        /// BDS_PRO and BDS_ICOM share the BDS service, and IPQMS has its own. Every other type,
        /// UNKNOWN included, goes to the BQMS proxy service, which is not given the channel.
        /// </summary>
        private void BindingDevice(ILinker linker, DeviceInfo deviceInfo, DeviceChannel dc)
        {
            var deviceType = deviceInfo.DeviceType;
            //8BDS, 9BMU는 동일한 Codeset이지만 Bds Service의 Codeset } Switch case부에 Bds Case 2개 추가로  변경
            switch (deviceType)
            {
                case DeviceType.BDS_PRO:
                case DeviceType.BDS_ICOM:
                    _bdsLinkService.BindLinker(linker, deviceInfo, dc);
                    break;
                case DeviceType.IPQMS:
                    _ipqmsLinkService.BindLinker(linker, deviceInfo, dc);
                    break;
                default:
                    _bqmsProxyService.BindLinker(linker, deviceInfo);
                    break;
            }
        }


        /// <summary>
        /// Stores a linker under its key until a device is registered for it. A later linker with
        /// the same key replaces the earlier one: it takes over the earlier linker's TagId so the
        /// existing placeholder DeviceInfo stays valid, and the earlier linker is unhooked and
        /// released.
        /// </summary>
        private void TempSaveUnregistDeviceLinker(string key, ILinker linker)
        {
            // Serialized: a device that opens both device ports at once is accepted on two
            // threads, and both would otherwise miss the key and make two waiting devices.
            lock (_unregistLinkerDic)
            {
                if (_unregistLinkerDic.TryGetValue(key, out var linkerTemp))
                {
                    // The same linker arriving twice is a no-op, so its close handler is not
                    // attached twice.
                    if (linkerTemp != linker)
                    {
                        linker.TagId = linkerTemp.TagId;
                        linkerTemp.LinkClosed -= LinkerOnLinkClosed;
                        linkerTemp.Release();
                        _unregistLinkerDic.TryRemove(key, out linkerTemp);
                    }
                    else return;
                }
            
                linker.LinkClosed += LinkerOnLinkClosed;
                _unregistLinkerDic.TryAdd(key, linker);

                // A placeholder exists only once per TagId; a replacing linker finds the one made
                // for its predecessor, and no new one is added.
                if (!_serverContext.DeviceContainerWithoutRegisted.TryGet(linker.TagId, out var deviceInfo))
                {
                    log.Info("등록된 키에 없어서 새로운 등록되지 않은 장비로 처리.");
                    deviceInfo = new DeviceInfo
                    {
                        Id = linker.TagId,
                        DeviceType = DeviceType.UNKNOWN,
                        LinkInfo = key,
                        MonitorState = MonitorState.Online,
                        Time = DateTime.Now,
                        IsNotRegisted = true
                    };
                    _serverContext.DeviceContainerWithoutRegisted.Add(deviceInfo);
                }
            }
        }

        /// <summary>
        /// An unregistered linker is recognised by its TagId in the unregistered container;
        /// removing its placeholder also removes the waiting linker, found by the placeholder's
        /// LinkInfo key.
        /// </summary>
        private void LinkerOnLinkClosed(ILinker linker)
        {
            if (_serverContext.DeviceContainerWithoutRegisted.TryRemove(linker.TagId, out var info))
            {
                _unregistLinkerDic.TryRemove(info.LinkInfo, out var linkerTemp);
                linkerTemp.LinkClosed -= LinkerOnLinkClosed;

                return;
            }

            // A registered device is marked Offline and Off and written back through Add; a TagId
            // found in neither container is ignored.
            if (!_serverContext.DeviceContainerWithRegisted.TryGet(linker.TagId, out var deviceInfo))
            {
                return;
            }
            deviceInfo.MonitorState = MonitorState.Offline;
            deviceInfo.DeviceState = DeviceState.Off;

            _serverContext.DeviceContainerWithRegisted.Add(deviceInfo);
        }

        private void ServerContextOnAddDevice(ServerContext context, Guid deviceId)
        {
            if (_serverContext.DeviceContainerWithRegisted.TryGet(deviceId, out var deviceInfo))
            {
                // A linker waits under the device's LinkInfo only if that string equals the link
                // key used when it connected; otherwise nothing is bound until the device connects
                // again.
                if (_unregistLinkerDic.TryRemove(deviceInfo.LinkInfo, out var linker))
                {
                    // The close handler is detached while this linker leaves the unregistered
                    // list, and attached again after binding, as for a device bound on connect.
                    linker.LinkClosed -= LinkerOnLinkClosed;

                    if (!_serverContext.DeviceChannelContainer.TryGet(deviceId, out var dc))
                    {
                        dc = new DeviceChannel(deviceId);
                        _serverContext.DeviceChannelContainer.Add(dc);
                    }
                    BindingDevice(linker, deviceInfo, dc);

                    linker.LinkClosed += LinkerOnLinkClosed;
                }
            }
        }

        /// <summary>
        /// Passes straight through to the BQMS proxy service.
        /// </summary>
        public void DoRun()
        {
            _bqmsProxyService.DoRun();
        }
    }
}
