/*
 * Maps a change in one cell's temperature HighLowState to alarm adds and clears in the observer's
 * cell store, and forwards each affected item to the observer's Update. It uses the same five-way
 * split as the ambient temperature path, but per cell number. A null old value counts as NORMAL,
 * so the first reading for a cell raises an alarm unless it is normal.
 */
using NLog;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Bms.AlarmService.Processor
{
    internal static class CellTempAlarmProcessor
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public static void Process(AlarmObserver observer, Bank bank, int cellNo, Temperature oldV, Temperature newV)
        {
            // Only the old value may be null; newV is always dereferenced.
            HighLowState oldState = oldV == null ? HighLowState.NORMAL : oldV.State;
            HighLowState newState = newV.State;
            log.Trace("셀 온도 알람 변경 감지: bank[{0}/{1}] No[{2}], {3} => {4}", bank.Name, bank.Id, cellNo, oldState, newState);
            // As in the bank path, a state that did not change does nothing.
            if (oldState == newState)
            {
                return;
            }

            if (oldState == HighLowState.NORMAL)
            {
                log.Trace("새로운 알람 발생.");
                // Leaving NORMAL for any other state, whether warning or over, opens exactly one
                // alarm for the new state.
                OnNewOutbreakCellTempAlarm(observer, bank, cellNo, newV);
            }
            else if (newState == HighLowState.NORMAL)
            {
                log.Trace("모든 알람 해결.");
                OnClearAllCellTempAlarms(observer, bank, cellNo, newV);
            }
            else if (oldState == HighLowState.LOW_WARN && newState == HighLowState.LOW_OVER ||
                     oldState == HighLowState.HIGH_WARN && newState == HighLowState.HIGH_OVER)
            {
                log.Trace("알람 증상 악화");
                // Worsening on one side, such as LOW_WARN to LOW_OVER, adds the over alarm and
                // keeps the warning item uncleared.
                OnNewOutbreakCellTempAlarm(observer, bank, cellNo, newV);
            }
            else if (oldState == HighLowState.LOW_OVER && newState == HighLowState.LOW_WARN ||
                     oldState == HighLowState.HIGH_OVER && newState == HighLowState.HIGH_WARN)
            {
                log.Trace("알람 증상 완화");
                // Easing, such as HIGH_OVER to HIGH_WARN, clears all temperature alarms for the
                // cell first, then opens a single alarm for the warning state.
                OnClearAllCellTempAlarms(observer, bank, cellNo, newV);
                OnNewOutbreakCellTempAlarm(observer, bank, cellNo, newV);
            }
            else
            {
                // Remaining cases, such as a jump from the low side to the high side, clear
                // everything and reopen an alarm for the new state.
                log.Trace("배타적 알람 발생");
                OnClearAllCellTempAlarms(observer, bank, cellNo, newV);
                OnNewOutbreakCellTempAlarm(observer, bank, cellNo, newV);
            }
        }

        private static void OnNewOutbreakCellTempAlarm(AlarmObserver observer, Bank bank, int cellNo, Temperature newV)
        {
            // The store builds the item; Update then sends it by SMS or email according to the
            // settings and raises the observer's event.
            var alarm = observer.CellAlarmDb.AddCellTempAlarm(bank, cellNo, newV);
            log.Trace("Bank[{0}/{1}] Cell[{2}]에 새로운 셀 온도 알람 추가. [{3}]", bank.Name, bank.Id, cellNo, alarm);
            observer.Update(alarm, bank.Name);
        }

        private static void OnClearAllCellTempAlarms(AlarmObserver observer, Bank bank, int cellNo, Temperature newV)
        {
            log.Trace("Bank[{0}/{1}] Cell[{2}]의 모든 셀 온도 알람 해제.", bank.Name, bank.Id, cellNo);
            // Update runs once for each item the store reports as cleared, and not at all when it
            // reports none.
            if (observer.CellAlarmDb.TryClearTempAlarm(bank, cellNo, newV, out AlarmItem[] items))
            {
                foreach (var item in items)
                {
                    log.Trace("해제 [{0}]", item);
                    observer.Update(item, bank.Name);
                }
            }
        }
    }
}
