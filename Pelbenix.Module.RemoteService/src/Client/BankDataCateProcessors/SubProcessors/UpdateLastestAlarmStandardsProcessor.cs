/*
 * Applies one alarm-threshold response to a bank's view. Update picks a handler by pack.Msg, and
 * each handler checks the expected pack type, reads the payload and replaces one member of
 * bankView.AlarmStandards. Every handler reads the AlarmStandards property, changes one member and
 * assigns it back, so only the member named by the message changes. A message outside the ten
 * listed cases falls through the switch and leaves the view untouched.
 */
using NLog;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.ViewLayer;

namespace Pelbenix.Module.RemoteService.Protobuf.Client.BankDataCateProcessors.SubProcessors
{
    /// <summary>
    /// Rescv Type : AlarmStandards
    /// Msg : 42~51
    /// </summary>
    internal class UpdateLastestAlarmStandardsProcessor
    {
        #region Logger 
        /// <summary>
        /// Shared by every handler below to trace each received threshold value.
        /// </summary>
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        #endregion

        /// <summary>
        /// Each case returns right after its handler, so each call writes at most one member of
        /// AlarmStandards. An unlisted Msg does nothing and logs nothing.
        /// </summary>
        public static void Update(ProtoPack pack,BankView bankView)
        {
           switch(pack.Msg)
            {
                case PackMsg.RESP_ALARM_STANDARD_OF_DC_VOLT:
                    RecvAlarmStandardOfDcVoltage(pack, bankView); return;
                case PackMsg.RESP_ALARM_STANDARD_OF_DC_CURR:
                    RecvAlarmStandardOfDcCurrent(pack, bankView); return;
                case PackMsg.RESP_ALARM_STANDARD_OF_CHARGE:
                    RecvAlarmStandardOfCharge(pack, bankView); return;
                case PackMsg.RESP_ALARM_STANDARD_OF_DISCHARGE:
                    RecvAlarmStandardOfDisCharge(pack, bankView); return;
                case PackMsg.RESP_ALARM_STANDARD_OF_CELL_VOLT:
                    RecvAlarmStandardOfCellVolt(pack, bankView); return;
                case PackMsg.RESP_ALARM_STANDARD_OF_CELL_TEMP:
                    RecvAlarmStandardOfCellTemp(pack, bankView); return;
                case PackMsg.RESP_ALARM_STANDARD_OF_CELL_RESIST:
                    RecvAlarmStandardOfCellResistance(pack, bankView); return;
                case PackMsg.RESP_ALARM_STANDARD_OF_AMBIENT_TEMP:
                    RecvAlarmStandardOfAmbientTemp(pack, bankView); return;
                case PackMsg.RESP_ALARM_STANDARD_OF_CELL_SIEMENS:
                    RecvAlarmStandardOfCellSiemens(pack, bankView); return;
                case PackMsg.RESP_ALARM_STANDARD_OF_EQUALIZING_CHARGE:
                    RescAlarmStandardOfNeedEqualizingCharge(pack, bankView); return;
            }
        }

        private static void RescAlarmStandardOfNeedEqualizingCharge(ProtoPack pack, BankView bankView)
        {
            // The need-equalizing-charge threshold is the only one in this class read as a
            // LowAlarmStandard.
            PackTypeCheck.IsSame(pack.Type, PackType.LowAlarmStandard);
            var value = pack.Get<LowAlarmStandard>();

            log.Trace("recv need equalizing {0}", value);

            // Reading the property into a local, setting one member and assigning the whole value
            // back works whether AlarmStandards is a class or a struct. It also makes the BankView
            // setter run on every update. Writing bankView.AlarmStandards.Member directly would
            // not compile if the property were a struct.
            var standards = bankView.AlarmStandards;
            standards.NeedEqualizingCharge = value;
            bankView.AlarmStandards = standards;
        }

        private static void RecvAlarmStandardOfDcVoltage(ProtoPack pack, BankView bankView)
        {
            // DC voltage, DC current, cell voltage, cell temperature and ambient temperature all
            // use HighLowAlarmStandard. The type check cannot tell these five apart, so only the
            // Msg switch decides which member receives the value.
            PackTypeCheck.IsSame(pack.Type, PackType.HighLowAlarmStandard);
            var value = pack.Get<HighLowAlarmStandard>();

            log.Trace("recv dc voltage {0}", value);

            var standards = bankView.AlarmStandards;
            standards.DcVoltage = value;
            bankView.AlarmStandards = standards;
        }

        private static void RecvAlarmStandardOfDcCurrent(ProtoPack pack, BankView bankView)
        {
            PackTypeCheck.IsSame(pack.Type, PackType.HighLowAlarmStandard);
            var value = pack.Get<HighLowAlarmStandard>();

            log.Trace("recv dc current {0}", value);

            var standards = bankView.AlarmStandards;
            standards.DcCurrent = value;
            bankView.AlarmStandards = standards;
        }

        private static void RecvAlarmStandardOfCharge(ProtoPack pack, BankView bankView)
        {
            // Charge and discharge both arrive as DetectStandard and differ only in the member
            // written: Charge here, and Discharge in the next handler.
            PackTypeCheck.IsSame(pack.Type, PackType.DetectStandard);
            var value = pack.Get<DetectStandard>();

            log.Trace("recv dc charge {0}", value);

            var standards = bankView.AlarmStandards;
            standards.Charge = value;
            bankView.AlarmStandards = standards;
        }

        private static void RecvAlarmStandardOfDisCharge(ProtoPack pack, BankView bankView)
        {
            PackTypeCheck.IsSame(pack.Type, PackType.DetectStandard);
            var value = pack.Get<DetectStandard>();

            log.Trace("recv dc discharge {0}", value);

            var standards = bankView.AlarmStandards;
            standards.Discharge = value;
            bankView.AlarmStandards = standards;
        }

        private static void RecvAlarmStandardOfCellVolt(ProtoPack pack, BankView bankView)
        {
            PackTypeCheck.IsSame(pack.Type, PackType.HighLowAlarmStandard);
            var value = pack.Get<HighLowAlarmStandard>();

            log.Trace("recv CellVoltage {0}", value);

            var standards = bankView.AlarmStandards;
            standards.CellVoltage = value;
            bankView.AlarmStandards = standards;
        }

        private static void RecvAlarmStandardOfCellTemp(ProtoPack pack, BankView bankView)
        {
            PackTypeCheck.IsSame(pack.Type, PackType.HighLowAlarmStandard);
            var value = pack.Get<HighLowAlarmStandard>();

            log.Trace("recv CellTemperature {0}", value);

            var standards = bankView.AlarmStandards;
            standards.CellTemperature = value;
            bankView.AlarmStandards = standards;
        }

        private static void RecvAlarmStandardOfCellResistance(ProtoPack pack, BankView bankView)
        {
            // Cell resistance is checked against its own ResistanceAlarmStandard type rather than
            // the high/low type used above.
            PackTypeCheck.IsSame(pack.Type, PackType.ResistanceAlarmStandard);
            var value = pack.Get<ResistanceAlarmStandard>();

            log.Trace("recv CellResistance {0}", value);

            var standards = bankView.AlarmStandards;
            standards.CellResistance = value;
            bankView.AlarmStandards = standards;
        }

        private static void RecvAlarmStandardOfAmbientTemp(ProtoPack pack, BankView bankView)
        {
            PackTypeCheck.IsSame(pack.Type, PackType.HighLowAlarmStandard);
            var value = pack.Get<HighLowAlarmStandard>();

            log.Trace("recv Ambient Temperature {0}", value);

            var standards = bankView.AlarmStandards;
            standards.AmbientTemperature = value;
            bankView.AlarmStandards = standards;
        }

        private static void RecvAlarmStandardOfCellSiemens(ProtoPack pack, BankView bankView)
        {
            // Cell siemens likewise has its own SiemensAlarmStandard type and check.
            PackTypeCheck.IsSame(pack.Type, PackType.SiemensAlarmStandard);
            var value = pack.Get<SiemensAlarmStandard>();

            log.Trace("recv CellSiemens {0}", value);

            var standards = bankView.AlarmStandards;
            standards.CellSiemens = value;
            bankView.AlarmStandards = standards;
        }
    }
}
