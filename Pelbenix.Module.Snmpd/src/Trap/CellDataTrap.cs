/*
 * Builds trap contents for a cell-level alarm. Cell resistance goes to a builder that reads
 * DescType as a State; every other cell subcategory goes to one that reads it as a HighLowState.
 * Both use the bank.3.cellNo.category OID and the same message layout, and both return false with
 * zero and nulls when the alarm has no latest tag.
 */
using System.Text;
using Lextm.SharpSnmpLib;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Module.Snmpd.Trap
{
    public static class CellDataTrap
    {
        public static bool GetCellAlarmInfo(Bank bank, AlarmItem item, Encoding encoding, out int entSpecificCode, out ObjectIdentifier oid, out OctetString msg)
        {
            // Resistance is split off because its DescType is a State, not a HighLowState, which
            // selects different overloads of GetEntSpecificCode and GetStateString.
            if (item.SubCategory == (int)AlarmCellSubCategory.CellResistance)
            {
                return GetResistanceAlarmInfo(bank, item, encoding, out entSpecificCode, out oid, out msg);
            }

            return GetCellHighLowAlarmInfo(bank, item, encoding, out entSpecificCode, out oid, out msg);
        }

        static bool GetCellHighLowAlarmInfo(Bank bank, AlarmItem item, Encoding encoding, out int entSpecificCode, out ObjectIdentifier oid, out OctetString msg)
        {
            AlarmTag alarmTag = item.LastestTag;

            if (alarmTag == null)
            {
                entSpecificCode = 0;
                oid = null;
                msg = null;
                return false;
            }

            var state = (HighLowState)item.DescType;
            var subCategory = (AlarmCellSubCategory)item.SubCategory;
            // The code depends on subcategory, high or low state and whether the latest tag is
            // cleared.
            entSpecificCode = EntTrapSpecificCode.GetEntSpecificCode(subCategory, state,
                    alarmTag.State == AlarmProcessState.Clear);
            oid = Oid.GetOid(bank, item.CellNo, subCategory);
            var s = TrapStrings.GetStateString(state);
            var clear = TrapStrings.GetClearString(alarmTag.State);
            var c = "";
            var counit = "";
            TrapStrings.GetCateString(subCategory, out c, out counit);
            // {1:000} pads the cell number to three digits, so cell 7 prints as 007; the unit {7}
            // follows both the value and the threshold.
            msg = new OctetString(
                    string.Format("<{0}> 셀번호({1:000}) {2} {3} {4} {5}{7} 경보임계값: {6}{7}", bank.Name, item.CellNo, c, s, clear, alarmTag.Value,
                        alarmTag.LimitValue, counit), encoding);
            return true;
        }

        static bool GetResistanceAlarmInfo(Bank bank, AlarmItem item, Encoding encoding, out int entSpecificCode, out ObjectIdentifier oid, out OctetString msg)
        {
            AlarmTag alarmTag = item.LastestTag;

            if (alarmTag == null)
            {
                entSpecificCode = 0;
                oid = null;
                msg = null;
                return false;
            }

            // DescType is read as a State here, which drives the resistance overloads of the code
            // and state-text helpers.
            var state = (State) item.DescType;
            var subCategory = (AlarmCellSubCategory)item.SubCategory;
            entSpecificCode = EntTrapSpecificCode.GetEntSpecificCode(subCategory, state,
                    alarmTag.State == AlarmProcessState.Clear);
            oid = Oid.GetOid(bank, item.CellNo, subCategory);
            var s = TrapStrings.GetStateString(state);
            var clear = TrapStrings.GetClearString(alarmTag.State);
            var c = "";
            var counit = "";
            TrapStrings.GetCateString(subCategory, out c, out counit);
            msg = new OctetString(
                    string.Format("<{0}> 셀번호({1:000}) {2} {3} {4} {5}{7} 경보임계값: {6}{7}", bank.Name, item.CellNo, c, s, clear, alarmTag.Value,
                        alarmTag.LimitValue, counit), encoding);
            return true;
        }
    }
}
