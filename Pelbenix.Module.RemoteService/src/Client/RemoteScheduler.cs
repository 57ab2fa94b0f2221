/*
 * Polls every context in the manager on a repeating cycle and sends the proxy requests that keep
 * each bank view current. Run blocks its caller: it loops until Stop clears the atomic flag,
 * handles the contexts in parallel on each pass and sleeps 5 ms between passes. Each pass compares
 * per-context send times, and per-bank times held on RemoteBankScheduleItem, against cutoffs taken
 * back from the current time. A request goes out only when its last send is older than its cutoff,
 * and that time is then reset to now. The intervals widen when process private memory is above a
 * fixed threshold or a context has more than 100 bank schedules.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.ViewLayer;
using Pelbenix.Bms.Util;
using Pelbenix.Linkers.Atomic;

namespace Pelbenix.Module.RemoteService.Protobuf.Client
{
    internal class RemoteScheduler : IRemoteScheduler
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Read on every pass; only BatteryView enables the watched-bank requests.
        /// </summary>
        public RemoteScheduleMode Mode { get; set; }

        /// <summary>
        /// Seed for a context seen for the first time: it is treated as last sent when the
        /// scheduler was built, so its first request waits until one interval has passed since
        /// construction.
        /// </summary>
        private DateTime _lastSendTimeOfRequestSysLogTime = DateTime.Now;
        private DateTime _lastSendModuleReqeustTime = DateTime.Now;
        /// <summary>
        /// Both dictionaries are keyed by the context object, so each context keeps its own timers.
        /// Being concurrent, they can be read and written from the parallel body on several
        /// threads.
        /// </summary>
        private readonly ConcurrentDictionary<object, DateTime> _lastSendSysLogTimes = new ConcurrentDictionary<object, DateTime>();
        private readonly ConcurrentDictionary<object, DateTime> _lastSendModuleTimes = new ConcurrentDictionary<object, DateTime>();
        public RemoteScheduler(RemoteContextManager container)
        {
            _container = container;
            _run = new AtomicBoolean(false);
        }

        public void Run()
        {
            // CompareAndSet makes a second concurrent Run return at once instead of starting
            // another loop. After Stop the flag is false again, so Run can be restarted.
            if (_run.CompareAndSet(false, true))
            {
                while (_run.Value)
                {
                    try
                    {
                        // Contexts are polled in parallel. System-log and module-status send
                        // times are kept per context in concurrent dictionaries.
                        System.Threading.Tasks.Parallel.ForEach(_container.RemoteContexts, remoteData =>
                        {
                            try
                            {
                                // More than 100 schedule items selects the slower intervals below;
                                // exactly 100 still uses the fastest ones.
                                bool isWorkingBank = remoteData.RemoteBankScheduleItemDic.Count > 100;
                                IRemoteProxy proxy = remoteData.Proxy;


                                DateTime now = DateTime.Now;
                                DateTime aboutTimeOfRealTime1Second;
                                DateTime aboutTimeOfRealTime2Second;
                                DateTime aboutTimeOfRealTime3Second;
                                // Memory is checked first, so above the threshold the
                                // 6/6/10-second intervals apply even to small contexts. Example
                                // for the middle case: at 12:00:05 the cutoffs are 12:00:03,
                                // 12:00:02 and 12:00:02, so a bank last polled at 12:00:02.500 is
                                // due for tier 1 but not for tiers 2 and 3.
                                if (Process.GetCurrentProcess().PrivateMemorySize64 > 420547776L)
                                {
                                    aboutTimeOfRealTime1Second = now.AddSeconds(-6);
                                    aboutTimeOfRealTime2Second = now.AddSeconds(-6);
                                    aboutTimeOfRealTime3Second = now.AddSeconds(-10);
                                }
                                else if(isWorkingBank)
                                {
                                    aboutTimeOfRealTime1Second = now.AddSeconds(-2);
                                    aboutTimeOfRealTime2Second = now.AddSeconds(-3);
                                    aboutTimeOfRealTime3Second = now.AddSeconds(-3);
                                }
                                else
                                {
                                    aboutTimeOfRealTime1Second = now.AddSeconds(-1);
                                    aboutTimeOfRealTime2Second = now.AddSeconds(-1);
                                    aboutTimeOfRealTime3Second = now.AddSeconds(-1);
                                }
                                // Module status is requested every 10 seconds, or every 2 seconds
                                // when the debugging flag in Definitions is set.
                                DateTime aboutTimeOfIoResult = now.AddSeconds(-10);

                                if (Definitions.Junhodebugging)
                                {
                                    aboutTimeOfIoResult = now.AddSeconds(-2);
                                }
                                // Each context has its own system-log timer, so every context
                                // sends its request once per interval.
                                if (_lastSendSysLogTimes.GetOrAdd(remoteData, _lastSendTimeOfRequestSysLogTime) < aboutTimeOfRealTime1Second)
                                {
                                    // The time is stamped before the send, so a request that
                                    // throws is not retried until the next interval. The system
                                    // log shares the tier-1 interval.
                                    _lastSendSysLogTimes[remoteData] = now;
                                    PackTimestampOfSystemLog t = new PackTimestampOfSystemLog()
                                    {
                                        SystemLogTimestampOfBank = remoteData.LastTimestampOfSysLogOfBank
                                    };
                                    proxy.RequestSystemLog(t);
                                }

                                

                                if (_lastSendModuleTimes.GetOrAdd(remoteData, _lastSendModuleReqeustTime) < aboutTimeOfIoResult)
                                {
                                    _lastSendModuleTimes[remoteData] = now;
                                    proxy.RequestModuleStatus();
                                }

                                // Banks within a context are served one after another. Checking
                                // the flag for each bank lets Stop end a pass before the rest of
                                // the banks are requested.
                                foreach (var schedule in remoteData.RemoteBankScheduleItemDic.Values)
                                {
                                    if (!_run.Value)
                                    {
                                        break;
                                    }

                                    BankView bankView = schedule.BankBankView;

                                    // Tier 1 also drives the watched-bank requests, which
                                    // RequestWatchingBankDatas further limits to once per second.
                                    if (schedule.LastTimeOfRealTimeData < aboutTimeOfRealTime1Second)
                                    {
                                        schedule.LastTimeOfRealTimeData = now;
                                        proxy.RequestRealTimeData(bankView.Id, bankView.BankDc.Time);

                                        proxy.RequesUpdatedDryIo(bankView.Id, bankView.Bank.DryIo);

                                        if (schedule.WatchingBankAtRealTime && Mode == RemoteScheduleMode.BatteryView)
                                        {
                                            RequestWatchingBankDatas(schedule, proxy, now);
                                        }
                                    }

                                    if (schedule.LastTimeOfRealTimeData2 < aboutTimeOfRealTime2Second)
                                    {
                                        schedule.LastTimeOfRealTimeData2 = now;
                                        proxy.RequestUpdatedAlarmStandards(bankView.Id, bankView.AlarmStandards);
                                        proxy.RequestUpdatedAlarmSummary(bankView.Id, bankView.AlarmSummary);

                                        proxy.RequestUpdatedCellStatistic(bankView.Id, bankView.CellStatistic);
                                    }

                                    if (schedule.LastTimeOfRealTimeData3 < aboutTimeOfRealTime3Second)
                                    {
                                        schedule.LastTimeOfRealTimeData3 = now;
                                        // A missing DeviceInfo is requested with timestamp 0.
                                        proxy.RequestUpdatedDeviceInfo(bankView.Id, bankView.DeviceInfo == null ? 0 : bankView.DeviceInfo.Timestamp);

                                        proxy.RequestUpdatedBankInfo(bankView.Id, bankView.BankInfo.Timestamp);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                log.Error(e.ToString());
                            }
                        });

                        // Passes follow each other with only a 5 ms pause, so the stored
                        // timestamps, not the loop rate, set how often requests go out.
                        Thread.Sleep(5);
                    }
                    catch (Exception e)
                    {
                        // Errors outside a context body are logged, and the loop keeps running
                        // until Stop.
                        log.Error(e.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// A watched bank gets at most one set of requests per second. The first call after
        /// watching is switched on sees DateTime.MinValue and asks for the full DC list and cell
        /// list. Later calls pass the bank view's last DC-list and cell-update times, and in the
        /// ems program type they also request the external settings.
        /// </summary>
        private static void RequestWatchingBankDatas(RemoteBankScheduleItem schedule, IRemoteProxy proxy, DateTime now)
        {
            DateTime lastTimeOfBankWatching = schedule.LastTimeOfBankWatching;
            if (lastTimeOfBankWatching.AddSeconds(1.0) > now)
            {
                return;
            }
            schedule.LastTimeOfBankWatching = now;
            BankView bankView = schedule.BankBankView;
            if (lastTimeOfBankWatching == DateTime.MinValue)
            {
                log.Debug("request init watchingBankData");
                proxy.RequestBankDcList(bankView.Id);
                proxy.RequestCellList(bankView.Id);
            }
            else
            {
                log.Debug("request changed watchingBankData");
                proxy.RequestBankDcList(bankView.Id, bankView.LastBankDcListTime);
                proxy.RequestCellList(bankView.Id, bankView.LastCellUpdateTime);

                if (Definitions.ProgramType == Definitions.eProgramType.ems)
                {
                    proxy.RequestListExternalSetting(bankView.Id, null);
                }
            }
        }

        public void Stop()
        {
            _run.SetValue(false);
        }

        private readonly RemoteContextManager _container;
        private readonly AtomicBoolean _run;
    }

    /// <summary>
    /// Per-bank schedule state: three last-send times for the request tiers, plus the watched-bank
    /// flag and its time. All the times start at DateTime.MinValue, so every tier fires on the
    /// first pass.
    /// </summary>
    public class RemoteBankScheduleItem
    {
        private readonly BankView _bankView;
        private bool _watchingBankAtRealTime;

        public BankView BankBankView
        {
            get
            {
                return _bankView;
            }
        }

        public DateTime LastTimeOfRealTimeData { get; set; }
        public DateTime LastTimeOfRealTimeData2 { get; set; }
        public DateTime LastTimeOfRealTimeData3 { get; set; }

        public bool WatchingBankAtRealTime
        {
            get { return _watchingBankAtRealTime; }
            // Turning watching on, even when it is already on, resets LastTimeOfBankWatching to
            // MinValue, so the next watched request is a full one rather than an incremental one.
            // Turning it off leaves the time as it is.
            set
            {
                if (value)
                {
                    LastTimeOfBankWatching = DateTime.MinValue;
                }

                _watchingBankAtRealTime = value;
            }
        }

        public DateTime LastTimeOfBankWatching { get; set; }
        

        public RemoteBankScheduleItem(BankView bankView)
        {
            _bankView = bankView;
        }
    }
}
