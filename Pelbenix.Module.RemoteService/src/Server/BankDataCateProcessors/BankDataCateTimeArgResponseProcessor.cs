/*
 * Answers time-based bank data requests from one BankDb. Response reads a PackTimeArg from the
 * request and switches on the message type. Each handler builds a reply from the bank's state at
 * or after the client's time. For the DC list and cell list, that time goes to BankDb. For DC and
 * ambient temperature, each record's Time is compared with the client's time. Every reply pack is
 * serialized by Send and written to the linker as one WriteMessage, and the handler's result
 * becomes the ResponseState returned to the caller.
 */
using NLog;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Remote;
using Pelbenix.Linkers;

namespace Pelbenix.Module.RemoteService.Protobuf.Server.BankDataCateProcessors
{
    public class BankDataCateTimeArgResponseProcessor
    {
        static readonly NLog.Logger log = LogManager.GetCurrentClassLogger();

        public ResponseState Response(ILinker linker, ProtoPack requestPack, BankDb bankDb)
        {
            // The time argument is read before the switch, so it is taken from the pack for every
            // message, including one that ends in the default branch.
            PackTimeArg timeArg  = requestPack.Get<PackTimeArg>();

            switch (requestPack.Msg)
            {
                case PackMsg.REQ_BANK_DC_LIST:
                    return ResponseBankDcList(linker, bankDb, timeArg);

                case PackMsg.REQ_BANK_DC_AMBIENT_TEMP:
                    return ResponseDcAmbientTemp(linker, bankDb, timeArg);
                    
                case PackMsg.REQ_CELL_LIST:
                    return ResponseCellList(linker, bankDb, timeArg);

                default:
                    log.Error("요청 [{0} / {1}] 에대한 메세지 서비스가 없습니다.", requestPack.Category, requestPack.Msg);
                    return ResponseState.NOT_SUPPORT_SERVICE;

            }
        }

        /// <summary>
        /// 표시모드 직류 정보 응답
        /// </summary>
        private ResponseState ResponseBankDcList(ILinker linker, BankDb bankDb, PackTimeArg timeArg)
        {
            // The client's time is passed straight to BankDb, which builds the list; the pack is
            // sent and SUCCESS returned whatever the list holds.
            var bankDcList = bankDb.ToBankDcList(timeArg.Time);
            var pack = ProtoPack.BankDataCatePack(PackMsg.RESP_BANK_DC_LIST, bankDb.Id, PackType.BankDcList, bankDcList);
            Send(linker, pack);

            return ResponseState.SUCCESS;
        }


        /// <summary>
        /// 뱅크 DC/ 온도정보 갱신
        /// </summary>
        private ResponseState ResponseDcAmbientTemp(ILinker linker, BankDb bankDb, PackTimeArg timeArg)
        {
            // nothingSent stays true only when nothing was sent. It picks the return state.
            bool nothingSent = true;

            log.Trace("check dc {0} > {1}", bankDb.BankDc.Time, timeArg.Time);
            // The comparison is strictly greater, so a record stamped exactly at the client's time
            // counts as already seen: BankDc.Time 10:00:05 against 10:00:05 sends nothing, while
            // 10:00:06 sends pack1.
            if (bankDb.BankDc.Time > timeArg.Time)
            {
                var pack1 =
                    ProtoPack.BankDataCatePack(PackMsg.RESP_BANK_DC_AMBIENT_TEMP, bankDb.Id, PackType.BankDc, bankDb.BankDc);
                // When both values are newer, two separate messages go out, DC first and then
                // temperature.
                Send(linker, pack1);
                nothingSent = false;
            }

            log.Trace("check temp {0} > {1}", bankDb.AmbientTemp.Time, timeArg.Time);
            if (bankDb.AmbientTemp.Time > timeArg.Time)
            {
                // Temperature goes out under the same RESP_BANK_DC_AMBIENT_TEMP message as DC and is told
                // apart only by PackType.AmbientTemp.
                var pack2 =
                    ProtoPack.BankDataCatePack(PackMsg.RESP_BANK_DC_AMBIENT_TEMP, bankDb.Id, PackType.AmbientTemp,
                        bankDb.AmbientTemp);
                Send(linker, pack2);
                nothingSent = false;
            }

            if (nothingSent)
            {
                // When neither value is newer, no packet is sent and EMPTY tells the
                // caller the client already has the latest data.
                return ResponseState.EMPTY;
            }
            else
            {
                return ResponseState.SUCCESS;
            }

            
        }


        /// <summary>
        /// 셀정보 갱신
        /// </summary>
        private ResponseState ResponseCellList(ILinker linker, BankDb bankDb, PackTimeArg timeArg)
        {
            // There is no EMPTY case here: the cell list pack is sent and SUCCESS returned
            // whatever ToCellList produces for the time.
            ProtoPack pack = ProtoPack.BankDataCatePack(PackMsg.RESP_CELL_LIST, bankDb.Id, PackType.CellList, bankDb.ToCellList(timeArg.Time));
            Send(linker, pack);
            return ResponseState.SUCCESS;
        }

        private void Send(ILinker linker, ProtoPack pack)
        {
            // MsgSize is taken from the serialized array itself, so the length always matches
            // MessageData.
            byte[] msg = ProtoPack.Serialize(pack);
            WriteMessage writeMessage = new WriteMessage { MessageData = msg, MsgSize = msg.Length };
            linker.WriteMessage(writeMessage);
        }


    }
}
