/*
 * Supplies the Korean text pieces that describe an alarm: a prefix for the reported value, a label
 * for the threshold state, and a category name with its unit. The prefix depends on whether the
 * alarm is raised or cleared. Each lookup falls back to empty strings for values it does not list,
 * so callers get text rather than null.
 */
using Pelbenix.Bms.Domain;

namespace Pelbenix.Module.Snmpd.Trap
{
    class TrapStrings
    {
        /// <summary>
        /// The return type is object. Clear yields "cleared, clear value:" and every other state
        /// yields "alarm value:", each beginning with a space.
        /// </summary>
        public static object GetClearString(AlarmProcessState state)
        {
            if (state == AlarmProcessState.Clear)
            {
                return " 해제 경보해제값:";
            }
            return " 경보발생값:";
        }

        /// <summary>
        /// Returns the upper-limit or lower-limit warning and fault labels. Unlisted states give an
        /// empty string.
        /// </summary>
        public static string GetStateString(HighLowState descType)
        {
            switch (descType)
            {
                case HighLowState.HIGH_WARN:
                    return "상한경고";
                case HighLowState.HIGH_OVER:
                    return "상한이상";
                case HighLowState.LOW_WARN:
                    return "하한경고";
                case HighLowState.LOW_OVER:
                    return "하한이상";
                default:
                    return "";
            }
        }
        /// <summary>
        /// This overload returns object. WARNING gives "warning", FAIL gives "abnormal", and every
        /// other state gives an empty string.
        /// </summary>
        internal static object GetStateString(State state)
        {
            switch (state)
            {
                case State.WARNING:
                    return "경고";
                case State.FAIL:
                    return "이상";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Both out values are assigned on every path. An unlisted category therefore gets two
        /// empty strings: ambient temperature uses ℃, voltage uses V and current uses A.
        /// </summary>
        public static void GetCateString(AlarmBankSubCategory category, out string cateStr, out string unitStr)
        {
            switch (category)
            {
                case AlarmBankSubCategory.AmbientTemp:
                    cateStr = "환경온도";
                    unitStr = "℃";
                    break;
                case AlarmBankSubCategory.DcVoltage:
                    cateStr = "전압";
                    unitStr = "V";
                    break;
                case AlarmBankSubCategory.DcCurrent:
                    cateStr = "전류";
                    unitStr = "A";
                    break;
                default:
                    cateStr = "";
                    unitStr = "";
                    break;
            }
        }
        /// <summary>
        /// Cell voltage uses V, internal resistance uses mΩ and cell temperature uses ℃. Any other
        /// category gets an empty name and an empty unit.
        /// </summary>
        internal static void GetCateString(AlarmCellSubCategory category, out string cateStr, out string unitStr)
        {
            switch (category)
            {
                case AlarmCellSubCategory.CellVolt:
                    cateStr = "셀전압";
                    unitStr = "V";
                    break;
                case AlarmCellSubCategory.CellResistance:
                    cateStr = "셀내부저항";
                    unitStr = "mΩ";
                    break;
                case AlarmCellSubCategory.CellTemp:
                    cateStr = "셀온도";
                    unitStr = "℃";
                    break;
                default:
                    cateStr = "";
                    unitStr = "";
                    break;
            }
        }
    }

}
