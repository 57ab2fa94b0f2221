/*
 * Acts as the client end of a remote link: each request method builds a ProtoPack, serializes it
 * and writes it through an ILinker, and bytes read back from the link are decoded into ProtoPack
 * arrays raised through RecvData. An AutoLinker created over the same linker brings the link up.
 * When it completes, the proxy posts the first read and raises Connected, and every read
 * completion posts the next read on the same message object, so reading continues as long as the
 * link is active. Requests that expect a reply get a fresh Guid and store the caller's callback
 * under it in a concurrent map before sending. Response handling outside the proxy finds or
 * removes that callback by Guid through TryGetResponseAction, TryRemoveResponseAction or
 * RemoveResponseAction. Release drops the link so later sends do nothing, and Dispose clears the
 * events and any pending callbacks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Pelbenix.Bms.AlarmService.Mail;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.Util;
using Pelbenix.Linkers;

namespace Pelbenix.Module.RemoteService.Protobuf.Client
{
    /// <summary>
    /// 원격 클라이언트 기능(프록시)
    /// </summary>
    public class RemoteProxy : IRemoteProxy, IDisposable
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The array carries every complete pack decoded from one read completion, in the order
        /// they appear in the received bytes; it is never empty when raised.
        /// </summary>
        public delegate void ProtoPackHandler(IRemoteProxy remoteProxy, ProtoPack[] packArr);

        /// <summary>
        /// Transport used for both reading and writing; set once in the constructor and set to null
        /// by Release, which is why Send and IsConnected test it for null.
        /// </summary>
        private ILinker _linker;
        /// <summary>
        /// Owns the connection attempts for _linker; Release disposes it and sets it to null, and
        /// Connect and Dispose use ?. so they still work after that.
        /// </summary>
        AutoLinker _autoLinker;

        /// <summary>
        /// Besides identifying the proxy, this value is sent as the target id of several
        /// system-category requests, such as the device list, OID list and email requests.
        /// </summary>
        private readonly Guid _id;

        /// <summary>
        /// Pending reply callbacks keyed by the request Guid placed in the outgoing pack; this
        /// class only adds, looks up and removes entries and never invokes a callback itself, and
        /// entries stay until removed or until Dispose clears the map.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Action<IRemoteProxy, PackActionData>> _responseAction 
            = new ConcurrentDictionary<Guid, Action<IRemoteProxy, PackActionData>>();

        /// <summary>
        /// Raised from LinkerOnReadCompleted only when at least one full pack was decoded; while no
        /// handler is attached, incoming bytes are discarded instead of decoded.
        /// </summary>
        public event ProtoPackHandler RecvData;
        /// <summary>
        /// Raised from AutoLinkerOnLinkCompleted after the first read has been posted on the new
        /// link.
        /// </summary>
        public event EventHandler Connected;

        /// <summary>
        /// Makes Dispose run its cleanup at most once, whether it is reached from Dispose() or from
        /// the finalizer.
        /// </summary>
        private bool _disposed;
        #region ctor

        /// <summary>
        /// The linker must be non-null, because its LinkInfo is read at once and its events are
        /// subscribed before the constructor returns.
        /// </summary>
        public RemoteProxy(Guid id, ILinker linker)
        {
            _id = id;
            _linker = linker;
            // Captured once at construction; later changes to the linker's bind info are not
            // reflected in IpAddress.
            this.IpAddress = _linker.LinkInfo.ShortBindInfo;

            _autoLinker = new AutoLinker(_linker);
            // Each completed link runs AutoLinkerOnLinkCompleted, which starts the read loop for
            // that link.
            _autoLinker.LinkCompleted += AutoLinkerOnLinkCompleted;

            // Must run after _linker is assigned, since it subscribes to that instance's read and
            // write events.
            this.InitLinkEvent();
        }
        #endregion

        public Guid Id { get { return _id; } }

        public string IpAddress { get; private set; }

        /// <summary>
        /// Reflects the linker's CanSend, the same check that Send uses; false after Release.
        /// </summary>
        public bool IsConnected { get { return _linker != null && _linker.CanSend; } }
        /// <summary>
        /// Plain storage for callers; nothing in this class reads or writes it.
        /// </summary>
        public EmailProperty EmailProperty { get; set; }

        public void Connect()
        {
            // Starts linking asynchronously and returns at once. AutoLinkerOnLinkCompleted runs
            // when the link is up. After Release there is nothing to link.
            _autoLinker?.TryLinkAsync();
        }

        /// <summary>
        /// After this, Send and IsConnected treat the proxy as disconnected and Connect does
        /// nothing, because both references are null.
        /// </summary>
        public void Release()
        {
            _autoLinker.Dispose();
            _autoLinker = null;
            _linker = null;
        }

        /// <summary>
        /// Starts the read loop for a newly completed link, then tells listeners the proxy is
        /// connected.
        /// </summary>
        private void AutoLinkerOnLinkCompleted(ILinker linker)
        {
            // This 1024-byte message is the one buffer the read loop keeps reusing, because
            // LinkerOnReadCompleted resets and reposts the same readMsg instead of creating a new
            // one.
            ReadMessage r = new ReadMessage
            {
                MessageData = new byte[1024]
            };

            // Posting the read before raising Connected means a request sent from a Connected
            // handler already has a pending read to receive its reply.
            linker.ReadMessage(r);

            if (this.Connected != null)
            {
                this.Connected(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Hooks the linker's completion events once, from the constructor; write completions are
        /// routed to a handler that does nothing.
        /// </summary>
        private void InitLinkEvent()
        {
            _linker.ReadCompleted += this.LinkerOnReadCompleted;
            _linker.WriteCompleted += this.LinkerOnWriteCompleted;
        }

        void LinkerOnWriteCompleted(ILinker linker, IWriteMessage writeMsg)
        {

        }

        /// <summary>
        /// Decodes as many whole packs as the buffered bytes hold, keeps any trailing partial pack
        /// for the next read, raises RecvData with what was decoded and then posts the next read.
        /// </summary>
        void LinkerOnReadCompleted(ILinker linker, IReadMessage readMsg)
        {
            // Returns without posting another read, so reading on this linker stops here until a
            // new link completes and AutoLinkerOnLinkCompleted posts a fresh one.
            if (!linker.IsLinked && !linker.IsEnable)
            {
                return;
            }

            // Without a subscriber the received bytes are thrown away, but the read is still
            // reposted so the link keeps draining data.
            if (RecvData == null)
            {
                log.Warn("Recv msg but not event handler : {0}:{1}", linker.LinkerName, linker.HandleKeyword);
                readMsg.Reset();
                linker.ReadMessage(readMsg);
                return;
            }

            List<ProtoPack>packList = null;
            // Decoding works on readMsg.Memory; GetBuffer exposes its backing array so
            // TryReadLength can look at the pack starting at startPos without moving the stream
            // position.
            readMsg.SaveToMemory();

            var ms = readMsg.Memory;

            // remain counts the bytes not yet decoded and startPos marks where they begin;
            // together they describe the unconsumed tail handed to MemoryAlignment.
            int remain = (int)ms.Length;
            int startPos = 0;

            if (remain > 0)
            {
                int sized;
                ProtoPack.TryReadLength(ms.GetBuffer(), startPos, remain, out sized);
                // The logged need is sized + 1, which matches the loop condition remain > sized,
                // that is, remain must be at least sized + 1 bytes.
                log.Trace("need size {0}, remain {1}", sized + 1, remain);
                // Example: with 30 buffered bytes and sized 10, 30 > 10 so decoding starts; with
                // sized 30 or more nothing is decoded and MemoryAlignment is not called.
                if (remain > sized)
                {
                    ms.Position = 0;
                    // Each pass decodes one pack and then re-reads the size of the next one, so
                    // the loop stops as soon as the remaining bytes are too few for the next pack.
                    while (remain > sized)
                    {
                        try
                        {
                            // Deserialize reads from ms.Position and advances it past the pack,
                            // which is how startPos finds the next pack boundary.
                            var pack = ProtoPack.Deserialize(ms);

                            if (packList == null)
                            {
                                packList = new List<ProtoPack>();
                            }
                            packList.Add(pack);

                            // Example: if the first pack ends at position 12 of 30 bytes, startPos
                            // becomes 12 and remain 18; if the next size read gives 20, 18 > 20
                            // fails and the 18 bytes are kept.
                            startPos = (int)ms.Position;
                            remain = (int)(ms.Length - startPos);

                            // Stopping on exactly zero leaves startPos at the end of the data, so
                            // MemoryAlignment keeps nothing.
                            if (remain == 0)
                            {
                                break;
                            }

                            ProtoPack.TryReadLength(ms.GetBuffer(), startPos, remain, out sized);
                            log.Trace("need size {0}, remain {1}", sized + 1, remain);
                        }
                        catch (EndOfStreamException e)
                        {
                            // A pack cut off at the end of the buffer; startPos and remain still
                            // point at its start, so its bytes are kept for the next read to
                            // complete.
                            log.Trace("less size : {0}", e.Message);
                            break;
                        }
                        catch (Exception e)
                        {
                            // Packs decoded before the failure are still in packList and are still
                            // raised through RecvData below.
                            log.Error(e);
                            // The damaged rest of the data is dropped.
                            remain = 0;
                            break;
                        }
                    }
                    // Passes the offset and length of the undecoded tail, for example 12 and 18 in
                    // the trace above, or remain 0 when every byte was consumed.
                    readMsg.MemoryAlignment(startPos, remain);
                }
            }

            // An empty read or a read holding only part of a pack raises nothing; the handler is
            // never called with an empty array.
            if (packList != null)
            {
                this.RecvData(this, packList.ToArray());
            }

            // Reposts the same message object, which keeps the read loop going after every
            // completion that gets past the first check.
            readMsg.Reset();
            linker.ReadMessage(readMsg);
        }

        /// <summary>
        /// Serializes one pack and hands it to the linker as a write; it returns without error when
        /// the proxy was released or the linker cannot send, and any exception while serializing or
        /// writing is caught and the call returns normally, so callers get no signal that nothing
        /// was sent.
        /// </summary>
        public void Send(ProtoPack pack)
        {
            if (_linker == null || _linker.CanSend == false)
            {
                return;
            }

            try
            {
                log.Trace("send request [{0} / {1} / {2}]", pack.Category, pack.Msg, pack.Type);

                // MsgSize is the full serialized length, so the linker is given the whole buffer
                // for this pack.
                var buf = ProtoPack.Serialize(pack);
                var m = new WriteMessage
                {
                    MessageData = buf,
                    MsgSize = buf.Length
                };

                // If Send returns early or throws here, a callback stored by the calling request
                // method stays in _responseAction until something removes it or Dispose clears the
                // map.
                _linker.WriteMessage(m);
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Looks up a callback without removing it, so the same request Guid can be matched again
        /// later.
        /// </summary>
        public bool TryGetResponseAction(Guid requestId, out Action<IRemoteProxy, PackActionData> action)
        {
            return _responseAction.TryGetValue(requestId, out action);
        }

        /// <summary>
        /// Removes the callback and returns it, so a reply handler can invoke it once; a Guid that
        /// was never stored or was already removed gives false and a warning log.
        /// </summary>
        public bool TryRemoveResponseAction(Guid requestId, out Action<IRemoteProxy, PackActionData> removed)
        {
            if(_responseAction.TryRemove(requestId, out removed))
            {
                log.Trace("response actions 제거 완료.");
                return true;
            }
            log.Warn("response actions 제거 불가.");
            return false;
        }

        /// <summary>
        /// Same removal as TryRemoveResponseAction, but the removed callback and the outcome are
        /// not returned to the caller.
        /// </summary>
        public void RemoveResponseAction(Guid requestId)
        {
            if(_responseAction.TryRemove(requestId, out Action<IRemoteProxy, PackActionData> removed))
            {
                log.Warn("response actions 제거 완료.");
                return;
            }
            log.Warn("response actions 제거 불가.");
        }

        #region req.  >>>

        public void RequestBankTree()
        {
            // Uses Guid.Empty as the target id, since the tree request is not tied to one bank.
            var pack = ProtoPack.BankDataCateWithNullArgPack(PackMsg.REQ_INIT_TREE, Guid.Empty);

            this.Send(pack);
        }

        public void RequestSetBankName(Guid bankId, string name)
        {
            // Packs with Option.SET carry a value to be stored on the remote side; the bank id
            // selects which bank it applies to.
            var pack = ProtoPack.BankDataCatePack(
                    PackMsg.REQ_SET_BANK_NAME, bankId, PackType.PackString,
                    PackString.Create(name), ProtoPack.Option.SET);

            this.Send(pack);
        }

        public void RequestSetSiteName(Guid siteId, string name)
        {
            var pack = ProtoPack.SystemCate(
                PackMsg.REQ_SET_SITE_NAME, siteId, PackType.PackString,
                PackString.Create(name));

            this.Send(pack);
        }
        public void RequesUpdatedDryIo(Guid id, DryIo DryIo)
        {
            var pack = ProtoPack.DryPack(
                PackMsg.REQ_DRYIO, id, DryIo);

            this.Send(pack);
        }

        public void RequestBankDcList(Guid bankId)
        {
            // Passes DateTime.MinValue as the time argument, the earliest value a DateTime can
            // hold.
            this.RequestBankDcList(bankId, DateTime.MinValue);
        }

        public void RequestBankDcList(Guid bankId, DateTime time)
        {
            var pack = ProtoPack.BankDataCateWithTimeArgPack(
                PackMsg.REQ_BANK_DC_LIST, bankId, PackTimeArg.Create(time));

            this.Send(pack);
        }

        /// <summary>
        /// 실시간 데이터 요청
        /// </summary>
        /// <param name="bankId"></param>
        /// <param name="lastUpdateTime"></param>
        public void RequestRealTimeData(Guid bankId, DateTime lastUpdateTime)
        {
            var pack = ProtoPack.BankDataCateWithTimeArgPack(
                PackMsg.REQ_BANK_DC_AMBIENT_TEMP, bankId, PackTimeArg.Create(lastUpdateTime));

            this.Send(pack);
        }

        public void RequestCellList(Guid bankId)
        {
            // Passes DateTime.MinValue as the time argument, like the single-argument
            // RequestBankDcList.
            this.RequestCellList(bankId, DateTime.MinValue);
        }

        public void RequestCellList(Guid bankId, DateTime lastUpdateTime)
        {
            var pack = ProtoPack.BankDataCateWithTimeArgPack(
                PackMsg.REQ_CELL_LIST, bankId, PackTimeArg.Create(lastUpdateTime));

            this.Send(pack);
        }

        public void RequestBank(Guid bankId)
        {
            var pack = ProtoPack.BankDataCateWithNullArgPack(PackMsg.REQ_BANK, bankId);

            this.Send(pack);
        }

        public void RequestSetDeviceInfo(Guid bankId, DeviceInfo deviceInfo)
        {

        }

        public void RequestUpdatedDeviceInfo(Guid bankId, long timestamp)
        {
            // The caller's timestamp goes out as a 64-bit integer pack; nothing here converts or
            // checks it.
            var pack = ProtoPack.BankDataCatePack(
                PackMsg.REQ_DEVICE_INFO, bankId, PackType.PackInt64,
                PackInt64.Create(timestamp));

            this.Send(pack);
        }

        public void RequestSetDevicePeriod(Guid bankId, int period)
        {
            var pack = ProtoPack.BankDataCatePack(
                PackMsg.REQ_SET_DEVICE_PERIOD, bankId, PackType.PackInt32,
                PackInt32.Create(period), ProtoPack.Option.SET);

            this.Send(pack);
        }

        public void RequestSetDeviceLinkInfo(Guid bankId, DeviceInfo deviceInfo)
        {
            var pack = ProtoPack.BankDataCatePack(
                PackMsg.REQ_SET_LINK_INFO, bankId, PackType.DeviceInfo,
                deviceInfo, ProtoPack.Option.SET);

            this.Send(pack);
        }

        public void RequestSetBankInfo(Guid bankId, BankInfo value)
        {
            var pack = ProtoPack.BankDataCatePack(
                PackMsg.REQ_SET_BANK_INFO, bankId, 
                PackType.BankInfo, value, ProtoPack.Option.SET);

            this.Send(pack);
        }

        /// <summary>
        /// 라인 정보 업데이트 요청
        /// </summary>
        /// <param name="bankId"></param>
        /// <param name="lastUpdateTime"></param>
        public void RequestUpdatedBankInfo(Guid bankId, long lastUpdateTime)
        {
            // The caller's last update time goes out unchanged as a 64-bit integer pack.
            var pack = ProtoPack.BankDataCatePack(
                PackMsg.REQ_BANK_INFO, bankId,
                PackType.PackInt64, PackInt64.Create(lastUpdateTime));

            this.Send(pack);
        }

        /// <summary>
        /// 갱신된 알람 규격 요청
        /// </summary>
        /// <param name="bankId"></param>
        /// <param name="value"></param>
        public void RequestUpdatedAlarmStandards(Guid bankId, AlarmStandards value)
        {
            // A null value sends an empty timestamp set; a non-null value must have every listed
            // sub-standard non-null, since each one's Timestamp is read directly.
            var timestamp = (value != null) 
                ? new PackTimestampOfAlarmStandards
                {
                    DcVoltageTimestamp = value.DcVoltage.Timestamp,
                    DcCurrentTimestamp = value.DcCurrent.Timestamp,
                    ChargeTimestamp = value.Charge.Timestamp,
                    DischargeTimestamp = value.Discharge.Timestamp,
                    CellVoltageTimestamp = value.CellVoltage.Timestamp,
                    CellTemperatureTimestamp = value.CellTemperature.Timestamp,
                    CellResistanceTimestamp = value.CellResistance.Timestamp,
                    AmbientTemperatureTimestamp = value.AmbientTemperature.Timestamp,
                    CellSiemensTimestamp = value.CellSiemens.Timestamp,
                    NeedEqualizingChargeTimestamp = value.NeedEqualizingCharge.Timestamp
                }
                : new PackTimestampOfAlarmStandards { };

            // timestamp.DataType supplies the pack type, so the type always matches the object
            // actually sent.
            var pack = ProtoPack.BankDataCatePack(
                PackMsg.REQ_UPDATED_ALARM_STANDARD, bankId, timestamp.DataType, timestamp);

            this.Send(pack);
        }

        /// <summary>
        /// 요청 셀 기간별 정보 요청
        /// </summary>
        /// <param name="bankId"></param>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        public void RequestCellHistoryData(Guid bankId, DateTime begin, DateTime end, Action<IRemoteProxy, PackActionData> action)
        {
            // Same pattern as the other reply-bearing requests: new Guid, set as RequestGuid,
            // callback stored under it, then Send.
            var Guid = System.Guid.NewGuid();
            var myData = PackPeriod.Create(begin, end);
            var pack = ProtoPack.BankDataCatePack(PackMsg.REQ_CELL_LIST_HISTORY, bankId, PackType.PackPeriod, myData);
            pack.RequestGuid = Guid;
            // The callback is stored before Send so a reply that arrives quickly can already find
            // it.
            _responseAction.TryAdd(Guid, action);

            this.Send(pack);
        }

        public void RequestCellHistoryBankData(Guid bankId, DateTime begin, DateTime end, Action<IRemoteProxy, PackActionData> action)
        {
            var myData = PackPeriod.Create(begin, end);
            var Guid = System.Guid.NewGuid();
            var pack = ProtoPack.BankDataCatePack(PackMsg.REQ_CELL_LIST_HISTORY_BANKDATA, bankId, PackType.PackPeriod, myData);

            pack.RequestGuid = Guid;
            _responseAction.TryAdd(Guid, action);

            this.Send(pack);

        }

        /// <summary>
        /// 셀 자료 기간 삭제 요청
        /// </summary>
        /// <param name="bankId"></param>
        /// <param name="time"></param>
        /// <param name="action"></param>
        public void RequestCellHistoryDataDelete(Guid bankId, DateTime time, Action<IRemoteProxy, PackActionData> action)
        {
            var Guid = System.Guid.NewGuid();
            var myData = PackTimeArg.Create(time);
            // Carries a single point in time rather than a begin/end pair.
            var pack = ProtoPack.BankDataCatePack(PackMsg.REQ_CELL_LIST_HISTORY_DELETE, bankId, PackType.PackPeriod, myData);

            pack.RequestGuid = Guid;
            _responseAction.TryAdd(Guid, action);

            this.Send(pack);
        }

        public void RequestBankHistoryWithCell2(Guid bankId, DateTime begin, DateTime end, Action<IRemoteProxy, PackActionData> action)
        {
            var Guid = System.Guid.NewGuid();
            var myData = PackPeriod.Create(begin, end);
            var pack = ProtoPack.BankDataCatePack(PackMsg.REQ_CELL_LIST_HISTORY_WITH_ALL_CELL_2, bankId, PackType.PackPeriod, myData);

            pack.RequestGuid = Guid;
            _responseAction.TryAdd(Guid, action);

            this.Send(pack);
        }

        /// <summary>
        /// 셀 기간별 정보 요청
        /// </summary>
        /// <param name="bankId"></param>
        /// <param name="cellNo"></param>
        /// <param name="begin"></param>
        /// <param name="end"></param>
       public void RequestCellHistoryData(Guid bankId, int cellNo, DateTime begin, DateTime end, Action<IRemoteProxy, PackActionData> action)
        {
            var Guid = System.Guid.NewGuid();
            // Combines the cell number with the period so the request targets one cell's history.
            var myData = PackCellNoPeriod.Create(cellNo, begin, end);
            var pack = ProtoPack.BankDataCatePack(PackMsg.REQ_Cell_history_by_no, bankId, PackType.PackCellNoPeriod, myData);

            pack.RequestGuid = Guid;
            _responseAction.TryAdd(Guid, action);

            this.Send(pack);
        }

        public void RequestModuleStatus()
        {
            // The Guid is set as RequestGuid, but no callback is stored under it, so a reply
            // carrying it finds no entry in _responseAction.
            var Guid = System.Guid.NewGuid();

            var pack = ProtoPack.BqmsModulePack();

            pack.RequestGuid = Guid;
            this.Send(pack);
        }

        public void RequestExternalHistory(Guid bankId, DateTime sDate, DateTime eDate, Action<IRemoteProxy, PackActionData> action)
        {
            var Guid = System.Guid.NewGuid();
            var myData = new ExternalAlarmHistory
            {
                BankId=bankId,
                SDate=sDate,
                EDate=eDate
            };
            // The bank id is sent both as the pack target and inside the ExternalAlarmHistory
            // payload.
            var pack = ProtoPack.DryPack(PackMsg.REQ_ExternalHistory, bankId, myData);
            pack.RequestGuid = Guid;
            _responseAction.TryAdd(Guid, action);

            this.Send(pack);
        }

        public void RequestListExternalSetting(Guid bankId, Action<IRemoteProxy, PackActionData> action)
        {
            var Guid = System.Guid.NewGuid();
            var pack = ProtoPack.DryListExternalSettingPack(PackMsg.REQ_ListExternalSetting, bankId);

            pack.RequestGuid = Guid;
            // Unlike most requests here, a null action stores nothing, so a reply to it finds no
            // callback.
            if (action != null)
            {
                _responseAction.TryAdd(Guid, action);
            }

            this.Send(pack);
        }

        public void RequestAddExternalSetting(Guid bankId, List<ExternalSetting> externalSettings, Action<IRemoteProxy, PackActionData> action)
        {
            var Guid = System.Guid.NewGuid();

            var pack = ProtoPack.DryAddExternalSettingPack(PackMsg.REQ_AddExternalSetting, bankId, externalSettings);

            pack.RequestGuid = Guid;
            _responseAction.TryAdd(Guid, action);

            this.Send(pack);
        }

        /// <summary>
        /// 갱신된 알람 항목 요약정보 요청
        /// </summary>
        /// <param name="bankId"></param>
        /// <param name="value"></param>
        public void RequestUpdatedAlarmSummary(Guid bankId, AlarmSummary value)
        {
            var timestamp = (value != null )
                ? new PackTimestampOfAlarmSummary
                {
                    DcVoltTimestamp = value.DcVoltage.Timestamp,
                    DcCurrentTimestamp = value.DcCurrent.Timestamp,
                    AmbientTempTimestamp = value.AmbientTemperature.Timestamp,
                    CellVoltTimestamp = value.CellVolt.Timestamp,
                    CellTempTimestamp = value.CellTemp.Timestamp,
                    CellResistTimestamp = value.CellResistance.Timestamp
                }
                : new PackTimestampOfAlarmSummary { };

            var pack = ProtoPack.BankDataCatePack(
                PackMsg.REQ_UPDATED_ALARM_SUMMARY, bankId, timestamp.DataType, timestamp);

            this.Send(pack);
        }

        /// <summary>
        /// 갱신된 셀 통계 요청
        /// </summary>
        /// <param name="bankId"></param>
        /// <param name="value"></param>
        public void RequestUpdatedCellStatistic(Guid bankId, CellStatistic value)
        {
            var timestamp = (value != null) 
                ? new PackTimestampOfCellStatistic
                {
                    CellVoltTimestamp = value.CellVolt.Timestamp,
                    CellTempTimestamp = value.CellTemp.Timestamp,
                    CellResistTimestamp = value.CellResistance.Timestamp
                }
                : new PackTimestampOfCellStatistic { };

            var pack = ProtoPack.BankDataCatePack(
                PackMsg.REQ_UPDATE_CELL_STATISTIC, bankId, timestamp.DataType, timestamp);

            this.Send(pack);
        }

        public void RequestBankAlarmList(Guid bankId, Action<IRemoteProxy, PackActionData> action)
        {
            var guid = System.Guid.NewGuid();

            // Here the Guid is passed to the pack factory instead of being assigned to
            // RequestGuid, but it is still the key the callback is stored under.
            var pack = ProtoPack.AlarmCate(PackMsg.REQ_BANK_ALARM_LIST, bankId, guid);

            _responseAction.TryAdd(guid, action);
            this.Send(pack);
        }

        public void RequestBankAlarmDelete(Guid bankId, int cellnumber, Guid alarmid, Action<IRemoteProxy, PackActionData> action)
        {
            var guid = System.Guid.NewGuid();
            var celldelnumber = cellnumber;
            // Cell number 0 builds a bank-level pack that carries alarmid with PackType.Bank. Any
            // other number builds a per-cell pack that carries the request guid. The ack comes
            // back with that RequestGuid, so the bank-level callback is stored under alarmid.
            var pack = (celldelnumber == 0)
                        ? ProtoPack.AlarmNotifyCate(PackMsg.REQ_BANK_CELL_ALARM_DELETE, alarmid, PackType.Bank, celldelnumber, bankId)
                        : ProtoPack.AlarmNotifyCate(PackMsg.REQ_BANK_CELL_ALARM_DELETE, guid, PackType.Cell, celldelnumber, bankId);

            if (celldelnumber == 0)
            {
                // TryAdd keeps an existing entry, so if a callback is already stored under the
                // same alarmid, this action is not stored.
                _responseAction.TryAdd(alarmid, action);
                this.Send(pack);
                return;
            }

            _responseAction.TryAdd(guid, action);


            this.Send(pack);
        } 

        public void RequestBankAlarmHistoryData(Guid bankId, Action<IRemoteProxy, PackActionData> action)
        {
            var guid = System.Guid.NewGuid();
            var pack = ProtoPack.AlarmCate(PackMsg.REQ_BANK_HISTORY_ALARM_LIST, bankId, guid);

            _responseAction.TryAdd(guid, action);
            this.Send(pack);
        }

        public void RequestAlarmHistoryData(DateTime begin, DateTime end, Action<IRemoteProxy, PackActionData> action)
        {
            var Guid = System.Guid.NewGuid();
            var myData = PackPeriod.Create(begin, end);
            // The same new Guid is used as the pack's target id and as its RequestGuid, since this
            // request has no bank.
            var pack = ProtoPack.AlarmCate(PackMsg.REQ_HISTORY_ALARM_LIST, Guid, myData);

            pack.RequestGuid = Guid;
            _responseAction.TryAdd(Guid, action);

            this.Send(pack);
        }

        public void RequestCellAlarmHistoryData(Guid bankId, Action<IRemoteProxy, PackActionData> action)
        {
            var guid = System.Guid.NewGuid();
            var pack = ProtoPack.AlarmCate(PackMsg.REQ_CELL_HISTORY_ALARM_LIST, bankId, guid);

            _responseAction.TryAdd(guid, action);
            this.Send(pack);
        }

        public void RequestDeleteBank(Bank bank, Action<IRemoteProxy, PackActionData> action)
        {
            var Guid = System.Guid.NewGuid();
            // The bank must be non-null, because its Id is read to build the pack.
            var pack = ProtoPack.SystemCate(PackMsg.REQ_DELETE_BANK, bank.Id, Guid);

            _responseAction.TryAdd(Guid, action);

            this.Send(pack);
        }

        public void RequestSystemDevicesNotRegisted(Action<IRemoteProxy, PackActionData> action)
        {
            var guid = System.Guid.NewGuid();

            // The proxy's own Id is the target, because the request concerns the whole system
            // rather than one bank.
            var pack = ProtoPack.SystemCate(PackMsg.REQ_SYSTEM_DEVICES_NOT_REGISTED, this.Id, guid);

            _responseAction.TryAdd(guid, action);

            this.Send(pack);
        }

        public void RequestSystemDevicesRegisted(Action<IRemoteProxy, PackActionData> action)
        {
            var guid = System.Guid.NewGuid();

            var pack = ProtoPack.SystemCate(PackMsg.REQ_SYSTEM_DEVICES_REGISTED, this.Id, guid);

            _responseAction.TryAdd(guid, action);

            this.Send(pack);
        }

        public void RequestAddNewBank(Bank bank, Action<IRemoteProxy, PackActionData> action)
        {
            var Guid = System.Guid.NewGuid();
            // The whole Bank object is serialized as the payload, with the proxy's Id as the
            // target.
            var pack = ProtoPack.SystemCate(PackMsg.REQ_ADD_NEW_BANK, this.Id, PackType.Bank, bank, Guid);

            _responseAction.TryAdd(Guid, action);

            this.Send(pack);
        }

        public void RequestSystemLog(PackTimestampOfSystemLog lastestTime)
        {
            // No Guid or callback: any reply has to be handled through RecvData.
            var pack = ProtoPack.SystemCate(PackMsg.REQ_SYSTEM_LOG, this.Id, PackType.PackTimestampOfSystemLog, lastestTime);

            this.Send(pack);
        }

        public void RequestAddNewSite(Site site, Action<IRemoteProxy, PackActionData> action)
        {
            var Guid = System.Guid.NewGuid();
            // The whole Site object is serialized as the payload, with the proxy's Id as the
            // target.
            var pack = ProtoPack.SystemCate(PackMsg.REQ_ADD_NEW_SITE, this.Id, PackType.Site, site, Guid);

            _responseAction.TryAdd(Guid, action);

            this.Send(pack);
        }

        public void RequestDelteSite(Site site, Action<IRemoteProxy, PackActionData> action)
        {
            var Guid = System.Guid.NewGuid();
            // The site must be non-null, because its Id becomes the pack target.
            var pack = ProtoPack.SystemCate(PackMsg.REQ_DELETE_SITE, site.Id, Guid);

            _responseAction.TryAdd(Guid, action);

            this.Send(pack);
        }

        public void RequestSnmpOidList(Action<IRemoteProxy, PackActionData> action)
        {
            var guid = System.Guid.NewGuid();

            var pack = ProtoPack.SystemCate(PackMsg.REQ_OID_LIST, this.Id, guid);

            _responseAction.TryAdd(guid, action);

            this.Send(pack);
        }

        public void RequestSetSnmpOidList(List<Bank> list, Action<IRemoteProxy, PackActionData> action)
        {
            var guid = System.Guid.NewGuid();

            // The bank list goes out as one payload, and the callback is keyed by the Guid passed
            // to the pack factory.
            var pack = ProtoPack.SystemCate(PackMsg.REQ_SET_OID_LIST, this.Id, PackType.BankList, list, guid);

            _responseAction.TryAdd(guid, action);

            this.Send(pack);
        }

        /// <summary>
        ///  방전 리스트 가져오기
        /// </summary>
        public void GetDischargeLogList(Action<IRemoteProxy, PackActionData> action)
        {
            // Requests the list under the proxy's Id; the reply is matched to the callback by the
            // Guid.
            var guid = System.Guid.NewGuid();

            var pack = ProtoPack.SystemCate(PackMsg.REQ_GET_DISLOG_LIST, this.Id, guid);

            _responseAction.TryAdd(guid, action);

            this.Send(pack);
        }

        /// <summary>
        /// 방전 데이터 가져오기
        /// </summary>
        /// <param name="logId"></param>
        /// <param name="action"></param>
        public void GetDischargeLogData(Guid logId, Action<IRemoteProxy, PackActionData> action)
        {
            // Here the log id, not the proxy's Id, is the pack target, and the Guid is only for
            // matching the reply.
            var guid = System.Guid.NewGuid();

            var pack = ProtoPack.SystemCate(PackMsg.REQ_GET_DISLOG_DATAS, logId, guid);

            _responseAction.TryAdd(guid, action);

            this.Send(pack);
        }

        public void RequestSetDcVoltageAlarmStandards(Guid bankId, HighLowAlarmStandard value)
        {
            // The alarm-standard setters share one shape: bank id as target, a pack type matching
            // the value's class, Option.SET, and no callback.
            var pack = ProtoPack.BankDataCatePack(
                            PackMsg.REQ_SET_ALARM_STANDARD_OF_DC_VOLT,
                            bankId, PackType.HighLowAlarmStandard, value, ProtoPack.Option.SET);

            this.Send(pack);
        }

        public void RequestSetDcCurrentAlarmStandards(Guid bankId, HighLowAlarmStandard value)
        {
            var pack = ProtoPack.BankDataCatePack(
                            PackMsg.REQ_SET_ALARM_STANDARD_OF_DC_CURR,
                            bankId, PackType.HighLowAlarmStandard, value, ProtoPack.Option.SET);

            this.Send(pack);
        }

        public void RequestSetNeedEqualizingAlarmStandards(Guid bankId, LowAlarmStandard value)
        {
            var pack = ProtoPack.BankDataCatePack(
                            PackMsg.REQ_SET_ALARM_STANDARD_OF_EQUALIZING_CAHRGE,
                            bankId, PackType.LowAlarmStandard, value, ProtoPack.Option.SET);

            this.Send(pack);
        }

        public void RequestSetChargeAlarmStandard(Guid bankId, DetectStandard value)
        {
            var pack = ProtoPack.BankDataCatePack(
                            PackMsg.REQ_SET_ALARM_STANDARD_OF_CHARGE,
                            bankId, PackType.DetectStandard, value, ProtoPack.Option.SET);

            this.Send(pack);
        }

        public void RequestSetDischargeAlarmStandard(Guid bankId, DetectStandard value)
        {
            var pack = ProtoPack.BankDataCatePack(
                            PackMsg.REQ_SET_ALARM_STANDARD_OF_DISCHARGE,
                            bankId, PackType.DetectStandard, value, ProtoPack.Option.SET);

            this.Send(pack);
        }

        public void RequestSetCellVoltageAlarmStandards(Guid bankId, HighLowAlarmStandard value)
        {
            var pack = ProtoPack.BankDataCatePack(
                            PackMsg.REQ_SET_ALARM_STANDARD_OF_CELL_VOLT,
                            bankId, PackType.HighLowAlarmStandard, value, ProtoPack.Option.SET);

            this.Send(pack);
        }

        public void RequestSetCellTempAlarmStandards(Guid bankId, HighLowAlarmStandard value)
        {
            var pack = ProtoPack.BankDataCatePack(
                            PackMsg.REQ_SET_ALARM_STANDARD_OF_CELL_TEMP,
                            bankId, PackType.HighLowAlarmStandard, value, ProtoPack.Option.SET);

            this.Send(pack);
        }

        public void RequestSetCellResistAlarmStandards(Guid bankId, ResistanceAlarmStandard value)
        {
            var pack = ProtoPack.BankDataCatePack(
                            PackMsg.REQ_SET_ALARM_STANDARD_OF_CELL_RESIST,
                            bankId, PackType.ResistanceAlarmStandard, value, ProtoPack.Option.SET);

            this.Send(pack);
        }

        public void RequestSetAmbientTempAlarmStandards(Guid bankId, HighLowAlarmStandard value)
        {
            var pack = ProtoPack.BankDataCatePack(
                            PackMsg.REQ_SET_ALARM_STANDARD_OF_AMBIENT_TEMP,
                            bankId, PackType.HighLowAlarmStandard, value, ProtoPack.Option.SET);

            this.Send(pack);
        }

        public void RequestSetSimensAlarmStandards(Guid bankId, SiemensAlarmStandard value)
        {
            var pack = ProtoPack.BankDataCatePack(
                            PackMsg.REQ_SET_ALARM_STANDARD_OF_CELL_SIEMENS,
                            bankId, PackType.SiemensAlarmStandard, value, ProtoPack.Option.SET);

            this.Send(pack);
        }

        public void RequestMeasuringCellResistanceOfBank(Guid bankId)
        {
            // Device commands carry only the message and bank id, and no reply callback is stored.
            var pack = ProtoPack.DeviceCommandCatePack(
                PackMsg.REQ_MESURING_RESISTANCE, bankId);

            this.Send(pack);
        }

        public void RequestReset(Guid bankId)
        {
            var pack = ProtoPack.DeviceCommandCatePack(PackMsg.REQ_Reset, bankId);

            this.Send(pack);
        }

        public void RequestStopMeasuringOfBank(Guid bankId)
        {
            var pack = ProtoPack.DeviceCommandCatePack(
                PackMsg.REQ_STOP_MESURING, bankId);

            this.Send(pack);
        }

        public void RequestRecordData(Guid bankId, Action<IRemoteProxy, PackActionData> action)
        {
            var guid = System.Guid.NewGuid();

            // The callback is stored before the pack is built; either order works, as long as it
            // comes before Send.
            _responseAction.TryAdd(guid, action);

            var pack = ProtoPack.DeviceCommandCatePack(
                        PackMsg.REQ_RecordData, bankId, guid);

            this.Send(pack);
        }

        public void RequestGetEmailInfo(Action<IRemoteProxy, PackActionData> action)
        {
            var guid = System.Guid.NewGuid();

            _responseAction.TryAdd(guid, action);

            var pack = ProtoPack.SystemCate(PackMsg.REQ_GET_EMAIL_INFO, this.Id, guid);

            this.Send(pack);
        }

        public void RequestSetEmailInfo(EmailProperty value)
        {
            var pack = ProtoPack.SystemCate(
                            PackMsg.REQ_SET_EMAIL_INFO, this.Id, PackType.EmailInfo, value);

            this.Send(pack);
        }

        public void RequestSendEmail(SendEmailPack emailPack, Action<IRemoteProxy, PackActionData> action)
        {
            var guid = System.Guid.NewGuid();

            _responseAction.TryAdd(guid, action);

            var pack = ProtoPack.SystemCate(
                PackMsg.REQ_SEND_TEST_EMAIL, this.Id, PackType.SendEmailPack, emailPack, guid);

            this.Send(pack);
        }

        public void RequestSignIn(string id, Action<IRemoteProxy, PackActionData> action)
        {
            var guid = System.Guid.NewGuid();

            _responseAction.TryAdd(guid, action);

            // The -1 argument is passed unchanged to the pack factory, as in the other
            // Authorization requests below.
            var pack = ProtoPack.Authorization(PackMsg.REQ_SignIn, guid, -1, id);

            this.Send(pack);
        }

        public void RequestChagePassword(int id, string currentPassword, string newPassword, Action<IRemoteProxy, PackActionData> action)
        {
            // The keys "id", "current" and "new" are the fixed names the password values travel
            // under; the numeric id is sent as its string form.
            var dic = new Dictionary<string, string>();

            dic.Add("id", id.ToString());
            dic.Add("current", currentPassword);
            dic.Add("new", newPassword);
            var guid = System.Guid.NewGuid();

            _responseAction.TryAdd(guid, action);

            var pack = ProtoPack.Authorization(PackMsg.REQ_ChangePassword, guid, -1, dic);

            this.Send(pack);
        }

        public void RequestSelectAllUser(Action<IRemoteProxy, PackActionData> action)
        {
            var guid = System.Guid.NewGuid();
            _responseAction.TryAdd(guid, action);
            // Both trailing arguments are -1, so this request carries no user-specific value.
            var pack = ProtoPack.Authorization(PackMsg.REQ_ListUser, guid, -1, -1);

            this.Send(pack);
        }

        public void RequestAddUser(User user, Action<IRemoteProxy, PackActionData> action)
        {
            var guid = System.Guid.NewGuid();
            _responseAction.TryAdd(guid, action);

            var pack = ProtoPack.Authorization(PackMsg.REQ_AddUser, guid, -1, user);

            this.Send(pack);

        }

        public void RequestDeleteUser(int id, Action<IRemoteProxy, PackActionData> action)
        {
            var guid = System.Guid.NewGuid();
            _responseAction.TryAdd(guid, action);

            var pack = ProtoPack.Authorization(PackMsg.REQ_DeleteUser, guid, -1, id);

            this.Send(pack);
        }

        public void RequestUpdateUser(User user, Action<IRemoteProxy, PackActionData> action)
        {
            var guid = System.Guid.NewGuid();
            _responseAction.TryAdd(guid, action);

            var pack = ProtoPack.Authorization(PackMsg.REQ_UpdateUser, guid, -1, user);

            this.Send(pack);
        }

        public void ReqeustUpdateCellMemo(Guid bankId, int cellNumber, string memo)
        {
            // Memo updates and deletes are sent without a Guid or callback.
            var pack = ProtoPack.CellMemo(PackMsg.REQ_UpdateCellMemo, bankId, cellNumber, memo);
            this.Send(pack);
        }

        public void ReqeustDeleteCellMemo(Guid bankId, int cellNumber)
        {
            // A null memo with the delete message distinguishes this from an update.
            var pack = ProtoPack.CellMemo(PackMsg.REQ_DeleteCellMemo, bankId, cellNumber, null);
            this.Send(pack);
        }

        public void ReqeustUpdateAmbientTempCellNumber(Guid bankId,int? ambientTempCellNumber, Action<IRemoteProxy, PackActionData> action)
        {
            var guid = System.Guid.NewGuid();
            _responseAction.TryAdd(guid, action);
            // The nullable cell number is passed through unchanged, so null is sent as is.
            var pack = ProtoPack.AmbientTempCellNumber(bankId, ambientTempCellNumber ,guid);
            this.Send(pack);
        }

        public void RequestAlarmDb(Action<IRemoteProxy, PackActionData> action)
        {
            var guid = System.Guid.NewGuid();
            _responseAction.TryAdd(guid, action);
            // A second fresh Guid serves as the pack target id, separate from the Guid that keys
            // the callback.
            var pack = ProtoPack.SystemCate(PackMsg.REQ_AlarmDbInfo, System.Guid.NewGuid(), guid);

            this.Send(pack);
        }

        public void RequestDeleteInsertAlarmDb(AlarmDb alarmDb)
        {
            // A fresh random Guid is the target id, and no callback is stored for this request.
            var pack = ProtoPack.SystemCate(
                PackMsg.REQ_DeleteInsertAlarmDb, System.Guid.NewGuid(), PackType.AlarmDb, alarmDb);

            this.Send(pack);
        }
        #endregion

        #region IDispose >>>

        /// <summary>
        /// The finalizer path only marks the object disposed; the managed cleanup below runs only
        /// from Dispose().
        /// </summary>
        ~RemoteProxy()
        {
            Dispose(false);
        }
        public void Dispose() //GC(x) - called explicitly
        {
            // Runs the managed cleanup and then suppresses the finalizer, since nothing is left
            // for it to do.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// disposing is true only when called from Dispose(); from the finalizer it is false and
        /// only the flag is set.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // ?. allows Dispose after Release, which has already disposed the auto-linker and
                // set it to null.
                this._autoLinker?.Dispose();

                // Setting the events to null detaches every subscriber, so later link activity
                // raises nothing to them.
                this.Connected = null;
                this.RecvData = null;

                // Drops every pending callback, so any reply that arrives afterwards finds no
                // entry for its Guid.
                _responseAction.Clear();
            }
                
            _disposed = true;
        }
        #endregion
    }
}
