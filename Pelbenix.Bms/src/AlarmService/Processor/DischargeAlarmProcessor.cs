/*
 * Forwards bank discharge start and stop events to the bank alarm store and reports the item it
 * returns through the observer's Update.
 */
using NLog;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Bms.AlarmService.Processor
{
    internal static class DischargeAlarmProcessor
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public static void DischargeStart(AlarmObserver observer, Bank bank, BankDc value)
        {
            // A start always forwards the returned item, without a null check.
            var alarm = observer.BankAlarmDb.OnDischargeStart(bank, value);
            log.Trace("Bank[{0}/{1}] 방전 알람 추가. [{2}]", bank.Name, bank.Id, alarm);
            observer.Update(alarm, bank.Name);
        }

        public static void DischargeStop(AlarmObserver observer, Bank bank, BankDc value)
        {
            var alarm = observer.BankAlarmDb.OnDischargeStop(bank, value);
            // When the store returns null for a stop, no update is sent.
            if (alarm != null)
            {
                log.Trace("Bank[{0}/{1}] 방전 종료. [{2}]", bank.Name, bank.Id, alarm);
                observer.Update(alarm, bank.Name);
            }
        }
    }
}
