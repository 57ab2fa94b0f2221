/*
 * Sends a remote client each of the bank's ten alarm standards whose stored timestamp differs from
 * the one the client reports for it, one pack per standard. Items of the same shape share a pack
 * type: DC voltage, DC current, cell voltage, cell temperature and ambient temperature go as
 * HighLowAlarmStandard, and charge and discharge go as DetectStandard. The equalizing-charge,
 * resistance and siemens items each have their own type. Packs go out in the order of the checks,
 * and SUCCESS is returned whether any pack was sent or none.
 */
using NLog;
using System;

using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.DataAccessLayer;

using Pelbenix.Linkers;


namespace Pelbenix.Module.RemoteService.Protobuf.Server.BankDataCateProcessors.SubProcessors
{
    static class FindUpdatedAlarmStandardProcessor
    {
        private static readonly Logger log = NLog.LogManager.GetCurrentClassLogger();

        public static ResponseState Processing(ILinker linker, BankDb bankDb, ProtoPack request)
        {
            PackTypeCheck.IsSame(request.Type, PackType.PackTimestampOfAlarmStandards);
            var args = request.Get<PackTimestampOfAlarmStandards>();

            var newer = bankDb.AlarmStandards;
            // No standards stored yet means EMPTY; the client's timestamps are not otherwise
            // used.
            if (newer == null)
            {
                return ResponseState.EMPTY;
            }

            // Unlike the summary and statistic processors, this check uses != rather than >, so
            // any mismatch triggers a send. A client timestamp of 20 against a stored 15 still
            // sends the stored DC voltage standard; only exactly equal timestamps are skipped.
            if (newer.DcVoltage.Timestamp != args.DcVoltageTimestamp)
            {
                // The trace guard only avoids the logging call when trace is off; it does not
                // change which packs are sent.
                if(log.IsTraceEnabled) { log.Trace("response dc volt standard : {0}", newer.DcVoltage); }                                

                var dcVoltResponse = ProtoPack.ResponseDataPack(request
                    , PackMsg.RESP_ALARM_STANDARD_OF_DC_VOLT
                    , PackType.HighLowAlarmStandard
                    , newer.DcVoltage);
                Send(linker, dcVoltResponse);
            }

            if (newer.DcCurrent.Timestamp != args.DcCurrentTimestamp)
            {
                if (log.IsTraceEnabled) { log.Trace("response dc current standard : {0}", newer.DcCurrent); }

                var dcCurrResponse = ProtoPack.ResponseDataPack(request
                    , PackMsg.RESP_ALARM_STANDARD_OF_DC_CURR
                    , PackType.HighLowAlarmStandard
                    , newer.DcCurrent);
                Send(linker, dcCurrResponse);
            }

            if (newer.NeedEqualizingCharge.Timestamp != args.NeedEqualizingChargeTimestamp)
            {
                if (log.IsTraceEnabled) { log.Trace("response need equalizing charge alarm standard : {0}", newer.NeedEqualizingCharge); }

                var eqResponse = ProtoPack.ResponseDataPack(request
                    , PackMsg.RESP_ALARM_STANDARD_OF_EQUALIZING_CHARGE
                    , PackType.LowAlarmStandard
                    , newer.NeedEqualizingCharge);
                Send(linker, eqResponse);
            }


            // Charge and Discharge both go as DetectStandard, so the client tells them apart only
            // by their message codes.
            if (newer.Charge.Timestamp != args.ChargeTimestamp)
            {
                if (log.IsTraceEnabled) { log.Trace("response charge volt standard : {0}", newer.Charge); }   

                var chargeResponse = ProtoPack.ResponseDataPack(request
                    , PackMsg.RESP_ALARM_STANDARD_OF_CHARGE
                    , PackType.DetectStandard
                    , newer.Charge);
                Send(linker, chargeResponse);
            }

            if (newer.Discharge.Timestamp != args.DischargeTimestamp)
            {
                if (log.IsTraceEnabled) { log.Trace("response discharge standard : {0}", newer.Discharge); }

                var disChargeResponse = ProtoPack.ResponseDataPack(request
                    , PackMsg.RESP_ALARM_STANDARD_OF_DISCHARGE
                    , PackType.DetectStandard
                    , newer.Discharge);
                Send(linker, disChargeResponse);
            }

            if (newer.CellVoltage.Timestamp != args.CellVoltageTimestamp)
            {
                if (log.IsTraceEnabled) { log.Trace("response CellVoltage standard : {0}", newer.CellVoltage); }

                var cellVoltResponse = ProtoPack.ResponseDataPack(request
                    , PackMsg.RESP_ALARM_STANDARD_OF_CELL_VOLT
                    , PackType.HighLowAlarmStandard
                    , newer.CellVoltage);
                Send(linker, cellVoltResponse);
            }

            if (newer.CellTemperature.Timestamp != args.CellTemperatureTimestamp)
            {
                if (log.IsTraceEnabled) { log.Trace("response CellTemperature standard : {0}", newer.CellTemperature); }

                var cellTempResponse = ProtoPack.ResponseDataPack(request
                    , PackMsg.RESP_ALARM_STANDARD_OF_CELL_TEMP
                    , PackType.HighLowAlarmStandard
                    , newer.CellTemperature);
                Send(linker, cellTempResponse);
            }

            // Cell resistance goes as ResistanceAlarmStandard rather than the HighLow type used
            // for cell voltage and cell temperature.
            if (newer.CellResistance.Timestamp != args.CellResistanceTimestamp)
            {
                if (log.IsTraceEnabled) { log.Trace("response CellResistance standard : {0}", newer.CellResistance); }

                var cellResistResponse = ProtoPack.ResponseDataPack(request
                    , PackMsg.RESP_ALARM_STANDARD_OF_CELL_RESIST
                    , PackType.ResistanceAlarmStandard
                    , newer.CellResistance);
                Send(linker, cellResistResponse);
            }

            // Ambient temperature is checked after the cell items, not next to the DC items, so
            // its pack follows any cell-standard packs and comes before the siemens pack.
            if (newer.AmbientTemperature.Timestamp != args.AmbientTemperatureTimestamp)
            {
                if (log.IsTraceEnabled) { log.Trace("response ambient temp standard : {0}", newer.AmbientTemperature); }

                var ambientResponse = ProtoPack.ResponseDataPack(request
                    , PackMsg.RESP_ALARM_STANDARD_OF_AMBIENT_TEMP
                    , PackType.HighLowAlarmStandard
                    , newer.AmbientTemperature);
                Send(linker, ambientResponse);
            }            

            if (newer.CellSiemens.Timestamp != args.CellSiemensTimestamp)
            {
                if (log.IsTraceEnabled) { log.Trace("response CellSiemese standard : {0}", newer.CellSiemens); }

                var siemensResponse = ProtoPack.ResponseDataPack(request
                    , PackMsg.RESP_ALARM_STANDARD_OF_CELL_SIEMENS
                    , PackType.SiemensAlarmStandard
                    , newer.CellSiemens);
                Send(linker, siemensResponse);
            }            

            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// This is identical to the Send helpers of the other processors: one serialized pack is
        /// written as one WriteMessage.
        /// </summary>
        private static void Send(ILinker linker, ProtoPack pack)
        {
            var sendBytes = ProtoPack.Serialize(pack);

            var writeMsg = new WriteMessage
            {
                MessageData = sendBytes,
                MsgSize = sendBytes.Length
            };

            linker.WriteMessage(writeMsg);
        }
    }
}
