/*
 * Sends a remote client the bank's latest cell statistics for voltage, temperature and resistance.
 * Each goes as its own Statistic pack, and only when the stored item is newer than the timestamp
 * the client reports for it. The PackTimestampOfCellStatistic payload carries one timestamp per
 * item, so one request yields zero to three packs in a fixed order: volt, temp, resistance.
 */
using System;

using NLog;

using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.DataAccessLayer;

using Pelbenix.Linkers;


namespace Pelbenix.Module.RemoteService.Protobuf.Server.BankDataCateProcessors.SubProcessors
{
    static class FindUpdateCellStatisticProcessor
    {
        private static readonly Logger log = NLog.LogManager.GetCurrentClassLogger();

        public static ResponseState Processing(ILinker linker, BankDb bankDb, ProtoPack request)
        {
            PackTypeCheck.IsSame(request.Type, PackType.PackTimestampOfCellStatistic);
            var args = request.Get<PackTimestampOfCellStatistic>();

            var newer = bankDb.CellStatistic;
            // A bank with no statistic yet answers EMPTY, so the per-item checks below never
            // touch a null.
            if (newer == null)
            {
                return ResponseState.EMPTY;
            }

            // Only strictly newer items are sent. A client volt timestamp of 10 with a stored 12
            // sends the volt pack, while equal values send nothing. The three checks are
            // independent, and SUCCESS is returned even when none of them sends.
            if (newer.CellVolt.Timestamp > args.CellVoltTimestamp)
            {
                var volt = newer.CellVolt;
                // The IsTraceEnabled guard skips the trace call entirely when trace logging is
                // off; it has no effect on what is sent.
                if (log.IsTraceEnabled) { log.Trace("response lastest volt statistic : {0}", volt); }

                var voltResponse = ProtoPack.ResponseDataPack(request
                    , PackMsg.RESP_STATISTIC_OF_CELL_VOLT
                    , PackType.Statistic
                    , volt);
                Send(linker, voltResponse);
            }
            if (newer.CellTemp.Timestamp > args.CellTempTimestamp)
            {
                var temp = newer.CellTemp;
                if (log.IsTraceEnabled) { log.Trace("response lastest temp statistic : {0}", temp); }

                var tempResponse = ProtoPack.ResponseDataPack(request
                    , PackMsg.RESP_STATISTIC_OF_CELL_TEMP
                    , PackType.Statistic
                    , temp);
                Send(linker, tempResponse);
            }
            if (newer.CellResistance.Timestamp > args.CellResistTimestamp)
            {
                var resist = newer.CellResistance;
                if (log.IsTraceEnabled) { log.Trace("response lastest resistance statistic : {0}", resist); }

                var resistResponse = ProtoPack.ResponseDataPack(request
                    , PackMsg.RESP_STATISTIC_OF_CELL_RESIST
                    , PackType.Statistic
                    , resist);
                Send(linker, resistResponse);
            }

            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// This is the same serialize-and-write helper as in BankDataCateGetResponseProcessor: one
        /// pack becomes one WriteMessage.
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
