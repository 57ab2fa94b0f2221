/*
 * Turns an alarm's category, threshold state and clear flag into a numeric specific trap code,
 * with EntTrapSpec listing the expected codes. Each GetEntSpecificCode overload picks a base from
 * the category, adds an offset from the state, and then adds one more when the alarm is being
 * cleared, so a raise code and its clear code sit next to each other. The overloads share no state
 * and can be called in any order.
 */
using Pelbenix.Bms.Domain;

namespace Pelbenix.Module.Snmpd.Trap
{
    /// <summary>
    /// In each group, the Warn and Fail members of one direction share a value, because the
    /// HighLowState overloads add the same offset for both severities.
    /// </summary>
    internal static class EntTrapSpec
    {
        public const int PowerInterrupt = 23;
        public const int PowerRecorver = 24;

        /// <summary>
        /// Some groups hold 99 in every member, so their raise and clear codes are equal. None of
        /// the overloads can return 99, since the highest result they reach is 65.
        /// </summary>
        public const int AmbiTempOverWarn = 99;
        public const int AmbiTempOverWarnClear = 99;
        public const int AmbiTempOverFail = 99;
        public const int AmbiTempOverFailClear = 99;

        public const int AmbiTempUnderWarn = 99;
        public const int AmbiTempUnderWarnClear = 99;
        public const int AmbiTempUnderFail = 99;
        public const int AmbiTempUnderFailClear = 99;

        /// <summary>
        /// DcVoltage has base 30. HIGH_* adds 1 to give 31, and a clear adds 1 more to give 32.
        /// </summary>
        public const int VoltOverWarn = 31;
        public const int VoltOverWarnClear = 32;
        public const int VoltOverFail = 31;
        public const int VoltOverFailClear = 32;

        /// <summary>
        /// LOW_* adds 3 to the base of 30, giving 33 for the raise and 34 for the clear.
        /// </summary>
        public const int VoltUnderWarn = 33;
        public const int VoltUnderWarnClear = 34;
        public const int VoltUnderFail = 33;
        public const int VoltUnderFailClear = 34;

        /// <summary>
        /// DcCurrent has base 34, so HIGH_* gives 35 and its clear gives 36. The low direction
        /// gives 37 and 38.
        /// </summary>
        public const int CurrOverWarn = 35;
        public const int CurrOverWarnClear = 36;
        public const int CurrOverFail = 35;
        public const int CurrOverFailClear = 36;

        public const int CurrUnderWarn = 99;
        public const int CurrUnderWarnClear = 99;
        public const int CurrUnderFail = 99;
        public const int CurrUnderFailClear = 99;

        /// <summary>
        /// Cell voltage raise is 45 and clear is 46. The cell overload builds 45 as 44 + 1.
        /// </summary>
        public const int CellVoltOverWarn = 45;
        public const int CellVoltOverWarnClear = 46;
        public const int CellVoltOverFail = 45;
        public const int CellVoltOverFailClear = 46;

        /// <summary>
        /// From the cell overload, CellVolt 44 plus 3 gives 47, and a clear gives 48.
        /// </summary>
        public const int CellVoltUnderWarn = 47;
        public const int CellVoltUnderWarnClear = 48;
        public const int CellVoltUnderFail = 47;
        public const int CellVoltUnderFailClear = 48;

        /// <summary>
        /// From the cell overload, a cleared high cell temperature gives 50.
        /// </summary>
        public const int CellTempOverWarn = 49;
        public const int CellTempOverWarnClear = 50;
        public const int CellTempOverFail = 49;
        public const int CellTempOverFailClear = 40;

        public const int CellTempUnderWarn = 99;
        public const int CellTempUnderWarnClear = 99;
        public const int CellTempUnderFail = 99;
        public const int CellTempUnderFailClear = 99;

        /// <summary>
        /// The State overload uses base 40. FAIL adds 1 to give 41, and a clear gives 42.
        /// </summary>
        public const int CellResistOverWarn = 43;
        public const int CellResistOverWarnClear = 44;
        public const int CellResistOverFail = 41;
        public const int CellResistOverFailClear = 42;
    }

    internal static class EntTrapSpecificCode
    {
        /// <summary>
        /// Bank categories have these bases: AmbientTemp 60, DcVoltage 30 and DcCurrent 34. Any
        /// other category keeps 0, so the result is built from the offsets alone.
        /// </summary>
        internal static int GetEntSpecificCode(AlarmBankSubCategory category, HighLowState state, bool isClear)
        {
            int specificCode = 0;

            switch (category)
            {
                // AmbientTemp yields 61 and 62 for the high direction, and 63 and 64 for the low
                // direction.
                case AlarmBankSubCategory.AmbientTemp:
                    specificCode = 60;
                    break;
                case AlarmBankSubCategory.DcVoltage:
                    specificCode = 30;
                    break;
                case AlarmBankSubCategory.DcCurrent:
                    specificCode = 34;
                    break;
                default:
                    break;
            }

            // High adds 1 and low adds 3, which leaves room for each clear code in between: raise
            // +1, clear +2, raise +3, clear +4. Warn and over share an offset, so the code alone
            // does not show severity.
            switch (state)
            {
                case HighLowState.HIGH_WARN:
                    specificCode += 1;
                    break;
                case HighLowState.HIGH_OVER:
                    specificCode += 1;
                    break;
                case HighLowState.LOW_WARN:
                    specificCode += 3;
                    break;
                case HighLowState.LOW_OVER:
                    specificCode += 3;
                    break;
                // Unlisted states add nothing. The result is then the base itself, or the base
                // plus one when isClear is set.
                default:
                    break;
            }

            // A clear code is one above its raise code. For example, over-voltage 31 becomes 32.
            if (isClear)
            {
                specificCode++;
            }
            return specificCode;
        }
        /// <summary>
        /// Example: Temperature (48) with HighWarn or HighFail (+1) gives 49, which is
        /// CellTempOverWarn and CellTempOverFail.
        /// </summary>
        internal static int GetEntSpecificCode(AlarmCellSubCategory category, HighLowState state, bool isClear)
        {
            int specificCode = 0;

            switch (category)
            {
                // CellVolt 44 gives 45 and 46 for high, and 47 and 48 for low.
                case AlarmCellSubCategory.CellVolt:
                    specificCode = 44;
                    break;
                case AlarmCellSubCategory.CellTemp:
                    specificCode = 48;
                    break;
                // Under HighLowState, CellResistance at 40 gives 41 and 42 for high, and 43 and 44
                // for low.
                case AlarmCellSubCategory.CellResistance:
                    specificCode = 40;
                    break;
                default:
                    break;
            }

            // This uses the same offsets as the bank overload. Unlisted states leave the base
            // unchanged.
            switch (state)
            {
                case HighLowState.HIGH_WARN:
                    specificCode += 1;
                    break;
                case HighLowState.HIGH_OVER:
                    specificCode += 1;
                    break;
                case HighLowState.LOW_WARN:
                    specificCode += 3;
                    break;
                case HighLowState.LOW_OVER:
                    specificCode += 3;
                    break;
                default:
                    break;
            }

            if (isClear)
            {
                specificCode++;
            }
            return specificCode;
        }
        /// <summary>
        /// Overload for Warn/Fail-only alarms. Only Resist gets a base. Example: Resist Warn (+3)
        /// cleared gives 44, which is CellResistOverWarnClear.
        /// </summary>
        internal static int GetEntSpecificCode(AlarmCellSubCategory category, State state, bool isClear)
        {
            int specificCode = 0;

            // Categories other than CellResistance start from 0. For example, CellVolt with FAIL
            // returns 1, and returns 2 when cleared.
            if (category == AlarmCellSubCategory.CellResistance)
            {
                specificCode = 40;
            }

            // In this overload, WARNING adds 3 and FAIL adds 1. Any other state leaves 40 for
            // resistance, or 41 when cleared.
            switch (state)
            {
                case State.WARNING:
                    specificCode += 3;
                    break;
                case State.FAIL:
                    specificCode += 1;
                    break;
                default:
                    break;
            }

            if (isClear)
            {
                specificCode++;
            }
            return specificCode;
        }           
    }
}
