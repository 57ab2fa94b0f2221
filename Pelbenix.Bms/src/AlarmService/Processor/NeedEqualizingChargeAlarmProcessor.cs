/*
 * Keeps the equalizing-charge alarm in step with the bank's NeedEqualizingCharge flag. When the
 * flag is set, the store's add is called and its item is reported. When it is clear, the store's
 * clear is called and any returned item is reported. No previous value is compared, so every call
 * acts on the current flag alone.
 */
using NLog;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Bms.AlarmService.Processor
{
    internal static class NeedEqualizingChargeAlarmProcessor
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public static void Process(AlarmObserver observer, Bank bank)
        {
            if (bank.NeedEqualizingCharge)
            {
                OnNewOutbreakAlarm(observer, bank);
            }
            else
            {
                OnClearAllAlarms(observer, bank);
            }
        }

        private static void OnNewOutbreakAlarm(AlarmObserver observer, Bank bank)
        {
            var alarm = observer.BankAlarmDb.AddBankEqualizingChargeAlarm(bank);
            log.Trace("Bank[{0}/{1}]에 새로운 균등충전 알람 추가. [{2}]", bank.Name, bank.Id, alarm);
            // The added item goes to Update without a null check.
            observer.Update(alarm, bank.Name);
        }

        private static void OnClearAllAlarms(AlarmObserver observer, Bank bank)
        {
            log.Trace("Bank[{0}/{1}]의 규등충전 알람 해제.", bank.Name, bank.Id);
            var alarm = observer.BankAlarmDb.ClearNeedEqualizingChargeAlarm(bank);
            // A null result means no item was cleared, and then nothing is reported.
            if (alarm != null)
            {
                log.Trace("해제 [{0}]", alarm);
                observer.Update(alarm, bank.Name);
            }
        }
    }
}
