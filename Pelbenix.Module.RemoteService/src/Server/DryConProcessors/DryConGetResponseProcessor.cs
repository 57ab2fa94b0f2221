/*
 * Answers dry-contact and external-alarm requests for one bank. Read requests reply with data
 * taken from the in-memory bank or from repositories reached through the ServerContext singleton.
 * Those reads are the dry-contact state, external alarm history filtered by a query from the
 * client, and the bank's external alarm settings. A settings change replaces the stored settings
 * for the bank and updates the in-memory DryIo, with no reply sent. Replies are serialized by Send
 * and written to the linker.
 */
using NLog;
using System;
using System.Collections.Generic;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Linkers;

namespace Pelbenix.Module.RemoteService.Protobuf.Server.DryConProcessors
{
    /// <summary>
    /// Answers dry-contact and external-alarm requests for one bank; every handled message returns
    /// SUCCESS, anything else NOT_SUPPORT_SERVICE without logging.
    /// </summary>
    class DryConGetResponseProcessor
    {
        static readonly NLog.Logger log = LogManager.GetCurrentClassLogger();

        public ResponseState Response(ILinker linker, ProtoPack requestPack, BankDb bankdb)
        {
            switch (requestPack.Msg)
            {
                case PackMsg.REQ_DRYIO: //건접점 데이터 전송
                    // The DryIo sent is the bank's in-memory object, so it already reflects any
                    // SetEnable applied by REQ_AddExternalSetting.
                    ProtoPack optswitchPack = ProtoPack.ResponseDataPack<DryIo>(requestPack, PackMsg.RESP_DRYIO, PackType.DryContact, bankdb.Bank.DryIo);
                    Send(linker, optswitchPack);
                    return ResponseState.SUCCESS;

                 case PackMsg.REQ_ExternalHistory: //외부경보 가져오기
                    IHistoryRepository historyRepo = ServerContext.Instance.RepositoryContainer.HistoryRepository;
                    // The history query comes from the client's pack and is passed unchanged to
                    // the repository, which does the filtering.
                    ExternalAlarmHistory history = requestPack.Get<ExternalAlarmHistory>();
                    IList<ExternalAlarm> externalAlarms = historyRepo.ExternalHistory(history);
                    ProtoPack res_OptSwitch = ProtoPack.ResponseDataPack<IList<ExternalAlarm>>(requestPack, PackMsg.RESP_ExternalHistory, PackType.ExternalList, externalAlarms);
                    Send(linker, res_OptSwitch);
                    return ResponseState.SUCCESS;
                
                case PackMsg.REQ_ListExternalSetting://외부경보 셋팅 가져오기
                    // Settings are looked up by the request pack's Guid, which is taken as the
                    // bank id.
                    var settings = ServerContext.Instance.RepositoryContainer.InfoRepository.ExternalSelectByBank(requestPack.Guid);
                    ProtoPack packet = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_ListExternalSetting, PackType.ListExternalSetting, settings);
                    Send(linker, packet);
                    return ResponseState.SUCCESS;

                case PackMsg.REQ_AddExternalSetting://외부경보 셋팅값 변경하기
                    var changeSetting = ServerContext.Instance.RepositoryContainer.InfoRepository;
                    // The stored settings are replaced wholesale rather than merged: all rows for
                    // the bank Guid are deleted before the new list is read from the pack and
                    // added.
                    changeSetting.ExternalDeleteByBank(requestPack.Guid);
                    List<ExternalSetting> exts = requestPack.Get<List<ExternalSetting>>();
                    changeSetting.AddList(exts);
                    // After storage, the same list is applied to the in-memory DryIo, so later
                    // REQ_DRYIO replies use the new enable state without a reload.
                    bankdb.Bank.DryIo.SetEnable(exts);
                    // No pack is written to the linker for this message; the sender gets only the
                    // returned state.
                    return ResponseState.SUCCESS;
                default:
                    return ResponseState.NOT_SUPPORT_SERVICE;
            }
        }

        private void Send(ILinker linker, ProtoPack pack)
        {
            byte[] msg = ProtoPack.Serialize(pack);
            WriteMessage writeMessage = new WriteMessage { MessageData = msg, MsgSize = msg.Length };
            linker.WriteMessage(writeMessage);
        }

    }
}
