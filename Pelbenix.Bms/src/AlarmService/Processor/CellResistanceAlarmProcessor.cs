/*
 * Maps a change in one cell's internal resistance State to alarm adds and clears in the observer's
 * cell store, and forwards each affected item to the observer's Update. The old value may be null
 * and then counts as NORMAL; the new value must not be null. The isSiemens flag is passed
 * unchanged to both the add and the clear calls on the store.
 */
using NLog;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Bms.AlarmService.Processor
{
    internal static class CellResistanceAlarmProcessor
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public static void Process(AlarmObserver observer, Bank bank, int cellNo, Resistance oldV, Resistance newV, bool isSiemens)
        {
            // With a null old value, a first reading of WARNING or FAIL takes the new-alarm
            // branch, while a first NORMAL reading returns early.
            State oldState = oldV == null ? State.NORMAL : oldV.State;
            State newState = newV.State;
            log.Trace("셀 내부저항 알람 변경 감지: bank[{0}/{1}] No[{2}], {3} => {4}", bank.Name, bank.Id, cellNo, oldState, newState);
            // As in the bank path, a state that did not change does nothing.
            if (oldState == newState)
            {
                return;
            }

            if (oldState == State.NORMAL)
            {
                log.Trace("새로운 알람 발생.");
                OnNewOutbreakCellResistAlarm(observer, bank, cellNo, newV, isSiemens);
            }
            else if (newState == State.NORMAL)
            {
                log.Trace("모든 알람 해결.");
                OnClearAllCellResistAlarms(observer, bank, cellNo, newV, isSiemens);
            }
            else if (oldState == State.WARNING && newState == State.FAIL)
            {
                log.Trace("알람 증상 악화");
                // Worsening from WARNING to FAIL adds a FAIL alarm and leaves the WARNING item
                // uncleared.
                OnNewOutbreakCellResistAlarm(observer, bank, cellNo, newV, isSiemens);
            }
            else if (oldState == State.FAIL && newState == State.WARNING)
            {
                log.Trace("알람 증상 완화");
                // Easing from FAIL to WARNING clears all resistance alarms for the cell before
                // opening a WARNING alarm, so the cleared items are reported ahead of the new one.
                OnClearAllCellResistAlarms(observer, bank, cellNo, newV, isSiemens);
                OnNewOutbreakCellResistAlarm(observer, bank, cellNo, newV, isSiemens);
            }
            else
            {
                log.Trace("배타적 알람 발생");
                // Any other pair of different non-NORMAL states lands here and is handled like
                // easing.
                OnClearAllCellResistAlarms(observer, bank, cellNo, newV, isSiemens);
                OnNewOutbreakCellResistAlarm(observer, bank, cellNo, newV, isSiemens);
            }
        }

        private static void OnNewOutbreakCellResistAlarm(AlarmObserver observer, Bank bank, int cellNo, Resistance newV, bool isSiemense)
        {
            var alarm = observer.CellAlarmDb.AddCellResistAlarm(bank, cellNo, newV, isSiemense);
            log.Trace("Bank[{0}/{1}] Cell[{2}]에 새로운 셀 내부저항 알람 추가. [{3}]", bank.Name, bank.Id, cellNo, alarm);
            observer.Update(alarm, bank.Name);
        }

        private static void OnClearAllCellResistAlarms(AlarmObserver observer, Bank bank, int cellNo, Resistance newV, bool isSiemense)
        {
            log.Trace("Bank[{0}/{1}] Cell[{2}]의 모든 셀 내부저항 알람 해제.", bank.Name, bank.Id, cellNo);
            // Each cleared item is passed to Update; nothing is reported when the store clears
            // nothing.
            if (observer.CellAlarmDb.TryClearResistAlarm(bank, cellNo, newV, out AlarmItem[] items, isSiemense))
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
