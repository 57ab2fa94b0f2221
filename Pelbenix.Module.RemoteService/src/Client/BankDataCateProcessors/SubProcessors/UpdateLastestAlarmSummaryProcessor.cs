/*
 * Writes one alarm-summary response into bankView.AlarmSummary, choosing the target member by pack
 * type first and then by message. A high/low summary goes to one of five members named by Msg. An
 * over/warn summary always goes to CellResistance, whatever its Msg. The summary is read, changed
 * and assigned back so the BankView setter runs.
 */
using NLog;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.ViewLayer;

namespace Pelbenix.Module.RemoteService.Protobuf.Client.BankDataCateProcessors.SubProcessors
{
    /// <summary>
    /// Recv Type : AlarmSummary(24), OverWarnAlarmSummary(25)
    /// Msg : 35 ~ 39
    /// </summary>
    internal static class UpdateLastestAlarmSummaryProcessor
    {
        #region Logger 
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        #endregion

        public static void Update(ProtoPack pack,BankView bankView)
        {
            // Type is tested before Msg. The payload is read only for the two recognized types,
            // and any other type leaves the view untouched.
            if (pack.Type == PackType.HighLowAlarmSummary)
            {
                var hlAlarmSummary = pack.Get<HighLowAlarmSummary>();

                var alarmSummary = bankView.AlarmSummary;

                switch (pack.Msg)
                {
                    case PackMsg.RESP_ALARM_SUMMARY_OF_DC_VOLT:
                        {
                            alarmSummary.DcVoltage = hlAlarmSummary;
                        }
                        break;
                    case PackMsg.RESP_ALARM_SUMMARY_OF_DC_CURR:
                        {
                            alarmSummary.DcCurrent = hlAlarmSummary;
                        }
                        break;
                    case PackMsg.RESP_ALARM_SUMMARY_OF_AMBIENT_TEMP:
                        {
                            alarmSummary.AmbientTemperature = hlAlarmSummary;
                        }
                        break;
                    case PackMsg.RESP_ALARM_SUMMARY_OF_CELL_VOLT:
                        {
                            alarmSummary.CellVolt = hlAlarmSummary;
                        }
                        break;
                    case PackMsg.RESP_ALARM_SUMMARY_OF_CELL_TEMP:
                        {
                            alarmSummary.CellTemp = hlAlarmSummary;
                        }
                        break;
                }

                // This write-back also runs when Msg matched no case, in which case the setter
                // receives the summary unchanged.
                bankView.AlarmSummary = alarmSummary;
            }
            else if(pack.Type == PackType.OverWarnAlarmSummary)
            {
                var overWarnAlarm = pack.Get<OverWarnAlarmSummary>();

                var alarmSummary = bankView.AlarmSummary;

                // There is no Msg check here, so any OverWarnAlarmSummary pack replaces the cell
                // resistance summary.
                alarmSummary.CellResistance = overWarnAlarm;

                bankView.AlarmSummary = alarmSummary;
            }
        }
    }
}
