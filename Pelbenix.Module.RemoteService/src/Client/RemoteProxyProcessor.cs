/*
 * Turns the packs a remote proxy receives into context updates and into replies to pending
 * requests. The constructor subscribes to the proxy's Connected and RecvData events. On connect it
 * asks for the bank tree. On receipt it walks each pack array in order, sending acknowledgement
 * packs to RecvResponseAck and routing everything else by category and message to a local handler
 * or a category processor. Tree and bank-list replies add sites and banks to the shared
 * RemoteContext, while history, user and device-command replies go to the callback the proxy holds
 * under the pack's RequestGuid. The data handlers only look that callback up; RecvResponseAck is
 * where it is removed.
 */
using System;
using Pelbenix.Bms.Remote;
using Pelbenix.Module.RemoteService.Protobuf.Client.AlarmCateProcessors;
using Pelbenix.Module.RemoteService.Protobuf.Client.BankDataCateProcessors;
using Pelbenix.Module.RemoteService.Protobuf.Client.DryConProcessors;
using Pelbenix.Module.RemoteService.Protobuf.Client.SystemCateProcessors;

namespace Pelbenix.Module.RemoteService.Protobuf.Client
{
    public class RemoteProxyProcessor
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private readonly IRemoteProxy _proxy;
        private readonly RemoteContext _context;

        public RemoteProxyProcessor(RemoteContext context)
        {
            _proxy = context.Proxy;
            _context = context;

            // Both handlers are attached here and are not detached anywhere in this class. Every
            // pack array raised by RecvData goes through ProxyOnRecvData below.
            _proxy.Connected += ProxyOnConnected;
            _proxy.RecvData += ProxyOnRecvData;
        }

        /// <summary>
        /// Each new connection starts by asking for the bank tree; the replies arrive as RESP_INIT_TREE
        /// packs and fill the context with sites and banks.
        /// </summary>
        private void ProxyOnConnected(object sender, EventArgs eventArgs)
        {
            _proxy.RequestBankTree();
        }

        /// <summary>
        /// Runs on the thread that raises RecvData and handles the packs one at a time, in array
        /// order.
        /// </summary>
        private void ProxyOnRecvData(IRemoteProxy remoteProxy, ProtoPack[] packArr)
        {
            log.Trace("recv {0} packs", packArr.Length);

            foreach (var pack in packArr)
            {
                // The try is per pack. An exception from one handler, such as a failed
                // deserialization, an invalid cast or a throwing callback, is logged, and the
                // remaining packs in the array are still processed.
                try
                {
                    log.Trace($"pack : [{pack.Category} / {pack.Msg} / {pack.Type}], size {pack.Buffer?.Length ?? 0:0,000}");

                    // Acknowledgements are checked before the category switch, so an ack of any
                    // category goes to RecvResponseAck and never reaches the category handlers.
                    if (pack.Type == PackType.PackResponseAck)
                    {
                        RecvResponseAck(remoteProxy, pack);
                        continue;
                    }

                    switch (pack.Category)
                    {
                        // The set and get categories share one message switch, and the handlers
                        // below do not look at which of the two arrived.
                        case PackMsgCategory.BANK_DATA_SET:
                        case PackMsgCategory.BANK_DATA_GET:
                            switch (pack.Msg)
                            {
                                case PackMsg.RESP_INIT_TREE:
                                    RecvInitTree(pack, remoteProxy);
                                    break;
                                case PackMsg.RESP_BANK_LIST:
                                    RecvBankList(pack, remoteProxy);
                                    break;
                                case PackMsg.RESP_BANK:
                                    RecvBank(pack);
                                    break;
                                case PackMsg.RESP_DATE_LIST_HISTORY:
                                    RecvDateList(pack, remoteProxy);
                                    break;
                                case PackMsg.RESP_CELL_LIST_HISTORY_BANKDATA:
                                    RecvBankDataList(pack, remoteProxy);
                                    break;

                                case PackMsg.RESP_CELL_LIST_HISTORY:
                                    RecvCellList(pack, remoteProxy);
                                    break;

                                case PackMsg.RESP_CELL_LIST_HISTORY_WITH_ALL_CELL_2:
                                    RecvCellList2(pack, remoteProxy);
                                    break;
                                case PackMsg.RESP_Cell_history_by_no:
                                    RecvCellHistoryListByCellNo(pack, remoteProxy);
                                    break;

                                // Bank-data messages not listed above are passed, with the shared
                                // context, to the bank-view processor.
                                default:
                                    BankDataCateWithBankViewProcessors.Processing(_context, remoteProxy, pack);
                                    break;
                            }
                            break;

                        case PackMsgCategory.ALARM:
                            AlarmNotifyCateProcessor.Processing(_context, remoteProxy, pack);
                            break;

                        case PackMsgCategory.SYSTEM:
                            SystemCateProcessor.Processing(_context, remoteProxy, pack);
                            break;

                        case PackMsgCategory.DRYCON:
                            DryConProcessor.Processing(_context, remoteProxy, pack);
                            break;
                        case PackMsgCategory.Authorization:
                            ReceiveSignUserList(pack, remoteProxy);
                            break;
                        case PackMsgCategory.DEVICE_COMMAND:
                            ReceiveDeviceCommand(pack, remoteProxy);
                            break;

                        // A pack of an unknown category is logged as a warning and dropped.
                        default:
                            log.Warn($"처리할 수 없는 {pack.Category} 데이터가 수신되었습니다.");
                            break;
                    }
                }                                                                                                               
                catch (Exception e)
                { 
                    log.Error(e);
                }
            }
        }

        /// <summary>
        /// RESP_RecordData (130) only completes the matching pending request with Msg and Type and no
        /// payload. Any other message is read as a module status list and pushed to the module
        /// observer.
        /// </summary>
        private void ReceiveDeviceCommand(ProtoPack pack, IRemoteProxy remoteProxy)
        {
            if (pack.Msg == PackMsg.RESP_RecordData)
            {
                if (remoteProxy.TryGetResponseAction(pack.RequestGuid, out var act))
                {
                    var packAction = new PackActionData
                    {
                        Msg = pack.Msg,
                        Type = pack.Type
                    };
                    act(remoteProxy, packAction);
                }

                // Returns even when no action is registered, so a RESP_RecordData pack never reaches the
                // module-status path.
                return;
            }

            // The deserialized IList is cast to the concrete List. If it is some other IList
            // implementation, the cast throws and the per-pack catch in ProxyOnRecvData logs it.
            var moduleStatusList = (System.Collections.Generic.List<Pelbenix.Bms.AlarmService.ModuleStatus>)pack.Get<System.Collections.Generic.IList<Pelbenix.Bms.AlarmService.ModuleStatus>>();

            Pelbenix.Bms.AlarmService.BqmsModuleObserver.Instance.SetListModuleStatus(moduleStatusList);
        }

        /// <summary>
        /// Unlike the history handlers below, this one does not skip an empty RequestGuid. It looks
        /// the callback up directly and logs an error when none is registered, whereas the history
        /// handlers stay silent for Guid.Empty.
        /// </summary>
        private void ReceiveSignUserList(ProtoPack pack, IRemoteProxy remoteProxy)
        {
            var users = pack.Get<System.Collections.Generic.IList<Pelbenix.Bms.Domain.User>>();

            if (remoteProxy.TryGetResponseAction(pack.RequestGuid, out var action))
            {
                log.Trace($"알람 응답 엑션 콜.");

                var packAction = new PackActionData
                {
                    Msg = pack.Msg,
                    Type = pack.Type,
                    Value = users
                };

                // The callback stays registered after this call; RecvResponseAck is what removes
                // it.
                action(remoteProxy, packAction);
            }
            else
            {
                log.Error($"액션콜이 존재하지 않습니다.");
            }
        }

        /// <summary>
        /// The history handlers that follow share one pattern. They deserialize the payload into a
        /// list, and only when the pack carries a non-empty RequestGuid do they pass Msg, Type and
        /// the list to the registered callback. A pack with Guid.Empty is deserialized and then
        /// dropped without a log, while a non-empty guid with no callback logs an error.
        /// </summary>
        private void RecvCellHistoryListByCellNo(ProtoPack pack, IRemoteProxy remoteProxy)
        {
            PackTypeCheck.IsSame(pack.Type, PackType.CellList);
            var cells = pack.Get<System.Collections.Generic.List<Pelbenix.Bms.Domain.Cell>>();

            if (pack.RequestGuid != Guid.Empty)
            {
                if (remoteProxy.TryGetResponseAction(pack.RequestGuid, out var action))
                {
                    log.Trace($"알람 응답 엑션 콜.");

                    var packAction = new PackActionData
                    {
                        Msg = pack.Msg,
                        Type = pack.Type,
                        Value = cells
                    };

                    action(remoteProxy, packAction);
                }
                else
                {
                    log.Error($"액션콜이 존재하지 않습니다.");
                }
            }
        }

        /// <summary>
        /// Same flow as RecvCellHistoryListByCellNo, with a list of DateWithCell2 entries as the
        /// value.
        /// </summary>
        private void RecvCellList2(ProtoPack pack, IRemoteProxy remoteProxy)
        {
            PackTypeCheck.IsSame(pack.Type, PackType.DateWithCell2);
            var datas = pack.Get<System.Collections.Generic.List<Pelbenix.Bms.Domain.DateWithCell2>>();
            
            if (pack.RequestGuid != Guid.Empty)
            {
                if (remoteProxy.TryGetResponseAction(pack.RequestGuid, out var action))
                {
                    log.Trace($"알람 응답 엑션 콜.");

                    var packAction = new PackActionData
                    {
                        Msg = pack.Msg,
                        Type = pack.Type,
                        Value = datas
                    };

                    action(remoteProxy, packAction);
                }
                else
                {
                    log.Error($"액션콜이 존재하지 않습니다.");
                }
            }
        }

        /// <summary>
        /// Same flow again, delivering a list of cells.
        /// </summary>
        private void RecvCellList(ProtoPack pack, IRemoteProxy remoteProxy)
        {
            // This checks against PackType.CellList, the same type
            // RecvCellHistoryListByCellNo checks.
            PackTypeCheck.IsSame(pack.Type, PackType.CellList);
            var cells = pack.Get<System.Collections.Generic.List<Pelbenix.Bms.Domain.Cell>>();

            if (pack.RequestGuid != Guid.Empty)
            {
                if (remoteProxy.TryGetResponseAction(pack.RequestGuid, out var action))
                {
                    log.Trace($"알람 응답 엑션 콜.");

                    var packAction = new PackActionData
                    {
                        Msg = pack.Msg,
                        Type = pack.Type,
                        Value = cells
                    };

                    action(remoteProxy, packAction);
                }
                else
                {
                    log.Error($"액션콜이 존재하지 않습니다.");
                }
            }
        }

        /// <summary>
        /// Same flow, delivering a list of DateTime values.
        /// </summary>
        private void RecvDateList(ProtoPack pack, IRemoteProxy remoteProxy)
        {
            PackTypeCheck.IsSame(pack.Type, PackType.DateList);
            var dateList = pack.Get<System.Collections.Generic.List<DateTime>>();

            if (pack.RequestGuid != Guid.Empty)
            {
                if (remoteProxy.TryGetResponseAction(pack.RequestGuid, out var action))
                {
                    log.Trace($"알람 응답 엑션 콜.");

                    var packAction = new PackActionData
                    {
                        Msg = pack.Msg,
                        Type = pack.Type,
                        Value = dateList
                    };

                    action(remoteProxy, packAction);
                }
                else
                {
                    log.Error($"액션콜이 존재하지 않습니다.");
                }
            }
        }

        /// <summary>
        /// Same flow, delivering a list of BankData.
        /// </summary>
        private void RecvBankDataList(ProtoPack pack, IRemoteProxy remoteProxy)
        {
            PackTypeCheck.IsSame(pack.Type, PackType.BankDataList);
            var bankDatas = pack.Get<System.Collections.Generic.List<Pelbenix.Bms.Domain.BankData>>();

            if (pack.RequestGuid != Guid.Empty)
            {
                if (remoteProxy.TryGetResponseAction(pack.RequestGuid, out var action))
                {
                    log.Trace($"알람 응답 엑션 콜.");

                    var packAction = new PackActionData
                    {
                        Msg = pack.Msg,
                        Type = pack.Type,
                        Value = bankDatas
                    };

                    action(remoteProxy, packAction);
                }
                else
                {
                    log.Error($"액션콜이 존재하지 않습니다.");
                }
            }
        }

        /// <summary>
        /// Static because it uses only the proxy and the pack. It logs the round trip, then fires
        /// the pending callback and removes it, so later packs with the same RequestGuid find no
        /// callback.
        /// </summary>
        private static void RecvResponseAck(IRemoteProxy remoteProxy, ProtoPack pack)
        {
            var ack = pack.Get<PackResponseAck>();
            log.Debug(ack);

            // Elapsed time is measured against the local clock at receipt. With the 0,000 format,
            // 42.7 ms prints as 0,043 and 1234.4 ms as 1,234.
            var elapsed = DateTime.Now - ack.RequestTime;
            log.Debug($"Elapse {elapsed.TotalMilliseconds:0,000} ms");

            // The empty-guid check comes first, so no lookup is made for unsolicited acks. Because
            // TryRemoveResponseAction takes the entry out, the callback fires at most once per
            // ack.
            if ((pack.RequestGuid != Guid.Empty) && remoteProxy.TryRemoveResponseAction(pack.RequestGuid, out var action))
            {
                log.Trace($"응답 액션 콜");

                var packAction = new PackActionData
                {
                    Msg = pack.Msg,
                    Type = pack.Type,
                    Value = ack
                };

                action(remoteProxy, packAction);

                log.Trace($"request action [{pack.RequestGuid}] 제거 [{pack.Category} / {pack.Msg} / {pack.Type}]");
            }
        }

        /// <summary>
        /// Tree replies come in two pack types: Site adds sites and BankList adds banks to the context.
        /// Other types are ignored without a log.
        /// </summary>
        private void RecvInitTree(ProtoPack pack, IRemoteProxy remoteProxy)
        {
            if (pack.Type == PackType.Site)
            {
                var sites = pack.Get<System.Collections.Generic.List<Pelbenix.Bms.Domain.Site>>();
                _context.AddNewSites(sites);
            }
            else if (pack.Type == PackType.BankList)
            {
                var banks = pack.Get<System.Collections.Generic.List<Pelbenix.Bms.Domain.Bank>>();
                _context.AddNewBanks(banks);
            }
        }

        /// <summary>
        /// Unlike RecvInitTree, which ignores other types silently, this handler logs a pack of the
        /// wrong type as an error and adds nothing.
        /// </summary>
        private void RecvBankList(ProtoPack pack, IRemoteProxy proxy)
        {
            // 타입식별
            if (pack.Type != PackType.BankList)
            {
                log.Error("요구에 부합되지 않는 PackType 입니다. 입력 Type = {0}, 요구 Type = {1}", pack.Type, PackType.BankList);
                return;
            }

            // 처리
            var banks = pack.Get<System.Collections.Generic.List<Pelbenix.Bms.Domain.Bank>>();

            // Banks go through the same AddNewBanks call that the tree reply uses.
            _context.AddNewBanks(banks);
        }

        /// <summary>
        /// Checks the type and logs the bank at Debug level; the context is not updated here.
        /// </summary>
        private static void RecvBank(ProtoPack pack)
        {
            if (pack.Type != PackType.Bank)
            {
                log.Error("요구에 부합되지 않는 PackType 입니다. 입력 Type = {0}, 요구 Type = {1}", pack.Type, PackType.Bank);
                return;
            }

            var bank = pack.Get<Pelbenix.Bms.Domain.Bank>();
            log.Debug(bank);
        }
    }
}
