/*
 * Accepts remote client connections, turns the bytes each connection reads into protocol packs,
 * and answers each pack with an acknowledgement. Each added linker gets a read buffer; when a read
 * completes, the buffered bytes are split into whole packs, the read is re-armed, and the packs
 * are routed by category to one of several shared response processors. Bank-scoped requests first
 * look up the bank in the server context and fail with NOT_FOUND_BANK when it is absent. Events
 * raised by the processors are re-exposed here so outside code can subscribe without reaching the
 * processors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Autofac;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Linkers;
using Pelbenix.Event.EventHandlers;
using Pelbenix.Module.RemoteService.Protobuf.Server.BankDataCateProcessors;
using Pelbenix.Module.RemoteService.Protobuf.Server.DeviceCommandCateProcessors;
using Pelbenix.Module.RemoteService.Protobuf.Server.SystemCateProcessors;
using Pelbenix.Module.RemoteService.Protobuf.Server.AlarmCateProcessors;
using Pelbenix.Module.RemoteService.Protobuf.Server;
using NLog;
using Pelbenix.Module.RemoteService.Protobuf.Server.DryConProcessors;
using Pelbenix.Module.RemoteService.Protobuf.Server.AuthorizationCateProcessors;

namespace Pelbenix.Module.RemoteService.Protobuf.Server
{
    /// <summary>
    /// Owns one linker group and one instance of each category processor, shared by every connected
    /// linker.
    /// </summary>
    public class ResponseLinkService : IRemoteLinkService
    {
		#region 외부 이벤트
	        /// <summary>
	        /// Each event accessor forwards the handler straight to a processor's event, so
	        /// handlers are stored and raised by that processor, not by this class.
	        /// </summary>
	        public event GuidHandler RequestRecordDataByBankId
	        {
	            add { _deviceCommandCateGetResponseProcessor.RequestRecordDataByBankId += value; }
	            remove { _deviceCommandCateGetResponseProcessor.RequestRecordDataByBankId -= value; }
        	}
	        public event GuidHandler RequestMeasuringResistanceByBankId
	        {
	            add { _deviceCommandCateGetResponseProcessor.RequestMeasuringResistanceByBankId += value; }
	            remove { _deviceCommandCateGetResponseProcessor.RequestMeasuringResistanceByBankId -= value; }
	        }
	        public event GuidHandler RequestResetByBankId
	        {
	            add { _deviceCommandCateGetResponseProcessor.RequestResetByBankId += value; }
	            remove { _deviceCommandCateGetResponseProcessor.RequestResetByBankId -= value; }
	        }
	        public event GuidHandler RequestStopMeasuringByBankId
	        {
	            add { _deviceCommandCateGetResponseProcessor.RequestStopMeasuringByBankId += value; }
	            remove { _deviceCommandCateGetResponseProcessor.RequestStopMeasuringByBankId -= value; }
	        }
	        public event GuidHandler AlarmRefUpdateByBankId
	        {
	            add { _bankDataCateSetResponseProcessor.AlarmRefUpdateByBankId += value; }
	            remove { _bankDataCateSetResponseProcessor.AlarmRefUpdateByBankId -= value; }
	        }
	        public event GuidHandler DCAlarmSet2DevByBankId
	        {
	            add { _bankDataCateSetResponseProcessor.DCAlarmSet2DevByBankId += value; }
	            remove { _bankDataCateSetResponseProcessor.DCAlarmSet2DevByBankId -= value; }
	        }
	        public event GuidHandler CellAlarmSet2DevByBankId
	        {
	            add { _bankDataCateSetResponseProcessor.CellAlarmSet2DevByBankId += value; }
	            remove { _bankDataCateSetResponseProcessor.CellAlarmSet2DevByBankId -= value; }
	        }
	        public event EventHandler OidListChanged
	        {
	            add { _systemCateGetResponseProcessor.OidListChanged += value; }
	            remove { _systemCateGetResponseProcessor.OidListChanged -= value; }
	        }
	        /// <summary>
	        /// A handler is attached to both the bank-data set processor and the system get
	        /// processor, so it can fire from either path; removal detaches it from both.
	        /// </summary>
	        public event PeriodHandler ChangePeriodByBankId
	        {
	            add {
	                _bankDataCateSetResponseProcessor.ChangePeriodByBankId += value;
	                _systemCateGetResponseProcessor.ChangePeriodByBankId += value;
	            }
	            remove {
	                _bankDataCateSetResponseProcessor.ChangePeriodByBankId -= value;
	                _systemCateGetResponseProcessor.ChangePeriodByBankId -= value;
	            }
	        }
		#endregion
        #region Private Field

		#region 커넥션
			private readonly IComponentContext _container;
	        /// <summary>
	        /// Created with the service and wired to the read, write and close handlers in the
	        /// constructor.
	        /// </summary>
	        private readonly LinkerGroup _linkerGroup = new LinkerGroup();
	        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
		#endregion
		#region BankDataCate
			/// <summary>
			/// One processor per category and direction; a BANK_DATA_GET pack of type PackTimeArg
			/// goes to this one instead of the plain get processor.
			/// </summary>
			private readonly BankDataCateTimeArgResponseProcessor _bankDataCateTimeArgResponseProcessor = new BankDataCateTimeArgResponseProcessor();
	        private readonly BankDataCateGetResponseProcessor _bankDataCateGetResponseProcessor = new BankDataCateGetResponseProcessor();
	        private readonly BankDataCateSetResponseProcessor _bankDataCateSetResponseProcessor = new BankDataCateSetResponseProcessor();
		#endregion
		#region DeviceCommandCate
			private readonly DeviceCommandCateGetResponseProcessor _deviceCommandCateGetResponseProcessor = new DeviceCommandCateGetResponseProcessor();
		#endregion
		#region AlarmCate
			private readonly AlarmCateGetResponseProcessor _alarmCateGetResponseProcessor = new AlarmCateGetResponseProcessor();
		#endregion
		#region SystemCate
			private readonly SystemCateGetResponseProcessor _systemCateGetResponseProcessor = new SystemCateGetResponseProcessor();
		#endregion
		#region DryConCate		
			private readonly DryConGetResponseProcessor _DryConGetResponseProcessor = new DryConGetResponseProcessor();
		#endregion	
		#region AuthorizationCate
			private readonly AuthorizationCateGetResponseProcessor authorizationCateGetResponseProcessor = new AuthorizationCateGetResponseProcessor();
		#endregion

		#endregion

        /// <summary>
        /// Hooks the group's completion events once, so every linker added later reports its reads
        /// and closes here.
        /// </summary>
        public ResponseLinkService(IComponentContext container)
        {
            _container = container;
            _linkerGroup.ReadCompeted += LinkerOnReadCompleted;
            _linkerGroup.WriteCompete += LinkerOnWriteCompleted;
            _linkerGroup.LinkClosed += LinkerGroupOnLinkClosed;
        }
        /// <summary>
        /// Puts the linker in the group before issuing its first read, so the completion is routed
        /// to LinkerOnReadCompleted; that handler then reuses the same read message for every later
        /// read on this linker.
        /// </summary>
        public void Add(ILinker linker)
        {
            log.Trace("RemoteServerService 새로운 연결\n{0}", linker);
            _linkerGroup.Add(linker);
            var readMessage = new ReadMessage { MessageData = new byte[1024] };
            linker.ReadMessage(readMessage);
        }
        public void Remove(ILinker linker)
        {
            log.Trace("RemoteServerService 연결 제거\n{0}", linker);
            _linkerGroup.Remove(linker);
        }
        
		#region For messaging
	        /// <summary>
	        /// Serializes the pack once and hands one write message to the group, unlike Send,
	        /// which writes to a single linker.
	        /// </summary>
	        public void Publish(ProtoPack pack)
	        {
	            var sendData = ProtoPack.Serialize(pack);
	            var writeMsg = new WriteMessage { MessageData = sendData, MsgSize = sendData.Length };
	            _linkerGroup.Publish(writeMsg);
	        }
        #endregion

        private void LinkerOnReadCompleted(LinkerGroup linkergroup, ILinker linker, IReadMessage readmsg)
        {
            // Returns only when the linker is neither linked nor enabled; in that case no new read
            // is issued for it.
            if (!linker.IsLinked && !linker.IsEnable)
            {
                return;
            }
			var protoPackList = new List<ProtoPack>();
            readmsg.SaveToMemory();
            MemoryStream memory = readmsg.Memory;
            int pos = 0;
            // Memory.Length counts the valid bytes only; GetBuffer below can return a larger
            // array, which is why the byte count is passed separately.
            int remain = (int)memory.Length;
            if (remain > 0)
            {
                try
                {
                    var buffer = memory.GetBuffer();
                    int needSize;
                    log.Trace("TryReadLength mem pos:{0} remain:{1} bufferSize:{2}", pos, remain, buffer.Length);
                    // TryReadLength inspects the raw array at pos while Deserialize reads the
                    // stream, so pos must match memory.Position for the two to agree.
                    ProtoPack.TryReadLength(buffer, pos, remain, out needSize);
                    log.Trace("init need size {0}, remain {1}", needSize + 1, remain);

                    // When the bytes on hand do not exceed needSize, nothing is deserialized and
                    // MemoryAlignment is skipped; the bytes are left for the next read.
                    if (remain > needSize) // remain이 like size - 1일(1바이트 모지?란거)것을 고려해 '='을 제거했다.
                    {
                        // Deserialize starts from the stream position, so it is rewound to the
                        // first byte of the buffer.
                        memory.Position = 0;

                        // Example: with 30 bytes and a first pack of 12, pos becomes 12 and remain
                        // 18; the next pack is read only if 18 exceeds the needSize reported at
                        // offset 12.
                        while (remain > needSize)
                        {
                            try
                            {
                                log.Trace("deserializing pack");
                                var protoPack = ProtoPack.Deserialize(memory);

								protoPackList.Add(protoPack);
                                
                                // pos and remain are updated only after a pack deserializes, so on
                                // a later exception they still describe the tail that starts after
                                // the last whole pack.
                                pos = (int)memory.Position;
                                remain = (int)(memory.Length - pos);

                                // Once every byte has been consumed, the loop ends with remain 0,
                                // so MemoryAlignment receives the end position and no leftover
                                // bytes.
                                if (remain == 0)
                                {
                                    break;
                                }
                                log.Trace("inner TryReadLength pos:{0} remain:{1} bufferSize:{2}", pos, remain, buffer.Length);
                                ProtoPack.TryReadLength(buffer, pos, remain, out needSize);
                                log.Trace("need size {0}, remain {1}", needSize + 1, remain);
                            }
                            catch (EndOfStreamException eo)
                            {
                                // pos and remain still hold values from the last success, so the
                                // partial pack is handed to MemoryAlignment intact.
                                log.Trace("less size : {0}", eo.Message);
                                // remain을 유효 사이즈 검사에서 썼기에 0번지부터 읽는 강제성은 없다.
                                // 즉 pos에 바를 필요가 없다.
                                break;
                            }
                            catch (Exception ex)
                            {
                                // Setting remain to 0 makes MemoryAlignment keep nothing after
                                // pos.
                                log.Error(ex);
                                // 손상된 나머지 데이터는 버린다.
                                remain = 0;
                                break;
                            }
                        }
                        // Called with the start and length of the unconsumed tail, both computed
                        // in the loop above.
                        readmsg.MemoryAlignment(pos, remain);
                    }
                }
                catch (Exception ex)
                {
                    // Errors before or during the loop are logged only; the read is still reset
                    // and re-armed below, and any packs already collected are still serviced.
                    log.Error(ex);
                }
            }
            // The next read is issued before the collected packs are serviced, so the linker keeps
            // receiving while DoService runs.
            readmsg.Reset();
            linker.ReadMessage(readmsg);
			if (protoPackList.Count > 0)
				DoService(linker, protoPackList);
        }
        /// <summary>
        /// Write completions need no handling; the handler exists because the constructor
        /// subscribes to the event.
        /// </summary>
        private void LinkerOnWriteCompleted(LinkerGroup linkergroup, ILinker linker, IWriteMessage writemsg)
        {
        }
        private void LinkerGroupOnLinkClosed(LinkerGroup linkergroup, ILinker linker)
        {
            log.Trace("Link({0}) close on service", linker.HandleKeyword);
        }

        /// <summary>
        /// Packs are handled in arrival order and each one gets exactly one ack. A processor
        /// failure becomes ResponseState.ERROR and an unknown category becomes
        /// NOT_SUPPORT_SERVICE, so the client still receives a reply in both cases.
        /// </summary>
        private void DoService(ILinker linker, IEnumerable<ProtoPack> packList)
        {
			foreach (var protoPack in packList)
			{
				log.Trace("Do service for [{0} / {1} / {2}]", protoPack.Category, protoPack.Msg, protoPack.Type);
				
				ResponseState state;
                try
                {
                    switch (protoPack.Category)
                    {
                        // SET and GET share the init-tree and bank-list replies, so either
                        // category answers those two messages the same way.
                        case PackMsgCategory.BANK_DATA_SET:
                        case PackMsgCategory.BANK_DATA_GET:
                            if (protoPack.Msg == PackMsg.REQ_INIT_TREE)
                                state = ResponseInitTreeList(linker);
                            else if(protoPack.Msg == PackMsg.REQ_BANK_LIST)
                                state = ResponseBankList(linker);
                            else
                            {
                                // For every other bank message the pack's Guid names the bank.
                                var bankId = protoPack.Guid;
                                BankDb bankDb;
                                if (!TryGetBankDa(bankId, out bankDb))
                                {
                                    log.Error("요청 [{0}] 에대한 뱅크가 존재하지 않습니다.", protoPack.Msg);
                                    state = ResponseState.NOT_FOUND_BANK;
                                    // This break only leaves the switch. The ack with
                                    // NOT_FOUND_BANK is still sent below.
                                    break;
                                }

	                            if (protoPack.Category == PackMsgCategory.BANK_DATA_GET)
	                            {
	                                // GET packs split on Type: PackTimeArg goes to the
	                                // time-argument processor and other types to the plain get
	                                // processor.
	                                state = protoPack.Type == PackType.PackTimeArg ?
	                                    _bankDataCateTimeArgResponseProcessor.Response(linker, protoPack, bankDb) :
	                                    _bankDataCateGetResponseProcessor.Response(linker, protoPack, bankDb);
	                            }
	                            else
                                    state = _bankDataCateSetResponseProcessor.Response(linker, protoPack, bankDb);
                            }
                            break;
                        case PackMsgCategory.DEVICE_COMMAND:
                            state = _deviceCommandCateGetResponseProcessor.Response(linker, protoPack);
                            break;

			            case PackMsgCategory.ALARM:
			                state = _alarmCateGetResponseProcessor.Response(linker, protoPack);
			                break;

			            case PackMsgCategory.SYSTEM:
			                state = _systemCateGetResponseProcessor.Response(linker, protoPack);
			                break;

			            case PackMsgCategory.DRYCON:
			                {
			                    // Dry contact requests are bank-scoped as well and need the same
			                    // lookup as bank data requests.
			                    var bankId = protoPack.Guid;
			                    BankDb bankDb;
			                    if (!TryGetBankDa(bankId, out bankDb))
			                    {
			                        log.Error("요청 [{0}] 에대한 뱅크가 존재하지 않습니다.", protoPack.Msg);
			                        state = ResponseState.NOT_FOUND_BANK;
			                        // This break leaves the switch with NOT_FOUND_BANK, skipping
			                        // the dry contact processor while still sending the ack.
			                        break;
			                    }
			                    state = _DryConGetResponseProcessor.Response(linker, protoPack, bankDb);
			                }
			                break;
			            // Authorization requests are not bank-scoped and receive only the linker
			            // and the pack.
			            case PackMsgCategory.Authorization:
							state = authorizationCateGetResponseProcessor.Response(linker, protoPack);
							break;
			            default:
			                log.Error("요청 [{0} / {1}] 에대한 PackMsgCategory 서비스가 없습니다.", protoPack.Category, protoPack.Msg);
			                // Reported back to the client instead of being dropped, so an unknown
			                // category still gets an ack.
			                state = ResponseState.NOT_SUPPORT_SERVICE;
			                break;
			        }
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                    // A processor exception only sets this state; the loop goes on to the ack and
                    // to the next pack.
                    state = ResponseState.ERROR;
                }
                // The ack is derived from the request pack, so it answers that specific request
                // with the chosen state.
                var ackPack = ProtoPack.ResponseAckPack(protoPack, state);
                Send(linker, ackPack);
            }
        }

        /// <summary>
        /// Sends two data packs before DoService sends the ack, so the client receives sites, then
        /// banks, then the SUCCESS ack. Both packs use Guid.Empty because they are not tied to one
        /// bank.
        /// </summary>
        private ResponseState ResponseInitTreeList(ILinker linker)
        {
            // Sites are taken from the dictionary values and ordered by Name, so the client gets
            // them sorted.
            var sitePack = ProtoPack.BankDataCatePack(PackMsg.RESP_INIT_TREE, Guid.Empty, PackType.Site,
                ServerContext.Instance.BankDbContainer.SiteDic.Select(pair => pair.Value).OrderBy(site=>site.Name));
            Send(linker, sitePack);
            
            var bankPack = ProtoPack.BankDataCatePack(PackMsg.RESP_INIT_TREE, Guid.Empty, PackType.BankList,
                ServerContext.Instance.BankDbContainer.ToBankArray());
            Send(linker, bankPack);

            return ResponseState.SUCCESS;
        }
        
        /// <summary>
        /// Same as the bank half of ResponseInitTreeList, but marked RESP_BANK_LIST and sent
        /// without the site pack.
        /// </summary>
        private ResponseState ResponseBankList(ILinker linker)
        {
            var bankPack = ProtoPack.BankDataCatePack(PackMsg.RESP_BANK_LIST, Guid.Empty, PackType.BankList,
                ServerContext.Instance.BankDbContainer.ToBankArray());
            Send(linker, bankPack);

            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// Looks up the bank in the server-wide container held by ServerContext.Instance; the false
        /// result becomes NOT_FOUND_BANK in DoService.
        /// </summary>
        private bool TryGetBankDa(Guid bankId, out BankDb bankDb)
        {
            return ServerContext.Instance.BankDbContainer.TryGetBankDb(bankId, out bankDb);
        }

        /// <summary>
        /// Serializes and writes to one linker only; MsgSize is set to the serialized length.
        /// </summary>
        private void Send(ILinker linker, ProtoPack pack)
        {
            var sendData = ProtoPack.Serialize(pack);
            var writeMsg = new WriteMessage { MessageData = sendData, MsgSize = sendData.Length };
            linker.WriteMessage(writeMsg);
        }
    }    
}
