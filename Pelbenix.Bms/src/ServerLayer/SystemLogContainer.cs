using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Pelbenix.Bms.Remote;

namespace Pelbenix.Bms.ServerLayer
{
    /// <summary>
    /// System log를 보유하는 container 입니다.
    /// </summary>
    public class SystemLogContainer
    {
        private ConcurrentBag<SystemLogOfBank> _systemLogsOfBank = new ConcurrentBag<SystemLogOfBank>();

        /// <summary>
        /// Bank에 대한 SystemLog를 추가합니다.
        /// </summary>
        /// <param name="pack"></param>
        public void AddBankLog(SystemLogOfBank pack)
        {
            _systemLogsOfBank.Add(pack);
            ClearOldLog();
        }

        /// <summary>
        /// ConcurrentBag has no ordering, so every item is checked and only those from the last
        /// ten seconds are put back.
        /// </summary>
        private void ClearOldLog()
        {
            var tenSecondAgo = DateTime.Now.AddSeconds(-10);

            if (!_systemLogsOfBank.Any(log => log != null && log.Time < tenSecondAgo))
                return;

            var kept = new List<SystemLogOfBank>();
            while (_systemLogsOfBank.TryTake(out SystemLogOfBank systemLog))
            {
                // Entries older than ten seconds are eligible for removal.
                if (systemLog == null || systemLog.Time >= tenSecondAgo)
                    kept.Add(systemLog);
            }

            foreach (var log in kept)
                _systemLogsOfBank.Add(log);
        }

        /// <summary>
        /// timestemp 이후의 bank system log list를 가져옵니다.
        /// </summary>
        public List<SystemLogOfBank> GetBankLogs(long lastestTimestamp)
        {
            ClearOldLog();

            // Zero means the caller has no previous timestamp, so only logs from the last second
            // are returned.
            if (lastestTimestamp == 0)
                lastestTimestamp = DateTime.Now.AddSeconds(-1).Ticks;

            // Strictly greater, so a caller passing the last timestamp it received does not get
            // that log again. The bag keeps no order, so the logs are put back in time order.
            return
                _systemLogsOfBank
                .Where(log => log.Timestamp > lastestTimestamp)
                .OrderBy(log => log.Timestamp)
                .ToList()
                ;
        }
    }
}
