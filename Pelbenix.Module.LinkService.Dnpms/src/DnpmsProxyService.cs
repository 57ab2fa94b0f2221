/*
 * Keeps one DnpmsProxy per registered DnpLma or DnpPms device and copies the readings those
 * proxies report into the device's bank record. Init loads devices that are already registered.
 * The server context's AddDevice and RemoveDevice events keep the set in step as devices come and
 * go. DoRun is the periodic tick: for each online, registered proxy it may start a resistance
 * measurement and asks for all data at most about once a second. Proxy events flow into the two
 * handlers, which resolve the bank through TryGetBankDa and write timestamped values into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using NLog;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Linkers;
using Pelbenix.Module.LinkService.Dnpms.Proxy;

namespace Pelbenix.Module.LinkService.Dnpms
{
    public class DnpmsProxyService
    {
        #region Fields & Constructor

        private static readonly ILogger log = LogManager.GetCurrentClassLogger();

        private readonly IComponentContext _container;

        private readonly DnpmsProxyContainer _proxyContainer;
        private readonly ILinkerContext      _linkerContext;
        private readonly ServerContext       _serverContext;

        /// <summary>
        /// The context must supply ILinkerContext and ServerContext, because both are resolved
        /// here.
        /// </summary>
        public DnpmsProxyService(IComponentContext container)
        {
            _container = container;

            _linkerContext = _container.Resolve<ILinkerContext>();

            _serverContext = _container.Resolve<ServerContext>();
            // Only DnpLma and DnpPms devices found in the registered container get a proxy; any
            // other device type is ignored.
            _serverContext.AddDevice    += (context, id) =>
                                           {
                                               if (_serverContext.DeviceContainerWithRegisted.TryGet(id, out var deviceInfo))
                                               {
                                                   if (deviceInfo.DeviceType == DeviceType.DnpLma || deviceInfo.DeviceType == DeviceType.DnpPms)
                                                   {
                                                       AddDevice(deviceInfo);
                                                   }
                                               }
                                           };
            // This handler reads _proxyContainer when the event fires, not when it is subscribed.
            // A device with no proxy is skipped, and a removed proxy is released.
            _serverContext.RemoveDevice += (context, id) =>
                                           {
                                               if (_proxyContainer.Remove(id, out DnpmsProxy proxy1))
                                               {
                                                   proxy1.Release();
                                               }
                                           };
            _proxyContainer = new DnpmsProxyContainer();
        }

        #endregion

        #region Start & Stop

        /// <summary>
        /// All DnpLma devices are added first, then all DnpPms devices.
        /// </summary>
        public void Init()
        {
            var lmaDevices = _serverContext.DeviceContainerWithRegisted.ToList(DeviceType.DnpLma);
            var pmsDevices = _serverContext.DeviceContainerWithRegisted.ToList(DeviceType.DnpPms);

            foreach (var deviceInfo in lmaDevices)
                AddDevice(deviceInfo);

            foreach (var deviceInfo in pmsDevices)
                AddDevice(deviceInfo);
        }

        /// <summary>
        /// Each device gets its own single-use TCP linker built from LinkInfo. The proxy goes into
        /// the container keyed by its Id, replacing any proxy already stored under that Id. Its
        /// events are subscribed before Connect is called.
        /// </summary>
        public void AddDevice(DeviceInfo deviceInfo)
        {
            var dnpmsLinker = _linkerContext.CreateSingleUseLinker($"c=tcp://{deviceInfo.LinkInfo}");
            var dnpmsProxy  = new DnpmsProxy(deviceInfo, dnpmsLinker);

            _proxyContainer.Add(dnpmsProxy);

            ResistEvents(dnpmsProxy);

            dnpmsProxy.Connect();
        }

        #endregion

        #region Public

        /// <summary>
        /// Returns false only when no proxy has this Id. Otherwise the request is forwarded and
        /// true is returned.
        /// </summary>
        public bool RequestMeasuringResistance(Guid proxyId)
        {
            if (!_proxyContainer.TryGet(proxyId, out DnpmsProxy dnpmsProxy))
                return false;

            dnpmsProxy.RequestMeasureResistance();

            return true;
        }

        /// <summary>
        /// One DateTime.Now is taken for the whole pass, so every proxy is compared against the
        /// same instant. A snapshot list is iterated, so the container can change during the loop.
        /// </summary>
        public void DoRun()
        {
            var dt = DateTime.Now;

            foreach (var dnpmsProxy in _proxyContainer.ToList())
            {
                var deviceInfo = dnpmsProxy.DeviceInfo;

                // Devices that are unregistered or not Online get no requests at all, not even the
                // data poll.
                if (!deviceInfo.IsNotRegisted && deviceInfo.MonitorState == MonitorState.Online)
                {
                    // 측정 요청
                    if (deviceInfo.DeviceState == DeviceState.NORMAL)
                    {
                        // 측정 시작
                        if (deviceInfo.LastMeasuringResistanceTime.AddMinutes(deviceInfo.Period) < dt)
                        {
                            log.Debug("내부저항 측정 시작 {0}, {1}, {2}", dt, deviceInfo.DeviceType, deviceInfo.LinkInfo);
                            dnpmsProxy.RequestMeasureResistance();
                        }
                    }

                    // 모든 데이터를 요청한다.
                    if (dt >= dnpmsProxy.LastRequestTime.AddSeconds(1))
                    {
                        dnpmsProxy.UpdateRequestTime();
                        dnpmsProxy.RequestAll();
                    }
                }
            }
        }

        /// <summary>
        /// The container is emptied before any proxy is disposed, so DoRun and lookups stop finding
        /// the proxies first.
        /// </summary>
        public void Reset()
        {
            var proxies = _proxyContainer.ToList();
            _proxyContainer.Clear();
            foreach (var proxy in proxies)
            {
                proxy.Dispose();
            }
        }

        #endregion

        #region Helper

        private void ResistEvents(DnpmsProxy dnpmsProxy)
        {
            dnpmsProxy.RecvDnpmsData += DnpmsProxyOnRecvDnpmsData;
            dnpmsProxy.RecvResist    += DnpmsProxyOnRecvResist;
        }

        /// <summary>
        /// Both cell resistances share one timestamp and are written to cells 1 and 2. Nothing is
        /// written if no bank is mapped.
        /// </summary>
        private void DnpmsProxyOnRecvResist(DnpmsProxy dnpmsProxy, Model.MeasuringResistance resist)
        {
            log.Trace("dnpmsProxy({0}) on resistance : {1}", dnpmsProxy.Keyword, resist);

            if (!TryGetBankDa(dnpmsProxy, out var bankDb))
                return;

            var timestamp = DateTime.Now;
            var r1        = new Resistance { Value = resist.Cell1Resistance, Time = timestamp };
            var r2        = new Resistance { Value = resist.Cell2Resistance, Time = timestamp };
            bankDb.SetCellResistance(r1, 1, timestamp);
            bankDb.SetCellResistance(r2, 2, timestamp);
        }

        /// <summary>
        /// The values are written as received; the Has* flags are not checked here. The DC bank
        /// voltage, ambient temperature and both cell voltages all carry one shared timestamp.
        /// </summary>
        private void DnpmsProxyOnRecvDnpmsData(DnpmsProxy dnpmsProxy, Model.DnpmsData data)
        {
            log.Trace("dnpmsProxy({0}) on data : {1}", dnpmsProxy.Keyword, data);

            if (!TryGetBankDa(dnpmsProxy, out var bankDb))
                return;

            var timestamp = DateTime.Now;
            var dcar      = new BankDc { Voltage = data.TotalVoltage, Time = timestamp };
            var env       = new AmbientTemp { Value = data.AmbientTemp, Time = timestamp };
            var volts     = new[]
                            {
                                new Voltage { Value = data.Cell1Voltage, Time = timestamp },
                                new Voltage { Value = data.Cell2Voltage, Time = timestamp },
                            };
            bankDb.BankDc      = dcar;
            bankDb.AmbientTemp = env;
            bankDb.SetCellVoltage(volts, 1, 0);
        }

        /// <summary>
        /// Looks the bank up by the proxy Id with key 1. On a miss, a warning is logged only if
        /// more than two minutes have passed since the proxy's last such warning. For example,
        /// after a warning at 10:00, a miss at 10:01 stays silent and a miss at 10:02:01 logs
        /// again.
        /// </summary>
        private bool TryGetBankDa(DnpmsProxy dnpmsProxy, out Bms.DataAccessLayer.BankDb bankDb)
        {
            if (_serverContext.DeviceToBankMap.TryGet(dnpmsProxy.Id, 1, out bankDb))
                return true;

            var now = DateTime.Now;
            if ((now - dnpmsProxy.LastestErrorTimeOfNotFoundBank).TotalMinutes > 2)
            {
                log.Warn("DnpmsProxy({0}:[{1}])에 대한 뱅크를 찾을수 없습니다.", dnpmsProxy.Keyword, dnpmsProxy.Id);
                dnpmsProxy.LastestErrorTimeOfNotFoundBank = now;
            }

            return false;
        }

        #endregion
    }
}
