/*
 * Serves remote clients over one listening linker and relays their requests and alarm notices. The
 * constructor wraps a ResponseLinkService and subscribes to the shared AlarmObserver; Init sets up
 * the listener and Start begins accepting. Each accepted link is handed to the response service.
 * Alarm updates are packed into a protobuf notice and published through it. The public events only
 * forward subscriptions to the inner response service, so callers attach straight to its request
 * events.
 */
using System;
using Autofac;
using Pelbenix.Bms.AlarmService;
using Pelbenix.Bms.Remote;
using Pelbenix.Linkers;
using Pelbenix.Linkers.Delegates;
using Pelbenix.Module.RemoteService.Protobuf;
using Pelbenix.Module.RemoteService.Protobuf.Server;
using Pelbenix.Bms.Domain;
using Pelbenix.Event.EventHandlers;

namespace LorraVan.Remote
{
    public class RemoteResponseService
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private readonly IComponentContext _container;

        /// <summary>
        /// Set by Init; Start needs it, and Stop disposes it and sets it back to null.
        /// </summary>
        private ListenManager _listenManager;


        private readonly IRemoteLinkService _responseService;

        private readonly AlarmObserver _alarmObserver;
        
        /// <summary>
        /// Add and remove go straight to the inner service, so the handler is stored there and
        /// raised by it; the events below work the same way.
        /// </summary>
        public event GuidHandler RequestRecordDataByBankId
        {
            add => _responseService.RequestRecordDataByBankId += value;
            remove => _responseService.RequestRecordDataByBankId -= value;
        }

        public event GuidHandler RequestMeasuringResistanceByBankId
        {
            add => _responseService.RequestMeasuringResistanceByBankId += value;
            remove => _responseService.RequestMeasuringResistanceByBankId -= value;
        }

        public event GuidHandler RequestResetByBankId
        {
            add => _responseService.RequestResetByBankId += value;
            remove => _responseService.RequestResetByBankId -= value;
        }

        public event GuidHandler RequestStopMeasuringByBankId
        {
            add => _responseService.RequestStopMeasuringByBankId += value;
            remove => _responseService.RequestStopMeasuringByBankId -= value;
        }

        public event EventHandler OidListChanged
        {
            add => _responseService.OidListChanged += value;
            remove => _responseService.OidListChanged -= value;
        }

        public event PeriodHandler ChangePeriodByBankId
        {
            add => _responseService.ChangePeriodByBankId += value;
            remove => _responseService.ChangePeriodByBankId -= value;
        }
        public event GuidHandler DCAlarmSet2DevByBankId
        {
            add => _responseService.DCAlarmSet2DevByBankId += value;
            remove => _responseService.DCAlarmSet2DevByBankId -= value;
        }
        public event GuidHandler CellAlarmSet2DevByBankId
        {
            add => _responseService.CellAlarmSet2DevByBankId += value;
            remove => _responseService.CellAlarmSet2DevByBankId -= value;
        }
        public event GuidHandler AlarmRefUpdateByBankId
        {
            add => _responseService.AlarmRefUpdateByBankId += value;
            remove => _responseService.AlarmRefUpdateByBankId -= value;
        }
        
        public RemoteResponseService(IComponentContext container)
        {
            _container = container;
            _responseService = new ResponseLinkService(container);
            _alarmObserver = AlarmObserver.Instance;
            // The subscription is made at construction, so alarms are packed and published even
            // before Init or Start, and it is not removed in Stop.
            _alarmObserver.UpdatedAlarmItem += AlarmObserverOnUpdatedAlarmItem;
        }

        public void Init()
        {
            log.Info("Init RemoteService");
            var linkerContext = _container.Resolve<ILinkerContext>();

            _listenManager = linkerContext.GetListenManager("RemoteLinker");
            _listenManager.LinkCompleted += ListenManagerOnLinkCompleted;

            var linker = linkerContext.CreateLinker("Tcp9001");
            _listenManager.AddLink(linker);
        }

        public void Start()
        {
            log.Info("Start RemoteService");
            _listenManager.StartLink();
        }

        public void Stop()
        {
            if (_listenManager != null)
            {
                _listenManager.Dispose();
                _listenManager = null;
            }

        }

        private void ListenManagerOnLinkCompleted(ILinker linker)
        {
            log.Info("link remote : {0}:{1}", linker.LinkerName, linker.HandleKeyword);
            // The response service receives each linker with no other check.
            _responseService.Add(linker);
        }

        private void AlarmObserverOnUpdatedAlarmItem(AlarmObserver observer, AlarmItem item)
        {
            var pack = ProtoPack.AlarmNotifyCatePack(item.TargetId, item);
            
            // The trace message is built only when tracing is on, so its formatting is skipped
            // otherwise.
            if (log.IsTraceEnabled)
            {
                log.Trace("Notify Alarm [{0} / {1} / {2}]", pack.Category, pack.Msg, pack.Type);
            }

            // The packed notice goes to the response service, whose Publish decides which linked
            // clients receive it.
            _responseService.Publish(pack);
        }
        
        
    }
}
