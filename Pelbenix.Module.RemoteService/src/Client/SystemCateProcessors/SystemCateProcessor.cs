/*
 * Handles system-level responses that are not tied to a single bank view. Processing switches on
 * pack.Msg, and most handlers decode the payload and hand it to the callback that remoteProxy
 * holds under pack.RequestGuid, wrapped in a PackActionData with the pack's Msg and Type. The
 * system-log response instead changes RemoteContext directly: it advances
 * LastTimestampOfSysLogOfBank and applies site and bank additions, deletions and renames. Any Msg
 * not listed falls through to a Type check, so a DeviceInfoList payload is forwarded under
 * whatever Msg it came with.
 */
using Pelbenix.Module.RemoteService.Protobuf.Client;
using Pelbenix.Bms.AlarmService.Mail;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Pelbenix.Bms.ViewLayer;

namespace Pelbenix.Module.RemoteService.Protobuf.Client.SystemCateProcessors
{
    static class SystemCateProcessor
    {
        static Logger log = LogManager.GetCurrentClassLogger();

        public static void Processing(RemoteContext context, IRemoteProxy remoteProxy, ProtoPack pack)
        {
            switch (pack.Msg)
            {
                case PackMsg.RESP_ADD_NEW_BANK:
                    RecvAddNewBankResponse(context, remoteProxy, pack);
                    break;
                case PackMsg.RESP_SYSTEM_LOG:
                    RecvSystemLogResponse(context, remoteProxy, pack);
                    break;
                case PackMsg.RESP_OID_LIST:
                    RecvOidListResponse(context, remoteProxy, pack);
                    break;
                case PackMsg.RESP_DISLOG_LIST:
                    RecvDisLogListResponse(context, remoteProxy, pack);
                    break;
                case PackMsg.RESP_DISLOG_DATAS:
                    RecvDisLogDataListResponse(context, remoteProxy, pack);
                    break;
                case PackMsg.RESP_EMAIL_INFO:
                    RecvEmailInfoResponse(context, remoteProxy, pack);
                    break;
                case PackMsg.RESP_SEND_TEST_EMAIL:
                    RecvSendTestEmailResponse(context, remoteProxy, pack);
                    break;
                case PackMsg.RESP_AlarmDbInfo:
                    RecvSendAlarmDbInfo(context, remoteProxy, pack);
                    break;
                // The default case routes on Type rather than Msg. A DeviceInfoList pack is
                // forwarded whatever its Msg, and anything else is logged with its Category and
                // Msg.
                default:
                    if (pack.Type == PackType.DeviceInfoList)
                    {
                        RecvSystemDeviceInfoList(context, remoteProxy, pack);
                        break;
                    }
                    log.Error("응닶 [{0} / {1}] 에대한 메세지 서비스가 없습니다.", pack.Category, pack.Msg);
                    break;
            }
        }

        /// <summary>
        /// PostDbValues stays null when the pack is not an AlarmDb pack, yet the callback is still
        /// invoked with that null Value. With an empty RequestGuid or no registered action, nothing
        /// is logged.
        /// </summary>
        static void RecvSendAlarmDbInfo(RemoteContext context, IRemoteProxy remoteProxy, ProtoPack pack)
        {
            AlarmDb PostDbValues = null;
            if (pack.Type == PackType.AlarmDb)
            {
                PostDbValues = pack.Get<AlarmDb>();
            }
            if (pack.RequestGuid != Guid.Empty &&
                remoteProxy.TryGetResponseAction(pack.RequestGuid, out var pa))
            {
                pa(remoteProxy, new PackActionData() { Msg = pack.Msg, Type = pack.Type, Value = PostDbValues });
            }
        }

        /// <summary>
        /// Forwards the decoded PackString only when the Type matches; other Types and a missing
        /// callback end silently. Unlike the sibling handlers, there is no Guid.Empty test before
        /// the lookup.
        /// </summary>
        static void RecvSendTestEmailResponse(RemoteContext context, IRemoteProxy remoteProxy, ProtoPack pack)
        {
            if (pack.Type == PackType.PackString)
            {
                var testEmailInfo = pack.Get<PackString>();

                if (remoteProxy.TryGetResponseAction(pack.RequestGuid, out var pa))
                {
                    pa(remoteProxy, new PackActionData() { Msg = pack.Msg, Type = pack.Type, Value = testEmailInfo });
                }
            }
        }

        /// <summary>
        /// Has the same shape as the alarm-DB handler: a Type other than EmailInfo still triggers
        /// the callback, with a null Value.
        /// </summary>
        static void RecvEmailInfoResponse(RemoteContext context, IRemoteProxy remoteProxy, ProtoPack pack)
        {
            EmailProperty EmailInfoValues = null;
            if (pack.Type == PackType.EmailInfo)
            {
                EmailInfoValues = pack.Get<EmailProperty>();
            }
            if (pack.RequestGuid != Guid.Empty &&
                remoteProxy.TryGetResponseAction(pack.RequestGuid, out var pa))
            {
                pa(remoteProxy, new PackActionData() { Msg = pack.Msg, Type = pack.Type, Value = EmailInfoValues });
            }
        }

        /// <summary>
        /// This Msg can carry either bank data rows or cell rows, distinguished by Type. The
        /// PackActionData carries the pack's own Type, which is what separates the two list kinds
        /// for the receiver. Any other Type is ignored without logging.
        /// </summary>
        static void RecvDisLogDataListResponse(RemoteContext context, IRemoteProxy remoteProxy, ProtoPack pack)
        {
            if (pack.Type == PackType.BankDataList)
            {
                List<BankData> EventLogDataList = pack.Get<List<BankData>>();

                if (pack.RequestGuid != Guid.Empty)
                {
                    if (remoteProxy.TryGetResponseAction(pack.RequestGuid, out var pa))
                    {
                        log.Trace("알람 응답 엑션 콜.");
                        pa(remoteProxy, new PackActionData() { Msg = pack.Msg, Type = pack.Type, Value = EventLogDataList });
                    }
                    else
                    {
                        log.Error("액션콜이 존재하지 않습니다.");
                    }
                }
            }
            else if (pack.Type == PackType.CellList)
            {
                List<Cell> CellLogDataList = pack.Get<List<Cell>>();
                if (pack.RequestGuid != Guid.Empty)
                {
                    if (remoteProxy.TryGetResponseAction(pack.RequestGuid, out var pa))
                    {
                        log.Trace("알람 응답 엑션 콜.");
                        pa(remoteProxy, new PackActionData() { Msg = pack.Msg, Type = pack.Type, Value = CellLogDataList });
                    }
                    else
                    {
                        log.Error("액션콜이 존재하지 않습니다.");
                    }
                }
            }
        }

        /// <summary>
        /// Decodes the discharge-info list and forwards it. An empty RequestGuid drops it silently,
        /// while a missing action is logged.
        /// </summary>
        static void RecvDisLogListResponse(RemoteContext context, IRemoteProxy remoteProxy, ProtoPack pack)
        {
            PackTypeCheck.IsSame(pack.Type, PackType.DischargeInfoList);
            List<DischargeInfo> EventLogValues = pack.Get<List<DischargeInfo>>();

            if (pack.RequestGuid != Guid.Empty)
            {
                if (remoteProxy.TryGetResponseAction(pack.RequestGuid, out var pa))
                {
                    log.Trace("알람 응답 엑션 콜.");
                    pa(remoteProxy, new PackActionData() { Msg = pack.Msg, Type = pack.Type, Value = EventLogValues });
                }
                else
                {
                    log.Error("액션콜이 존재하지 않습니다.");
                }
            }
        }

        /// <summary>
        /// Forwards the decoded Bank list as the OID-list result, using the same RequestGuid rules
        /// as the discharge-info handler.
        /// </summary>
        static void RecvOidListResponse(RemoteContext context, IRemoteProxy remoteProxy, ProtoPack pack)
        {
            PackTypeCheck.IsSame(pack.Type, PackType.BankList);
            List<Bank> OidListValues = pack.Get<List<Bank>>();

            if (pack.RequestGuid != Guid.Empty)
            {
                if (remoteProxy.TryGetResponseAction(pack.RequestGuid, out var pa))
                {
                    log.Trace("알람 응답 엑션 콜.");
                    pa(remoteProxy, new PackActionData() { Msg = pack.Msg, Type = pack.Type, Value = OidListValues });
                }
                else
                {
                    log.Error("액션콜이 존재하지 않습니다.");
                }
            }
        }

        /// <summary>
        /// Applies a batch of site and bank change logs to the context. An empty batch changes
        /// nothing, including the stored timestamp. A Type other than SystemLogOfBankList is only
        /// logged.
        /// </summary>
        static void RecvSystemLogResponse(RemoteContext context, IRemoteProxy remoteProxy, ProtoPack pack)
        {
            if (pack.Type == PackType.SystemLogOfBankList)
            {
                var logList = pack.Get<List<SystemLogOfBank>> ();

                if(logList.Count > 0)
                {
                    // The stored timestamp is the batch's largest, not its last, so list order
                    // does not matter: timestamps 10, 30 and 20 leave it at 30.
                    context.LastTimestampOfSysLogOfBank = logList.Max(bank => bank.Timestamp);

                    var addBankList = new List<Bank>();
                    var addSiteList = new List<Site>();
                    foreach (var log in logList)
                    {
                        switch (log.LogMsg)
                        {
                            // Additions are collected and applied once after the loop, while
                            // deletes and renames take effect immediately in log order. A delete
                            // also drops an addition of the same item earlier in the batch.
                            case LogMsgOfBank.NEW_SITE:
                                var site = log.Get<Site>();                                
                                addSiteList.Add(site);
                                break;
                            case LogMsgOfBank.DELETE_SITE:
                                // The site id is read from log.BankId, the same field used for
                                // banks. Example: NEW_SITE with Id 4 followed by DELETE_SITE for 4
                                // leaves addSiteList without site 4 and still calls DeleteSite(4).
                                addSiteList.RemoveAll(added => added.Id == log.BankId);
                                context.DeleteSite(log.BankId);
                                break;
                            case LogMsgOfBank.CHANGE_SITE_NAME:
                                var siteView = default(SiteView);
                                // A rename reaches only a site already in SiteViewDic at this
                                // point, before this batch's queued sites are applied. An unknown
                                // id is skipped without logging.
                                if (context.SiteViewDic.TryGetValue(log.BankId, out siteView))
                                {
                                    siteView.Name = log.ValueString;
                                }
                                break;
                            case LogMsgOfBank.NEW_BANK:
                                var bank = log.Get<Bank>();
                                addBankList.Add(bank);
                                break;
                            case LogMsgOfBank.DELETE_BANK:
                                // This is the same pairing for banks: an earlier NEW_BANK with the
                                // deleted id is removed from the queue, and DeleteBank still runs.
                                addBankList.RemoveAll(added => added.Id == log.BankId);
                                context.DeleteBank(log.BankId);
                                break;
                            case LogMsgOfBank.CHANGE_BANK_NAME:
                                var bankView = default(BankView);
                                // As with site renames, this looks only in BankViewDic as it
                                // stands now, before queued banks are added.
                                if (context.BankViewDic.TryGetValue(log.BankId, out bankView))
                                {
                                    bankView.Name = log.ValueString;
                                }
                                break;
                        }
                    }


                    // Queued sites are added before queued banks, and each add call is skipped
                    // when its list is empty.
                    if (addSiteList.Count > 0)
                    {
                        context.AddNewSites(addSiteList);
                    }
                    if (addBankList.Count > 0)
                    {
                        context.AddNewBanks(addBankList);
                    }
                }
            }
            else
            {
                log.Error("응닶 [{0} / {1}] 에대한 시스템 로그처리가 없습니다.", pack.Category, pack.Msg);
            }


        }

        /// <summary>
        /// Does nothing except write an error log entry, so an add-new-bank response changes no
        /// state.
        /// </summary>
        static void RecvAddNewBankResponse(RemoteContext context, IRemoteProxy remoteProxy, ProtoPack pack)
        {
            log.Error("호출되지 말아야 할 메소드");
        }
        /// <summary>
        /// Reached from the default case for DeviceInfoList packs. It decodes the list and forwards
        /// it, dropping it on an empty RequestGuid and logging when no action is registered.
        /// </summary>
        private static void RecvSystemDeviceInfoList(RemoteContext context, IRemoteProxy remoteProxy, ProtoPack pack)
        {
            List<DeviceInfo> deviceInfoList = pack.Get<List<DeviceInfo>>();
            if (pack.RequestGuid != Guid.Empty)
            {
                if (remoteProxy.TryGetResponseAction(pack.RequestGuid, out Action<IRemoteProxy, PackActionData> pra))
                {
                    pra(remoteProxy, new PackActionData() { Msg = pack.Msg, Type = pack.Type, Value = deviceInfoList });
                }
                else
                {
                    log.Error("액션콜이 존재하지 않습니다.");
                }
            }
        }
    }
}
