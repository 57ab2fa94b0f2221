/*
 * Classifies a measured value against alarm thresholds. GetHighLowState checks the upper limits
 * before the lower ones, and GetSimenseState checks only lower limits; in each, the more severe
 * limit is tested first.
 */
using Pelbenix.Bms.Domain;

namespace Pelbenix.Bms.Util
{
    /// <summary>
    /// 警報値判定クラス
    /// </summary>
    public static class AlarmChecker
    {
        /// <summary>
        /// 警報値を判定する
        /// </summary>
        /// <param name="value">判定する値</param>
        /// <param name="standard">警報基準値</param>
        /// <returns>警報値の判定結果</returns>
        public static HighLowState GetHighLowState(double value, HighLowAlarmStandard standard)
        {
            // 判定
            if (value >= standard.HighOverLimit)
            {
                return HighLowState.HIGH_OVER;
            }
            else if (value >= standard.HighWarningLimit)
            {
                return HighLowState.HIGH_WARN;
            }
            else if (value <= standard.LowOverLimit)
            {
                // Lower limits are checked only after both upper checks fail, so a value that
                // meets a high limit and a low limit at once is reported as high.
                return HighLowState.LOW_OVER;
            }
            else if (value <= standard.LowWarningLimit)
            {
                return HighLowState.LOW_WARN;
            }
            else
            {
                return HighLowState.NORMAL;
            }
        }

        /// <summary>
        /// Limits are inclusive; e.g. with FailLimit 1.8 and WarnLimit 2.0, a value of 1.8 gives
        /// FAIL, 1.9 and 2.0 give WARNING, and 2.1 gives NORMAL.
        /// </summary>
        public static State GetSimenseState(double value, SiemensAlarmStandard standard)
        {
            if (value <= standard.FailLimit)
            {
                return State.FAIL;
            }
            else if (value <= standard.WarnLimit)
            {
                return State.WARNING;
            }
            else
            {
                return State.NORMAL;
            }
        }
    }
}
