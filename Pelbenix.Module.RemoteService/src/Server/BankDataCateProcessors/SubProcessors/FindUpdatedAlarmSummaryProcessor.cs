/*
 * Sends a remote client the bank's latest alarm summaries for DC voltage, DC current, ambient
 * temperature, cell voltage, cell temperature and cell resistance. Each goes in its own pack, and
 * only when the stored summary is strictly newer than the timestamp the client reports for that
 * item. A missing summary answers EMPTY; otherwise zero to six packs go out in that order.
 */
using NLog;
using System;

using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.DataAccessLayer;

using Pelbenix.Linkers;
using Pelbenix.Bms.ServerLayer;

namespace Pelbenix.Module.RemoteService.Protobuf.Server.BankDataCateProcessors.SubProcessors
{
    internal static class FindUpdatedAlarmSummaryProcessor
    {
        private static readonly Logger log = NLog.LogManager.GetCurrentClassLogger();

        public static ResponseState Processing(ILinker linker, BankDb bankDb, ProtoPack request)
        {
            PackTypeCheck.IsSame(request.Type, PackType.PackTimestampOfAlarmSummary);
            var args = request.Get<PackTimestampOfAlarmSummary>();

            var newer = bankDb.AlarmSummary;
            // A bank with no summary yet answers EMPTY before any timestamp is compared.
            if (newer == null)
            {
                return ResponseState.EMPTY;
            }
            
            // Strict > means a client reporting the same or a later timestamp gets nothing. For
            // example, a stored 15 against a client 20 sends nothing here, while the alarm
            // standard processor would send. The request fields (DcVoltTimestamp and the like) are
            // named differently from the summary properties, so pair them by the code rather than
            // by name.
            if (newer.DcVoltage.Timestamp > args.DcVoltTimestamp)
            {
                var dcVolt = newer.DcVoltage;
                
                // Both trace lines, the comparison and the summary, sit behind one IsTraceEnabled
                // check, so neither call is made when trace is off.
                if (log.IsTraceEnabled)
                {
                    log.Trace("check dc volt : {0} > {1}", dcVolt.Timestamp, args.DcVoltTimestamp);
                    log.Trace("response lastest dc volt alarm summary : {0}", dcVolt);
                }

                var dcVoltage = ProtoPack.ResponseDataPack(request
                    , PackMsg.RESP_ALARM_SUMMARY_OF_DC_VOLT
                    , PackType.HighLowAlarmSummary
                    , dcVolt);
                Send(linker, dcVoltage);
            }

            if (newer.DcCurrent.Timestamp > args.DcCurrentTimestamp)
            {
                var dcCurrent = newer.DcCurrent;
                
                if (log.IsTraceEnabled)
                {
                    log.Trace("check dc current : {0} > {1}", dcCurrent.Timestamp, args.DcCurrentTimestamp);
                    log.Trace("response lastest dc current alarm summary : {0}", dcCurrent);
                }

                var dcCurr = ProtoPack.ResponseDataPack(request
                    , PackMsg.RESP_ALARM_SUMMARY_OF_DC_CURR
                    , PackType.HighLowAlarmSummary
                    , dcCurrent);
                Send(linker, dcCurr);
            }

            if (newer.AmbientTemperature.Timestamp > args.AmbientTempTimestamp)
            {
                var ambientTemp = newer.AmbientTemperature;
                
                if (log.IsTraceEnabled)
                {
                    log.Trace("check ambient temp : {0} > {1}", ambientTemp.Timestamp, args.AmbientTempTimestamp);
                    log.Trace("response lastest ambient temp alarm summary : {0}", ambientTemp);
                }

                var tempCurr = ProtoPack.ResponseDataPack(request
                    , PackMsg.RESP_ALARM_SUMMARY_OF_AMBIENT_TEMP
                    , PackType.HighLowAlarmSummary
                    , ambientTemp);
                Send(linker, tempCurr);
            }


            if (newer.CellVolt.Timestamp > args.CellVoltTimestamp)
            {
                var volt = newer.CellVolt;
                
                if (log.IsTraceEnabled)
                {
                    log.Trace("check volt : {0} > {1}", newer.CellVolt.Timestamp, args.CellVoltTimestamp);
                    log.Trace("response lastest cell volt alarm summary : {0}", volt);
                }

                var voltResponse = ProtoPack.ResponseDataPack(request
                    , PackMsg.RESP_ALARM_SUMMARY_OF_CELL_VOLT
                    , PackType.HighLowAlarmSummary
                    , volt);
                Send(linker, voltResponse);
            }

            if (newer.CellTemp.Timestamp > args.CellTempTimestamp)
            {
                var temp = newer.CellTemp;
                
                if (log.IsTraceEnabled)
                {
                    log.Trace("check temp : {0} > {1}", newer.CellTemp.Timestamp, args.CellTempTimestamp);
                    log.Trace("response lastest cell temp alarm summary : {0}", temp);
                }

                var tempResponse = ProtoPack.ResponseDataPack(request
                    , PackMsg.RESP_ALARM_SUMMARY_OF_CELL_TEMP
                    , PackType.HighLowAlarmSummary
                    , temp);
                Send(linker, tempResponse);
            }

            if (newer.CellResistance.Timestamp > args.CellResistTimestamp)
            {
                var resist = newer.CellResistance;
                
                if (log.IsTraceEnabled)
                {
                    log.Trace("check Resistance : {0} > {1}", newer.CellResistance.Timestamp, args.CellResistTimestamp);
                    log.Trace("response lastest cell resistance alarm summary : {0}", resist);
                }

                // Cell resistance is the only summary sent as OverWarnAlarmSummary; the other five
                // use HighLowAlarmSummary, so the client must decode this pack with a different
                // type.
                var resistResponse = ProtoPack.ResponseDataPack(request
                    , PackMsg.RESP_ALARM_SUMMARY_OF_CELL_RESIST
                    , PackType.OverWarnAlarmSummary
                    , resist);
                Send(linker, resistResponse);
            }

            // SUCCESS is returned even when every check fails and no pack is sent, so the returned
            // state does not show whether anything went out.
            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// This is the same helper as in the other processors: serialize the pack, wrap the bytes
        /// with their length, and write once to the linker.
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
