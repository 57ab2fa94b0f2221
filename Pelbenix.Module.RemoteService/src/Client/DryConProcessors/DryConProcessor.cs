/*
 * Handles dry-contact and external-alarm responses for one bank. The bank is first looked up in
 * context.BankViewDic by pack.Guid, and every branch runs only when it is found, so a missing bank
 * or an unlisted Msg leaves no trace. The dry-contact reading is stored on the BankView. The
 * external history, external setting list and add-setting responses are instead decoded and passed
 * to the callback that remoteProxy holds under pack.RequestGuid. In those branches the bank view
 * is not read, but its lookup still gates them.
 */
using Pelbenix.Module.RemoteService.Protobuf.Client;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.ViewLayer;
using NLog;
using System;
using System.Collections.Generic;

namespace Pelbenix.Module.RemoteService.Protobuf.Client.DryConProcessors
{
    static class DryConProcessor
    {
        static Logger log = LogManager.GetCurrentClassLogger();

        public static void Processing(RemoteContext context, IRemoteProxy remoteProxy, ProtoPack pack)
        {
            Guid guid = pack.Guid;
            if (context.BankViewDic.TryGetValue(guid, out BankView bankView))
            {
                // The dry-contact state is the only result in this class that is kept on the view,
                // and each such response replaces the previous one.
                if (pack.Msg == PackMsg.RESP_DRYIO) //108
                {
                    PackTypeCheck.IsSame(pack.Type, PackType.DryContact);
                    var dryIo = pack.Get<DryIo>();
                    log.Debug("{0} : {1}", bankView.Name, dryIo);

                    bankView.DryIo = dryIo;
                }
                else if (pack.Msg == PackMsg.RESP_ExternalHistory)// 132
                {
                    PackTypeCheck.IsSame(pack.Type, PackType.ExternalList);
                    List<ExternalAlarm> allLastExternalAlarm = pack.Get<List<ExternalAlarm>>();
                    // An empty RequestGuid means the decoded list is dropped without logging. A
                    // non-empty id with no registered action is logged as an error.
                    if (pack.RequestGuid != Guid.Empty)
                    {
                        if (remoteProxy.TryGetResponseAction(pack.RequestGuid, out Action<IRemoteProxy, PackActionData> pa))
                        {
                            pa(remoteProxy, new PackActionData() { Msg = pack.Msg, Type = pack.Type, Value = allLastExternalAlarm });
                        }
                        else
                        {
                            log.Error("액션콜이 존재하지 않습니다.");
                        }
                    }
                }
                else if (pack.Msg == PackMsg.RESP_ListExternalSetting)//134
                {
                    PackTypeCheck.IsSame(pack.Type, PackType.ListExternalSetting);
                    List<ExternalSetting> allLastExternalSetting = pack.Get<List<ExternalSetting>>();
                    if (pack.RequestGuid != Guid.Empty)
                    {
                        if (remoteProxy.TryGetResponseAction(pack.RequestGuid, out Action<IRemoteProxy, PackActionData> pa))
                        {
                            pa(remoteProxy, new PackActionData() { Msg = pack.Msg, Type = pack.Type, Value = allLastExternalSetting });
                        }
                        else
                        {
                            log.Error("액션콜이 존재하지 않습니다.");
                        }
                    }
                }
                else if (pack.Msg == PackMsg.RESP_AddExternalSetting)//136
                {
                    // This response has no payload to decode, so the callback gets only Msg and
                    // Type, with Value left unset.
                    PackTypeCheck.IsSame(pack.Type, PackType.AddExternalSetting);
                    if (pack.RequestGuid != Guid.Empty)
                    {
                        if (remoteProxy.TryGetResponseAction(pack.RequestGuid, out Action<IRemoteProxy, PackActionData> pa))
                        {
                            pa(remoteProxy, new PackActionData() { Msg = pack.Msg, Type = pack.Type });
                        }
                        else
                        {
                            log.Error("액션콜이 존재하지 않습니다.");
                        }
                    }
                }
            }

        }
    }
}
