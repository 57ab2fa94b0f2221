/*
 * Hands out alarm serial numbers that count up from 1 within each calendar day and can be
 * requested from several threads at once. AlarmSerialMaker keeps one counter item per date in a
 * concurrent dictionary and creates a new counter the first time a date is seen. When a new date
 * appears, it also starts a background task that drops counters older than two days.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace Pelbenix.Bms.AlarmService
{
    /// <summary>
    /// 알람번호를 Thread-safety하게 만들기 위한 Item
    /// </summary>
    public sealed class AlarmSerialMakeItem
    {
        /// <summary>
        /// Holds the last number handed out; the next call returns one more than this.
        /// </summary>
        private int _serialNo = 0;

        public AlarmSerialMakeItem() { }

        /// <summary>
        /// Starts from a known last number: with initValue 41, the first call returns 42.
        /// </summary>
        public AlarmSerialMakeItem(int initValue)
        {
            _serialNo = initValue;
        }

        public int LastestSerialNo()
        {
            // Interlocked.Increment makes the read, add and write one atomic step, so two threads
            // never get the same number from one item.
            return Interlocked.Increment(ref _serialNo);
        }
    }

    /// <summary>
    /// 알람번호를 Thread-safety하게 만들어줍니다.
    /// </summary>
    internal class AlarmSerialMaker
    {
        private readonly ConcurrentDictionary<DateTime, AlarmSerialMakeItem> _makeItemDic = new ConcurrentDictionary<DateTime, AlarmSerialMakeItem>();
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public AlarmSerialMaker()
        {
            _makeItemDic.TryAdd(DateTime.Today, new AlarmSerialMakeItem());
        }

        public AlarmSerialMaker(DateTime lastestDate, int lastestNo)
        {
            // Only the date part of lastestDate becomes the key, so later calls on that same day
            // continue from lastestNo.
            _makeItemDic.TryAdd(lastestDate.Date, new AlarmSerialMakeItem(lastestNo));
        }

        public int NewSerialNo(DateTime callTime)
        {
            DateTime thatDay = callTime.Date;
            AlarmSerialMakeItem makerItem;
            // Loops until a counter exists for that day. If another thread adds one first, this
            // TryAdd fails and the next TryGetValue picks up that thread's item, so each day ends
            // up with a single counter.
            while (!_makeItemDic.TryGetValue(thatDay, out makerItem))
            {
                if (_makeItemDic.TryAdd(thatDay, new AlarmSerialMakeItem()))
                {
                    // Cleanup starts only from the thread whose TryAdd succeeded, so it runs once
                    // for each newly seen date.
                    Task.Factory.StartNew(ClearOldDate);
                }
            }
            return makerItem.LastestSerialNo();
        }

        private void ClearOldDate()
        {
            try
            {
                // The cutoff comes from today's date, not the call time. On the 10th, for example,
                // keys for the 7th and earlier are removed, while the 8th and 9th stay.
                var removeDate = DateTime.Today.AddDays(-2);
                foreach (var pair in _makeItemDic.Where(pair => pair.Key < removeDate).ToArray())
                {
                    AlarmSerialMakeItem v;
                    _makeItemDic.TryRemove(pair.Key, out v);
                }
            }
            catch (Exception ex)
            {
                log.Error(()=>ex.ToString());
            }
        }
    }
}
