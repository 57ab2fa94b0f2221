/*
 * Schedules bank requests under the same Run and Stop contract as RemoteScheduler: Run blocks
 * while the atomic flag is set and polls all contexts in parallel, pausing 1 ms between passes. A
 * single one-second interval covers each context's system-log request and each bank's real-time
 * data, device info, alarm standards, bank info and full cell list. Watched banks in BatteryView
 * mode get DC-list requests at most once per second. Unlike RemoteScheduler, an exception that
 * escapes a pass clears the flag and is rethrown to the caller of Run.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.ViewLayer;
using Pelbenix.Linkers.Atomic;

namespace Pelbenix.Module.RemoteService.Protobuf.Client
{
    internal class RemoteSchedulerPridenixDams : IRemoteScheduler
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public RemoteSchedulerPridenixDams(RemoteContextManager container)
        {
            _container = container;
            _run = new AtomicBoolean(false);
        }

        public RemoteScheduleMode Mode { get; set; }

        public void Run()
        {
            if (_run.CompareAndSet(false, true))
            {
                try
                {
                    while (_run.Value)
                    {
                        // As in RemoteScheduler, the system-log send time is kept per context.
                        System.Threading.Tasks.Parallel.ForEach(_container.RemoteContexts, remoteData =>
                        {
                            IRemoteProxy proxy = remoteData.Proxy;

                            DateTime now = DateTime.Now;
                            // One cutoff serves every request: with now at 12:00:05.300, anything
                            // last sent before 12:00:04.300 is due.
                            DateTime aboutTimeOfRealTime = now.AddSeconds(-1);
                            if (_lastSendSysLogTimes.GetOrAdd(remoteData, _lastSendTimeOfRequestSysLogTime) < aboutTimeOfRealTime)
                            {
                                _lastSendSysLogTimes[remoteData] = now;
                                PackTimestampOfSystemLog t = new PackTimestampOfSystemLog()
                                {
                                    SystemLogTimestampOfBank = remoteData.LastTimestampOfSysLogOfBank
                                };
                                proxy.RequestSystemLog(t);
                            }

                            foreach (var schedule in remoteData.RemoteBankScheduleItemDic.Values)
                            {
                                if (!_run.Value)
                                {
                                    // Inside the parallel body, return ends only this context's
                                    // work for the pass; the other contexts still finish their own
                                    // loops.
                                    return;
                                }

                                BankView bankView = schedule.BankBankView;
                                if (schedule.LastTimeOfRealTimeData < aboutTimeOfRealTime)
                                {
                                    schedule.LastTimeOfRealTimeData = now;
                                    proxy.RequestRealTimeData(bankView.Id, bankView.BankDc.Time);
                                    proxy.RequestUpdatedDeviceInfo(bankView.Id, bankView.DeviceInfo == null ? 0 : bankView.DeviceInfo.Timestamp);
                                    proxy.RequestUpdatedAlarmStandards(bankView.Id, bankView.AlarmStandards);
                                    proxy.RequestUpdatedBankInfo(bankView.Id, bankView.BankInfo.Timestamp);
                                    // The cell list is requested without a timestamp on every
                                    // interval.
                                    proxy.RequestCellList(bankView.Id);
                                }

                                // The watch check runs on every pass, outside the one-second
                                // block, because RequestWatchingBankDatas does its own one-second
                                // limiting.
                                if (schedule.WatchingBankAtRealTime && Mode == RemoteScheduleMode.BatteryView)
                                {
                                    RequestWatchingBankDatas(schedule, proxy, now);
                                }
                            }
                        });

                        Thread.Sleep(1);
                    }
                }
                catch
                {
                    // Exceptions from the body arrive wrapped by Parallel.ForEach in an
                    // AggregateException. Resetting the flag before rethrowing lets a later Run
                    // start again.
                    _run.SetValue(false);
                    throw;
                }
            }
        }

        /// <summary>
        /// Works as in RemoteScheduler but covers only the DC list: a full list on the first call
        /// after watching starts, then changes since LastBankDcListTime.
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
            }
            else
            {
                log.Debug("request changed watchingBankData");
                proxy.RequestBankDcList(bankView.Id, bankView.LastBankDcListTime);
            }
        }

        public void Stop()
        {
            _run.SetValue(false);
        }

        private readonly RemoteContextManager _container;
        private readonly AtomicBoolean _run;

        private DateTime _lastSendTimeOfRequestSysLogTime = DateTime.Now;
        private readonly ConcurrentDictionary<object, DateTime> _lastSendSysLogTimes = new ConcurrentDictionary<object, DateTime>();
    }

}
