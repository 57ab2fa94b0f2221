/*
 * Answers the bank-data requests of one remote client. Response switches on the request's message
 * code and either handles it in a private method here or hands it to one of three static
 * sub-processors, which send only the statistics, alarm standards or alarm summaries the client
 * lacks. Each handler reads its typed payload from the request pack. It then takes current values
 * from the BankDb, or history from the HistoryRepository reached through ServerContext.Instance,
 * and writes zero or more packs to the linker through Send. One request can produce several packs,
 * and they reach the linker in the order they are written.
 */
using System;
using System.Collections.Generic;

using NLog;

using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Bms.DataAccessLayer;

using Pelbenix.Module.RemoteService.Protobuf.Server.BankDataCateProcessors.SubProcessors;

using Pelbenix.Linkers;

namespace Pelbenix.Module.RemoteService.Protobuf.Server.BankDataCateProcessors
{
    /// <summary>
    /// Keeps no instance state besides the static logger. Everything a call needs arrives as
    /// arguments or comes from ServerContext.Instance.
    /// </summary>
    public class BankDataCateGetResponseProcessor
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 응답 처리
        /// </summary>
        /// <param name="linker"></param>
        /// <param name="requestPack"></param>
        /// <param name="bankDb"></param>
        /// <returns></returns>
        public ResponseState Response(ILinker linker, ProtoPack requestPack, BankDb bankDb)
        {
            // Every branch returns a ResponseState; EMPTY is used when the bank has nothing
            // to send, Error only for a message with no handler.
            switch (requestPack.Msg)
            {
                case PackMsg.REQ_BANK:
                    return ResponseBank(linker, bankDb);
                case PackMsg.REQ_DEVICE_INFO:
                    return ResponseDevice(linker, bankDb, requestPack);
                case PackMsg.REQ_BANK_INFO:
                    return ResponseBankInfo(linker, bankDb, requestPack);

                // 가장 최신의 알람 기준 메세지
                case PackMsg.REQ_UPDATED_ALARM_STANDARD:
                    return FindUpdatedAlarmStandardProcessor.Processing(linker, bankDb, requestPack);

                // 가장 최신의 알람 요약 메세지
                case PackMsg.REQ_UPDATED_ALARM_SUMMARY:
                    return FindUpdatedAlarmSummaryProcessor.Processing(linker, bankDb, requestPack);

                // 최신 셀 통계
                case PackMsg.REQ_UPDATE_CELL_STATISTIC:
                    return FindUpdateCellStatisticProcessor.Processing(linker, bankDb, requestPack);

                // 이력 조회
                case PackMsg.REQ_CELL_LIST_HISTORY:
                    return ResponseCellHistoryList(linker, bankDb, requestPack);
                case PackMsg.REQ_CELL_LIST_HISTORY_BANKDATA:
                    return ResponseCellHistoryBankDataList(linker, bankDb, requestPack);
                case PackMsg.REQ_CELL_LIST_HISTORY_DELETE:
                    return ResponseCellHistoryListDelete(linker, bankDb, requestPack);
                case PackMsg.REQ_CELL_LIST_HISTORY_WITH_ALL_CELL_2:
                    return ResponseCellHistoryListWithAllCell2(linker, bankDb, requestPack);
                case PackMsg.REQ_Cell_history_by_no:
                    return ResponseCellHistoryByNo(linker, bankDb, requestPack);

                default:
                    // Unknown codes are logged with both category and message, and nothing is
                    // written to the linker on this path.
                    log.Error("요청 [{0} / {1}] 에대한 메세지 서비스가 없습니다.", requestPack.Category, requestPack.Msg);
                    return ResponseState.ERROR;
            }
        }                

        /// <summary>
        /// Sends the stored bank info only when its Timestamp is strictly greater than the
        /// PackInt64 value the client sent. For example, a client value of 100 with a stored 100
        /// sends nothing, while a stored 150 sends one RESP_BANK_INFO pack. Both cases return
        /// SUCCESS, not EMPTY.
        /// </summary>
        private ResponseState ResponseBankInfo(ILinker linker, BankDb bankDb, ProtoPack requestPack)
        {
            PackTypeCheck.IsSame(requestPack.Type, PackType.PackInt64);
            var bankInfoTimestamp = requestPack.Get<PackInt64>();

            var bankinfo = bankDb.BankInfo;
            if (bankinfo.Timestamp > bankInfoTimestamp.Value)
            {
                var response = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_BANK_INFO, PackType.BankInfo, bankinfo);
                Send(linker, response);
            }

            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// A missing device answers EMPTY before the request payload is read.
        /// </summary>
        private ResponseState ResponseDevice(ILinker linker, BankDb bankDb, ProtoPack requestPack)
        {
            if (bankDb.DeviceInfo == null) { return ResponseState.EMPTY; }

            // The request carries the PackInt64 pack type, and its value is read but not
            // compared, so the device is always sent when present.
            PackTypeCheck.IsSame(requestPack.Type, PackType.PackInt64);
            var deviceTimestamp = requestPack.Get<PackInt64>();

            var device = bankDb.DeviceInfo;
            // Built with ResponseDataPack from the request pack, as is every reply in this class
            // except the one in ResponseBank.
            var response = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_DEVICE_INFO, PackType.DeviceInfo, device);
            Send(linker, response);

            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// Answers a period query with two packs: first the history dates between BeginTime and
        /// EndTime for this bank, then every history cell of the same period. An empty date list
        /// returns EMPTY before the cell query runs, so the client gets either both packs or none.
        /// </summary>
        private ResponseState ResponseCellHistoryList(ILinker linker, BankDb bankDb, ProtoPack requestPack)
        {
            var time = requestPack.Get<PackPeriod>();

            // The repository comes from the process-wide ServerContext, not from the BankDb, so
            // bankDb.Id is what scopes each query to this bank.
            var rep = ServerContext.Instance.RepositoryContainer.HistoryRepository;
            
            // 이력 셀 정보의 시간 목록을 전송
            IList<System.DateTime> historyDates = rep.GetHistoryDate(time.BeginTime, time.EndTime, bankDb.Id);
            if (historyDates.Count == 0)
            {
                log.Trace("목록 없음.");
                return ResponseState.EMPTY;
            }

            log.Trace("목록 {0} 개 전송.", historyDates.Count);
            var datesResponse = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_DATE_LIST_HISTORY, PackType.DateList, historyDates);
            Send(linker, datesResponse);

            // 해당 기간의 모든 이력 셀 정보를 전송함.
            var cells = rep.GetCellHistory(time.BeginTime, time.EndTime, bankDb.Id);
            // The cell list has no emptiness check of its own; only the date list decides whether
            // anything is sent.
            var cellResponse = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_CELL_LIST_HISTORY, PackType.CellList, cells);
            Send(linker, cellResponse);

            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// Follows the same two-pack sequence as ResponseCellHistoryList, but the first pack
        /// carries BankData records (held in a variable named historyDates) under
        /// RESP_CELL_LIST_HISTORY_BANKDATA. The second pack is the same RESP_CELL_LIST_HISTORY cell
        /// list.
        /// </summary>
        private ResponseState ResponseCellHistoryBankDataList(ILinker linker, BankDb bankDb, ProtoPack requestPack)
        {
            var time = requestPack.Get<PackPeriod>();

            var rep = ServerContext.Instance.RepositoryContainer.HistoryRepository;

            // 이력 셀 정보의 시간 목록을 전송
            IList<BankData> historyDates = rep.GetHistoryBankData(time.BeginTime, time.EndTime, bankDb.Id);
            if (historyDates.Count == 0)
            {
                log.Trace("목록 없음.");
                return ResponseState.EMPTY;
            }

            log.Trace("목록 {0} 개 전송.", historyDates.Count);
            var datesResponse = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_CELL_LIST_HISTORY_BANKDATA, PackType.BankDataList, historyDates);
            Send(linker, datesResponse);

            // 해당 기간의 모든 이력 셀 정보를 전송함.
            var cells = rep.GetCellHistory(time.BeginTime, time.EndTime, bankDb.Id);
            var cellResponse = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_CELL_LIST_HISTORY, PackType.CellList, cells);
            Send(linker, cellResponse);

            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// Deletes the history at arg.Time for this bank through the repository. No pack is sent
        /// back, and SUCCESS is returned once the repository call returns.
        /// </summary>
        private ResponseState ResponseCellHistoryListDelete(ILinker linker, BankDb bankDb, ProtoPack requestPack)
        {
            var arg = requestPack.Get<PackTimeArg>();

            var rep = ServerContext.Instance.RepositoryContainer.HistoryRepository;

            // 해당 시간의 이력 셀 정보 삭제
            rep.GetHistoryDateDelete(arg.Time, bankDb.Id);

            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// Sends the GetHistoryDateWithAll2 result as a single DateWithCell2 pack, with no separate
        /// cell list; an empty result returns EMPTY.
        /// </summary>
        private ResponseState ResponseCellHistoryListWithAllCell2(ILinker linker, BankDb bankDb, ProtoPack requestPack)
        {
            var time = requestPack.Get<PackPeriod>();            
            
            // 이력 셀 정보의 시간 목록을 전송
            var historyDates = ServerContext.Instance.RepositoryContainer.HistoryRepository.GetHistoryDateWithAll2(time.BeginTime, time.EndTime, bankDb.Id);
            if (historyDates.Count == 0)
            {
                log.Trace("목록 없음.");
                return ResponseState.EMPTY;
            }
                        
            log.Trace("목록 {0} 개 전송.", historyDates.Count);

            var datesResponse = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_CELL_LIST_HISTORY_WITH_ALL_CELL_2, PackType.DateWithCell2, historyDates);
            Send(linker, datesResponse);

            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// Looks up history for the cell number and period in the request; an empty result answers
        /// EMPTY.
        /// </summary>
        private ResponseState ResponseCellHistoryByNo(ILinker linker, BankDb bankDb, ProtoPack requestPack)
        {
            var arg = requestPack.Get<PackCellNoPeriod>();
            // The client leaves BankId empty; the repository filters on it.
            arg.BankId = bankDb.Id;

            // BankId was overwritten just above, so whatever the client put there never reaches
            // this query.
            var historycells = ServerContext.Instance.RepositoryContainer.HistoryRepository.GetHistoryByCellNo(arg);
            if (historycells.Count == 0)
            {
                log.Trace("목록 없음.");
                return ResponseState.EMPTY;
            }

            // The result goes back as a CellList pack, the same pack type the period queries use
            // for cells, under its own RESP_Cell_history_by_no code.
            var datesResponse = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_Cell_history_by_no, PackType.CellList, historycells);
            Send(linker, datesResponse);

            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// Sends the whole Bank object every time, without reading any payload. The pack is built
        /// by BankDataCatePack from bankDb.Id rather than from a request pack.
        /// </summary>
        private ResponseState ResponseBank(ILinker linker, BankDb bankDb)
        {
            var response = ProtoPack.BankDataCatePack(PackMsg.RESP_BANK, bankDb.Id, PackType.Bank, bankDb.Bank);

            Send(linker, response);

            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// BankDataCate 객체 전송 
        /// </summary>
        /// <param name="linker"></param>
        /// <param name="pack"></param>
        private void Send(ILinker linker, ProtoPack pack)
        {
            // Serializes the pack and hands the bytes to the linker as one WriteMessage whose
            // MsgSize is the full serialized length. Each sub-processor has the same helper.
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
