/*
 * Turns a change in a bank's ambient temperature state into alarm adds and clears in the
 * observer's bank store, and passes each affected item to the observer's Update. Process picks one
 * of five cases from the old and new HighLowState. A move away from normal adds an alarm, and a
 * return to normal clears. Worsening on one side adds without clearing, while easing on one side,
 * or any other move, clears and then adds.
 */
using NLog;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Bms.AlarmService.Processor
{
    internal static class AmbientTempAlarmProcessor
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public static void Process(AlarmObserver observer, Bank bank, AmbientTemp oldV, AmbientTemp newV)
        {
            // An unchanged state produces no alarm activity at all.
            if (oldV.State == newV.State)
                return;

            HighLowState oldState = oldV.State;
            HighLowState newState = newV.State;
            log.Trace("외부 온도 알람 변경 감지: bank[{0}/{1}] {2} => {3}", bank.Name, bank.Id, oldState, newState);
            if (oldState == HighLowState.NORMAL)
            {
                log.Trace("새로운 알람 발생.");
                OnNewOutbreakAlarm(observer, bank, newV);
            }
            else if (newState == HighLowState.NORMAL)
            {
                log.Trace("모든 알람 해결.");
                OnClearAllAlarms(observer, bank, newV);
            }
            else if (oldState == HighLowState.LOW_WARN && newState == HighLowState.LOW_OVER ||
                     oldState == HighLowState.HIGH_WARN && newState == HighLowState.HIGH_OVER)
            {
                log.Trace("알람 증상 악화");
                // Worsening, such as HIGH_WARN to HIGH_OVER, adds an alarm for the over state
                // without clearing the earlier warning item.
                OnNewOutbreakAlarm(observer, bank, newV);
            }
            else if (oldState == HighLowState.LOW_OVER && newState == HighLowState.LOW_WARN ||
                     oldState == HighLowState.HIGH_OVER && newState == HighLowState.HIGH_WARN)
            {
                log.Trace("알람 증상 완화");
                // Easing clears all ambient temperature alarms for the bank and then opens one for
                // the milder state. For HIGH_OVER to HIGH_WARN, the cleared items reach Update
                // first, followed by one new HIGH_WARN item.
                OnClearAllAlarms(observer, bank, newV);
                OnNewOutbreakAlarm(observer, bank, newV);
            }
            else
            {
                log.Trace("배타적 알람 발생");
                // Reached by moves across sides, such as LOW_WARN to HIGH_OVER, which are handled
                // like easing: clear first, then add.
                OnClearAllAlarms(observer, bank, newV);
                OnNewOutbreakAlarm(observer, bank, newV);
            }
        }

        private static void OnNewOutbreakAlarm(AlarmObserver observer, Bank bank, AmbientTemp newV)
        {
            var alarm = observer.BankAlarmDb.AddBankAmbientTempAlarm(bank, newV);
            log.Trace("Bank[{0}/{1}]에 새로운 외부온도 알람 추가. [{2}]", bank.Name, bank.Id, alarm);
            observer.Update(alarm, bank.Name);
        }

        private static void OnClearAllAlarms(AlarmObserver observer, Bank bank, AmbientTemp newV)
        {
            log.Trace("Bank[{0}/{1}]의 모든 외부온도 알람 해제.", bank.Name, bank.Id);
            // Update is called once for each item the store reports as cleared; when the store
            // clears nothing, no notification goes out.
            if (observer.BankAlarmDb.TryClearAmbientTempAlarm(bank, newV, out AlarmItem[] items))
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
