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

        /// <summary>
        /// The pack type picks the payload shape. AlarmSummary packs are routed by message to one
        /// field, and an OverWarnAlarmSummary pack always fills CellResistance.
        /// </summary>
        public static void Update(ProtoPack pack,BankView bankView)
        {
            if (pack.Type == PackType.AlarmSummary)
            {
                var hlAlarmSummary = pack.Get<HighLowAlarmSummary>();

                // Read, modify and write back so the property setter runs. A message not listed
                // below writes the summary back unchanged.
                var alarmSummary = bankView.AlarmSummary;

                switch (pack.Msg)
                {
                    case PackMsg.ResponseLocalLatestAlarmSummaryOfDCVoltage:
                        {
                            alarmSummary.DcVoltage = hlAlarmSummary;
                        }
                        break;
                    case PackMsg.ResponseLocalLatestAlarmSummaryOfDCCurrent:
                        {
                            alarmSummary.DcCurrent = hlAlarmSummary;
                        }
                        break;
                    case PackMsg.ResponseLocalLatestAlarmSummaryOfAmbientTemp:
                        {
                            alarmSummary.AmbientTemperature = hlAlarmSummary;
                        }
                        break;
                    case PackMsg.ResponseLocalLatestAlarmSummaryOfCellVolt:
                        {
                            alarmSummary.CellVolt = hlAlarmSummary;
                        }
                        break;
                    case PackMsg.ResponseLocalLatestAlarmSummaryOfCellTemp:
                        {
                            alarmSummary.CellTemp = hlAlarmSummary;
                        }
                        break;
                }

                bankView.AlarmSummary = alarmSummary;
            }
            else if(pack.Type == PackType.OverWarnAlarmSummary)
            {
                var overWarnAlarm = pack.Get<OverWarnAlarmSummary>();

                var alarmSummary = bankView.AlarmSummary;

                alarmSummary.CellResistance = overWarnAlarm;

                bankView.AlarmSummary = alarmSummary;
            }
        }
    }
}
