/*
 * Builds trap contents for a bank-level alarm: the enterprise-specific code, the alarm OID and a
 * text message encoded with the target's encoding. Discharge is reported as power interrupt or
 * recovery against the bank's root OID; every other subcategory takes a high or low state from
 * DescType and uses the bank.2.category OID. An alarm with no latest tag yields false, zero and
 * nulls, and no trap is sent.
 */
using System.Text;
using Lextm.SharpSnmpLib;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Module.Snmpd.Trap
{
    public static class BankDataTrap
    {
        public static bool GetDcAlarmInfo(Bank bank, AlarmItem item, Encoding encoding, out int entSpecificCode, out ObjectIdentifier oid, out OctetString msg)
        {
            AlarmBankSubCategory subCategory = (AlarmBankSubCategory)item.SubCategory;
            AlarmTag alarmTag = item.LastestTag;

            if (alarmTag == null)
            {
                entSpecificCode = 0;
                oid = null;
                msg = null;
                return false;
            }

            if (subCategory == AlarmBankSubCategory.Discharge)
            {
                // A cleared tag gives the recovery code; every other process state gives the
                // interrupt code.
                entSpecificCode = alarmTag.State == AlarmProcessState.Clear ? EntTrapSpec.PowerRecorver : EntTrapSpec.PowerInterrupt;
                oid = Oid.GetOid(bank);
                var clear = TrapStrings.GetClearString(alarmTag.State);
                // The discharge text always uses V as its unit after both the measured value and
                // the threshold.
                msg = new OctetString(string.Format("<{0}> 방전 {1} {2}V 경보임계값: {3}V ", bank.Name, clear, alarmTag.Value, alarmTag.LimitValue), encoding);
            }
            else
            {
                // DescType is read as a HighLowState, which picks both the specific code and the
                // state word in the message.
                var state = (HighLowState)item.DescType;
                entSpecificCode = EntTrapSpecificCode.GetEntSpecificCode(subCategory, state,
                    alarmTag.State == AlarmProcessState.Clear);
                oid = Oid.GetOid(bank, subCategory);
                var s = TrapStrings.GetStateString(state);
                var clear = TrapStrings.GetClearString(alarmTag.State);
                var c = "";
                var counit = "";
                TrapStrings.GetCateString(subCategory, out c, out counit);
                // The unit {6} follows both the value and the threshold, giving bank name,
                // category text, state, clear text, value with unit, then threshold with unit.
                msg = new OctetString(
                    string.Format("<{0}> {1} {2} {3} {4}{6} 경보임계값: {5}{6}", bank.Name, c, s, clear, alarmTag.Value,
                        alarmTag.LimitValue, counit), encoding);
            }
            return true;
        }
    }
}
