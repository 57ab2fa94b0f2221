/*
 * Routes alarm-category requests to handlers chosen by the pack's message code, and returns a
 * ResponseState to the caller. The handlers read current alarms from the AlarmObserver singleton's
 * bank and cell stores, and alarm history from the repositories held by ServerContext. Any reply
 * goes back as a serialized ProtoPack on the same linker the request came in on. The current-alarm
 * list always sends replies, while the history lists send nothing and report EMPTY when there are
 * no rows. The delete handler sends no reply pack at all.
 */
using NLog;
using Pelbenix.Bms.AlarmService;
using Pelbenix.Bms.DataAccessLayer.Alarm;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Linkers;

namespace Pelbenix.Module.RemoteService.Protobuf.Server.AlarmCateProcessors
{
    internal class AlarmCateGetResponseProcessor
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// An unmatched message code is only logged and answered with NOT_SUPPORT_SERVICE, and no
        /// pack is written to the linker.
        /// </summary>
        public ResponseState Response(ILinker linker, ProtoPack requestPack)
        {
            switch(requestPack.Msg)
            {
                case PackMsg.REQ_BANK_ALARM_LIST :
                    return ResponseBankAlarmList(linker, requestPack);

                case PackMsg.REQ_BANK_CELL_ALARM_DELETE:
                    return ResponseBankCellAlarmDelete(linker, requestPack);

                case PackMsg.REQ_BANK_HISTORY_ALARM_LIST:
                    return ResponseBankAlarmHistoryList(linker, requestPack);

                case PackMsg.REQ_CELL_HISTORY_ALARM_LIST:
                    return ResponseCellAlarmHistoryList(linker, requestPack);

                case PackMsg.REQ_HISTORY_ALARM_LIST:
                    return ResponseHistoryAlarmList(linker, requestPack);

                default:
                    log.Error("요청 [{0} / {1}] 에대한 메세지 서비스가 없습니다.", requestPack.Category, requestPack.Msg);
                    return ResponseState.NOT_SUPPORT_SERVICE;
            }
        }

        /// <summary>
        /// Sends two packs that answer the same request: the bank's current bank alarms first, then
        /// its cell alarms. It returns SUCCESS even when both lists are empty, unlike the history
        /// handlers below.
        /// </summary>
        private ResponseState ResponseBankAlarmList(ILinker linker, ProtoPack requestPack)
        {
            var bankAlarmList = AlarmObserver.Instance.BankAlarmDb.GetBankAlarmItemOfBank(requestPack.Guid);
            var protoPack_BankAlarm = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_ALARM_LIST_OF_BANK, PackType.AlarmItemList, bankAlarmList);
            Send(linker, protoPack_BankAlarm);

            var cellAlarmList = AlarmObserver.Instance.CellAlarmDb.GetCellAlarmItemOfBank(requestPack.Guid);
            var protoPack_CellAlarm = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_ALARM_LIST_OF_CELL, PackType.AlarmItemList, cellAlarmList);
            Send(linker, protoPack_CellAlarm);
            
            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// Picks one current alarm of the bank named by Guid, marks it Delete and removes it from
        /// its store's item collection by Id. It then deletes the history record keyed by that Id
        /// and MakeTime. The result is reported only through the returned state.
        /// </summary>
        private ResponseState ResponseBankCellAlarmDelete(ILinker linker, ProtoPack requestPack)
        {
            log.Trace("Bank and Cell  Alarm  Delete  요청");
            // If neither loop below finds a match, this placeholder item stays selected, and its
            // Id and MakeTime are what the removal and the history deletes use.
            var bankCellAlarmDelete = new AlarmItem();
            // Any Type other than Bank takes the cell branch.
            if (requestPack.Type == PackType.Bank)
            {
                var bi = requestPack.Get<Cell>();
                var alarmItemList = AlarmObserver.Instance.BankAlarmDb;
                foreach(var bankAlarmCurrent in alarmItemList.GetBankAlarmItemOfBank(requestPack.Guid))
                {
                    // Bank alarms are matched by their own Id against RequestGuid, and only the
                    // first match is kept.
                    if(bankAlarmCurrent.Id == requestPack.RequestGuid)
                    {
                        bankCellAlarmDelete = bankAlarmCurrent;
                        break;
                    }
                }
                var alarmItems = alarmItemList.Items;
                bankCellAlarmDelete.State = AlarmProcessState.Delete;
                // The result of TryRemove is discarded, so the history deletes below run whether
                // or not the Id was present.
                alarmItems.TryRemove(bankCellAlarmDelete.Id ,out var alarmItem);
            }
            else
            {
                var ci = requestPack.Get<Cell>();
                var alarmItemList = AlarmObserver.Instance.CellAlarmDb;
                foreach(var cellAlarm in alarmItemList.GetCellAlarmItemOfBank(requestPack.Guid))
                {
                    // Cell alarms are matched by the CellNo in the request's Cell payload, not by
                    // Id, so the first alarm in the bank for that cell is the one deleted.
                    if(ci.CellNo == cellAlarm.CellNo)
                    {
                        bankCellAlarmDelete = cellAlarm;
                        break;
                    }
                }
                var alarmItems = alarmItemList.Items;
                bankCellAlarmDelete.State = AlarmProcessState.Delete;
                alarmItems.TryRemove(bankCellAlarmDelete.Id, out var alarmItem);
            }

            var dataManager = ServerContext.Instance.RepositoryContainer;

            // History records are addressed by the pair of alarm Id and creation time, in the
            // persistent repository first and then in the memory repository.
            dataManager.HistoryRepository.GetAlarmHistoryDelete(bankCellAlarmDelete.Id, bankCellAlarmDelete.MakeTime);
            var memRepotitory = dataManager.MemRepository;
            memRepotitory.GetAlarmHistoryDelete(bankCellAlarmDelete.Id,bankCellAlarmDelete.MakeTime);
            memRepotitory.GetAlarmHistoryDelete(bankCellAlarmDelete.Id,bankCellAlarmDelete.MakeTime);
            return  ResponseState.SUCCESS;
        }

        /// <summary>
        /// Returns bank-category history for the bank in Guid. For example, three stored records go
        /// out as one pack holding all three, while zero records give EMPTY and no pack.
        /// </summary>
        private ResponseState ResponseBankAlarmHistoryList(ILinker linker, ProtoPack requestPack)
        {
            log.Trace("뱅크 Alarm history 요청");
            var waitingAlaramItems = ServerContext.Instance.RepositoryContainer.HistoryRepository.GetAlarmHistory(AlarmCategory.Bank, requestPack.Guid);
            var itemCount = waitingAlaramItems.Count;

            if (itemCount == 0)
            {
                log.Trace("목록 없음.");
                return ResponseState.EMPTY;
            }

            log.Trace("목록 {0} 개 전송.", itemCount);
            var protoPack = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_ALARM_LIST_OF_BANK_HISTORY, PackType.AlarmItemList, waitingAlaramItems);
            Send(linker, protoPack);
            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// Works the same way as the bank history handler but asks for the Cell category, and
        /// replies with the cell-history message code.
        /// </summary>
        private ResponseState ResponseCellAlarmHistoryList(ILinker linker, ProtoPack requestPack)
        {
            log.Trace("셀 Alarm history 요청");
            var waitingAlaramItems = ServerContext.Instance.RepositoryContainer.HistoryRepository.GetAlarmHistory(AlarmCategory.Cell, requestPack.Guid);
            var itemCount = waitingAlaramItems.Count;

            if (itemCount == 0)
            {
                log.Trace("목록 없음.");
                return ResponseState.EMPTY;
            }

            log.Trace("목록 {0} 개 전송.", itemCount);
            var protoPack = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_ALARM_LIST_OF_CELL_HISTORY, PackType.AlarmItemList, waitingAlaramItems);
            Send(linker, protoPack);
            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// Filters only by the BeginTime–EndTime window carried in the PackPeriod payload, not by
        /// bank, so it returns every category in that window.
        /// </summary>
        private ResponseState ResponseHistoryAlarmList(ILinker linker, ProtoPack requestPack)
        {
            log.Trace("Alarm history 요청");
            var dbGeter = ServerContext.Instance.RepositoryContainer.HistoryRepository;
            var period = requestPack.Get<PackPeriod>();
            var historyAlarms = dbGeter.GetAlarmHistory(period.BeginTime, period.EndTime);
            var historyAlarmCount = historyAlarms.Count;
            
            if (historyAlarmCount == 0)
            {
                log.Trace("목록 없음.");
                return ResponseState.EMPTY;
            }

            log.Trace("목록 {0} 개 전송.", historyAlarmCount);
            var protoPack = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_HISTORY_ALARM_LIST, PackType.AlarmItemList, historyAlarms);
            Send(linker, protoPack);
            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// Serializes the whole pack and sets MsgSize to the byte length before handing the message
        /// to the linker.
        /// </summary>
        private static void Send(ILinker linker, ProtoPack pack)
        {
            byte[] m_Data = ProtoPack.Serialize(pack);
            var wMsg = new WriteMessage();
            wMsg.MessageData = m_Data;
            wMsg.MsgSize = m_Data.Length;
            linker.WriteMessage(wMsg);
        }
    }
}
