/*
 * Turns state changes of bank DC voltage, bank DC current and cell voltage into alarm records and
 * observer notifications. Each path compares the old and new HighLowState and runs one of five
 * cases: leaving NORMAL adds an alarm, reaching NORMAL clears alarms, and WARN to OVER on the same
 * side adds one. OVER to WARN on the same side clears then adds, and any other change also clears
 * then adds. Bank alarms go through observer.BankAlarmDb and cell alarms through
 * observer.CellAlarmDb. Each added alarm, and each cleared one when the TryClear call succeeds, is
 * passed to observer.Update with the bank name.
 */
namespace Pelbenix.Bms.AlarmService.Processor
{
    using Domain;
    using NLog;
    using static Pelbenix.Bms.Domain.HighLowState;

    /// <summary>
    /// Voltage and current states are judged separately, so one update that changes both runs the
    /// voltage path and then the current path.
    /// </summary>
    internal static class BankDcAlarmProcessor
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public static void Process(
            AlarmObserver observer,
            Bank bank,
            BankDc oldV,
            BankDc newV)
        {
            // Equal states never reach the helpers; without this check an unchanged NORMAL state
            // would match the first branch of ProcessDcVoltageAlarm and add an alarm.
            if (oldV.VoltState != newV.VoltState)
            {
                ProcessDcVoltageAlarm(observer, bank, oldV, newV);
            }
            if (oldV.CurrState != newV.CurrState)
            {
                ProcessDcCurrentAlarm(observer, bank, oldV, newV);
            }
        }

        #region Note: DC Voltage
        /// <summary>
        /// Branches are tested in order and each returns, so leaving or reaching NORMAL wins over
        /// the side checks: NORMAL to HIGH_OVER adds one alarm, and HIGH_OVER to NORMAL only
        /// clears. HIGH_WARN to HIGH_OVER adds without clearing the warning first.
        /// </summary>
        private static void ProcessDcVoltageAlarm(
            AlarmObserver observer,
            Bank bank,
            BankDc oldV,
            BankDc newV)
        {
            HighLowState oldState = oldV.VoltState;
            HighLowState newState = newV.VoltState;
            log.Trace("전체 전압 알람 변경 감지: bank[{0}/{1}] {2} => {3}",
                bank.Name, bank.Id, oldState, newState);

            // Note: 새로운 알람이 발생한 경우
            if (oldState == HighLowState.NORMAL)
            {
                log.Trace("새로운 알람 발생.");
                OnNewOutbreakDcVoltAlarm(observer, bank, newV);
                return;
            }

            // Note: 모든 알람이 해제된 경우
            if (newState == HighLowState.NORMAL)
            {
                log.Trace("모든 알람 해결.");
                OnClearAllDcVoltAlarms(observer, bank, newV);
                return;
            }

            // Note: 알람이 좀 더 심해진 경우(경보 -> 심각)
            if (oldState == LOW_WARN && newState == LOW_OVER ||
                       oldState == HIGH_WARN && newState == HIGH_OVER)
            {
                log.Trace("알람 증상 악화");
                OnNewOutbreakDcVoltAlarm(observer, bank, newV);
                return;
            }

            // Note: 알람이 완화된 경우(심각 -> 경보)
            if (oldState == LOW_OVER && newState == LOW_WARN ||
                       oldState == HIGH_OVER && newState == HIGH_WARN)
            {
                log.Trace("알람 증상 완화");
                OnClearAllDcVoltAlarms(observer, bank, newV);
                OnNewOutbreakDcVoltAlarm(observer, bank, newV);
                return;
            }

            // Note: 배타적으로 알람이 변경된 경우
            log.Trace("배타적 알람 발생");
            // Reached for changes across sides, such as LOW_WARN to HIGH_WARN or HIGH_OVER to
            // LOW_WARN; clearing first means the observer receives the clear updates before the
            // new alarm.
            OnClearAllDcVoltAlarms(observer, bank, newV);
            OnNewOutbreakDcVoltAlarm(observer, bank, newV);
        }

        /// <summary>
        /// Records the alarm through BankAlarmDb and passes the returned item to observer.Update
        /// together with the bank name.
        /// </summary>
        private static void OnNewOutbreakDcVoltAlarm(
            AlarmObserver observer,
            Bank bank,
            BankDc newV)
        {
            var alarm = observer.BankAlarmDb.AddBankDcVoltAlarm(bank, newV);
            log.Trace("Bank[{0}/{1}]에 새로운 Dc 전압 알람 추가. [{2}]",
                bank.Name, bank.Id, alarm);

            observer.Update(alarm, bank.Name);
        }

        private static void OnClearAllDcVoltAlarms(
            AlarmObserver observer,
            Bank bank,
            BankDc newV)
        {
            log.Trace("Bank[{0}/{1}]의 모든 DC 전압 알람 해제.",
                bank.Name, bank.Id);

            // The observer is told only when TryClearDcVoltAlarm returns true, once per alarm in
            // its output list; on false only the trace line above is written.
            if (observer.BankAlarmDb.TryClearDcVoltAlarm(bank, newV, out var alarms))
            {
                foreach (var alarm in alarms)
                {
                    log.Trace("해제 [{0}]", alarm);
                    observer.Update(alarm, bank.Name);
                }
            }
        }
        #endregion

        #region Note: DC Current
        /// <summary>
        /// Same five-case table as the voltage path, written as an else-if chain, so exactly one
        /// branch runs per call.
        /// </summary>
        private static void ProcessDcCurrentAlarm(
            AlarmObserver observer,
            Bank bank,
            BankDc oldV,
            BankDc newV)
        {
            HighLowState oldState = oldV.CurrState;
            HighLowState newState = newV.CurrState;
            log.Trace("전체 전류 알람 변경 감지: bank[{0}/{1}] {2} => {3}",
                bank.Name, bank.Id, oldState, newState);

            if (oldState == HighLowState.NORMAL)
            {
                log.Trace("새로운 알람 발생.");
                OnNewOutbreakDcCurrAlarm(observer, bank, newV);
            }
            else if (newState == HighLowState.NORMAL)
            {
                log.Trace("모든 알람 해결.");
                OnClearAllDcCurrAlarms(observer, bank, newV);
            }
            else if (oldState == LOW_WARN && newState == LOW_OVER ||
                     oldState == HIGH_WARN && newState == HIGH_OVER)
            {
                log.Trace("알람 증상 악화");
                OnNewOutbreakDcCurrAlarm(observer, bank, newV);
            }
            else if (oldState == LOW_OVER && newState == LOW_WARN ||
                     oldState == HIGH_OVER && newState == HIGH_WARN)
            {
                log.Trace("알람 증상 완화");
                OnClearAllDcCurrAlarms(observer, bank, newV);
                OnNewOutbreakDcCurrAlarm(observer, bank, newV);
            }
            else
            {
                log.Trace("배타적 알람 발생");
                OnClearAllDcCurrAlarms(observer, bank, newV);
                OnNewOutbreakDcCurrAlarm(observer, bank, newV);
            }
        }

        private static void OnNewOutbreakDcCurrAlarm(
            AlarmObserver observer,
            Bank bank,
            BankDc newV)
        {
            var alarm = observer.BankAlarmDb.AddBankDcCurrAlarm(bank, newV);
            log.Trace("Bank[{0}/{1}]에 새로운 Dc 전류 알람 추가. [{2}]",
                bank.Name, bank.Id, alarm);

            observer.Update(alarm, bank.Name);
        }

        private static void OnClearAllDcCurrAlarms(
            AlarmObserver observer,
            Bank bank,
            BankDc newV)
        {
            log.Trace("Bank[{0}/{1}]의 모든 DC 전류 알람 해제.",
                bank.Name, bank.Id);

            // As for voltage, updates go out only when TryClearDcCurrAlarm returns true.
            if (observer.BankAlarmDb.TryClearDcCurrAlarm(bank, newV, out var alarms))
            {
                foreach (var alarm in alarms)
                {
                    log.Trace("해제 [{0}]", alarm);
                    observer.Update(alarm, bank.Name);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Handles per-cell voltage alarms keyed by bank and cellNo; unlike the bank path, it does its
    /// own equality check rather than relying on the caller.
    /// </summary>
    internal static class CellVoltAlarmProcessor
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public static void Process(
            AlarmObserver observer,
            Bank bank,
            int cellNo,
            Voltage oldV,
            Voltage newV)
        {

            log.Info("CellVoltAlarmProcessor 알람인식----------------------");
            HighLowState oldState;
            HighLowState newState = newV.State;
            // A missing old reading counts as NORMAL, so a cell whose first reading is LOW_WARN
            // raises a new alarm; newV has no such fallback and must not be null.
            if (oldV == null)
            {
                oldState = HighLowState.NORMAL;
            }
            else
            {
                oldState = oldV.State;
            }
            log.Trace("셀 전압 알람 변경 감지: bank[{0}/{1}] No[{2}], {3} => {4}",
                bank.Name, bank.Id, cellNo, oldState, newState);

            // As in the bank path, a state that did not change does nothing.
            if (oldState == newState)
            {
                return;
            }

            // Same order as the bank paths: for example, LOW_OVER to LOW_WARN clears the cell's
            // voltage alarms and then adds one built from the new reading.
            if (oldState == HighLowState.NORMAL)
            {
                log.Trace("새로운 알람 발생.");
                OnNewOutbreakCellVoltAlarm(observer, bank, cellNo, newV);
            }
            else if (newState == HighLowState.NORMAL)
            {
                log.Trace("모든 알람 해결.");
                OnClearAllCellVoltAlarms(observer, bank, cellNo, newV);
            }
            else if (oldState == LOW_WARN && newState == LOW_OVER ||
                     oldState == HIGH_WARN && newState == HIGH_OVER)
            {
                log.Trace("알람 증상 악화");
                OnNewOutbreakCellVoltAlarm(observer, bank, cellNo, newV);
            }
            else if (oldState == LOW_OVER && newState == LOW_WARN ||
                     oldState == HIGH_OVER && newState == HIGH_WARN)
            {
                log.Trace("알람 증상 완화");
                OnClearAllCellVoltAlarms(observer, bank, cellNo, newV);
                OnNewOutbreakCellVoltAlarm(observer, bank, cellNo, newV);
            }
            else
            {
                log.Trace("배타적 알람 발생");
                OnClearAllCellVoltAlarms(observer, bank, cellNo, newV);
                OnNewOutbreakCellVoltAlarm(observer, bank, cellNo, newV);
            }
        }

        private static void OnNewOutbreakCellVoltAlarm(
            AlarmObserver observer,
            Bank bank,
            int cellNo,
            Voltage newV)
        {
            // The cell number goes into the alarm record alongside the bank, and the alarm is also
            // logged at Info level before the observer is notified.
            var alarm = observer.CellAlarmDb.AddCellVoltAlarm(bank, cellNo, newV);
            log.Trace("Bank[{0}/{1}] Cell[{2}]에 새로운 셀전압 알람 추가. [{3}]",
                bank.Name, bank.Id, cellNo, alarm);


            log.Info("Bank[{0}/{1}] Cell[{2}]에 새로운 셀전압 알람 추가. [{3}]",
                bank.Name, bank.Id, cellNo, alarm);

                observer.Update(alarm, bank.Name);
            
        }

        private static void OnClearAllCellVoltAlarms(
            AlarmObserver observer,
            Bank bank,
            int cellNo,
            Voltage newV)
        {
            log.Trace("Bank[{0}/{1}] Cell[{2}]의 모든 전압 알람 해제.",
                bank.Name, bank.Id, cellNo);


            log.Info("Bank[{0}/{1}] Cell[{2}]의 모든 전압 알람 해제.",
                bank.Name, bank.Id, cellNo);


            // Clearing is scoped to this bank and cellNo; observer updates follow only when
            // TryClearVoltAlarm returns true.
            if (observer.CellAlarmDb.TryClearVoltAlarm(bank, cellNo, newV, out var alarms))
            {
                foreach (var alarm in alarms)
                {
                    log.Trace("해제 [{0}]", alarm);
                    observer.Update(alarm, bank.Name);
                }
            }
        }
    }
}
