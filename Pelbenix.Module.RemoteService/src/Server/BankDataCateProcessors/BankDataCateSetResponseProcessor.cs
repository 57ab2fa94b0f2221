/*
 * Handles bank-level set requests that arrive as ProtoPack messages. Response picks a handler by
 * message kind; each handler decodes the payload with Get<T>, writes the new value into the shared
 * BankDb or the info repository, and returns a ResponseState. Alarm-standard handlers then raise
 * this class's bank-id events for certain GAlpha device types, and several also push the standard
 * to the device through DeviceSnmpService. Only the ambient-temperature cell-number request writes
 * a reply to the linker; the rest report through the returned state alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Event.EventHandlers;
using Pelbenix.Linkers;

namespace Pelbenix.Module.RemoteService.Protobuf.Server.BankDataCateProcessors
{
    /// <summary>
    /// Holds no per-bank state: besides the static logger, its only fields are the four events, and
    /// every handler works on the BankDb it is given.
    /// </summary>
    internal class BankDataCateSetResponseProcessor
    {
        /// <summary>
        /// Raised by SetDevicePeriod with the bank id and the requested value.
        /// </summary>
        public event PeriodHandler ChangePeriodByBankId;
        /// <summary>
        /// Raised with the bank id, only for GAlphaN5 and GAlphaN6 banks, after any alarm standard
        /// except equalizing charge or cell resistance has been applied.
        /// </summary>
        public event GuidHandler AlarmRefUpdateByBankId;
        /// <summary>
        /// Raised for GAlphaN5 and GAlphaN7 banks after the DC voltage or DC current standard
        /// changes.
        /// </summary>
        public event GuidHandler DCAlarmSet2DevByBankId;
        /// <summary>
        /// Raised for GAlphaN5 and GAlphaN7 banks after the cell voltage, cell temperature or cell
        /// resistance standard changes.
        /// </summary>
        public event GuidHandler CellAlarmSet2DevByBankId;

        /// <summary>
        /// The handlers change bankDb in place. Only the ambient-temperature handler catches its
        /// own exceptions, so a failure in any other handler reaches the caller instead of a
        /// ResponseState.
        /// </summary>
        public ResponseState Response(ILinker linker, ProtoPack requestPack, BankDb bankDb)
        {
            log.Trace("Do Bank set service for [{0} / {1} / {2}]", requestPack.Category, requestPack.Msg,
                requestPack.Type);

            switch (requestPack.Msg)
            {
                case PackMsg.REQ_SET_ALARM_STANDARD_OF_DC_VOLT: return SetAlarmStandardDcVolt(bankDb, requestPack);
                case PackMsg.REQ_SET_ALARM_STANDARD_OF_DC_CURR: return SetAlarmStandardDcCurr(bankDb, requestPack);
                case PackMsg.REQ_SET_ALARM_STANDARD_OF_CHARGE: return SetAlarmStandardCharge(bankDb, requestPack);
                case PackMsg.REQ_SET_ALARM_STANDARD_OF_DISCHARGE: return SetAlarmStandardDischarge(bankDb, requestPack);
                case PackMsg.REQ_SET_ALARM_STANDARD_OF_CELL_VOLT: return SetAlarmStandardCellVolt(bankDb, requestPack);
                case PackMsg.REQ_SET_ALARM_STANDARD_OF_CELL_TEMP: return SetAlarmStandardCellTemp(bankDb, requestPack);
                case PackMsg.REQ_SET_ALARM_STANDARD_OF_CELL_RESIST: return SetAlarmStandardCellResistance(bankDb, requestPack);
                case PackMsg.REQ_SET_ALARM_STANDARD_OF_AMBIENT_TEMP: return SetAlarmStandardAmbientTemp(bankDb, requestPack);
                case PackMsg.REQ_SET_ALARM_STANDARD_OF_CELL_SIEMENS: return SetAlarmStandardCellSiemes(bankDb, requestPack);
                case PackMsg.REQ_SET_ALARM_STANDARD_OF_EQUALIZING_CAHRGE: return SetAlarmStandardEqualizingCharge(bankDb, requestPack);
                case PackMsg.REQ_SET_BANK_INFO: return SetBankInfo(bankDb, requestPack);
                case PackMsg.REQ_SET_BANK_NAME: return SetBankName(bankDb, requestPack);
                case PackMsg.REQ_SET_DEVICE_PERIOD: return SetDevicePeriod(bankDb, requestPack);
                case PackMsg.REQ_SET_LINK_INFO: return SetLinkInfo(bankDb, requestPack);
                // This is the only case that receives the linker, because it is the only handler
                // that answers the client directly.
                case PackMsg.REQ_AmbientTempCellNumber: return ResponseAmbientTempCellNumber(linker, bankDb, requestPack);
                case PackMsg.REQ_UpdateCellMemo: return UpdateCellMemo(bankDb, requestPack);
                case PackMsg.REQ_DeleteCellMemo: return DeleteCellMemo(bankDb, requestPack);
                // Unknown message kinds are logged and reported as NOT_SUPPORT_SERVICE. Nothing is
                // changed for them.
                default:
                    log.Error("요청 [{0} / {1}] 에대한 메세지 서비스가 없습니다.", requestPack.Category, requestPack.Msg);
                    return ResponseState.NOT_SUPPORT_SERVICE;
            }
        }

        private ResponseState ResponseAmbientTempCellNumber(ILinker linker, BankDb bankDb, ProtoPack requestPack)
        {
            try
            {
                // Storage is written before the in-memory BankInfo. If the repository call or the
                // Int32 conversion throws, memory stays unchanged and the client gets
                // a PackString reply with the exception message.
                var infoRepository = ServerContext.Instance.RepositoryContainer.InfoRepository;

                var request = requestPack.Get<PackInt32>();
                infoRepository.UpdateAmbientTempCellNumber(requestPack.Guid, Convert.ToInt32(request.Value));
                bankDb.BankInfo.AmbientTempCellNumber = Convert.ToInt32(request.Value);
                bankDb.BankInfo.UpdateTime();

                // On success, the reply echoes the received PackInt32 unchanged as its payload.
                var success = ProtoPack.ResponseDataPack(requestPack,
                    PackMsg.RESP_AmbientTempCellNumber,
                                  PackType.PackInt32,
                                  request);
                Send(linker, success);

                return ResponseState.SUCCESS;
            }
            catch (Exception e)
            {
                // The failure reply uses the same message id but PackType.PackString, so the
                // client tells success from failure by the payload type.
                var fail = ProtoPack.ResponseDataPack(requestPack,
                                PackMsg.RESP_AmbientTempCellNumber,
                                PackType.PackString,
                                new PackString() { Value = e.Message });
                Send(linker, fail);

                return ResponseState.ERROR;
            }
        }

        private ResponseState UpdateCellMemo(BankDb bankDb, ProtoPack requestPack)
        {
            // The decoded BankId is overwritten with the bank's own id before storage, so any bank
            // id sent by the client is ignored.
            var request = requestPack.Get<CellInfo>();
            request.BankId = bankDb.Bank.Id;

            ServerContext.Instance.RepositoryContainer.InfoRepository.AddOrUpdate(request);
            // A bank with no memos yet may have a null list; creating it here keeps the lookup
            // below from throwing.
            if (bankDb.Bank.CellInfoList == null) bankDb.Bank.CellInfoList = new List<CellInfo>();

            // The lookup matches on cell number alone, and a new entry is a fresh CellInfo rather
            // than the decoded request. For example, the first memo for cell 7 appends one entry,
            // and a second call for cell 7 only replaces that entry's Memo.
            var cellInfo = bankDb.Bank.CellInfoList.FirstOrDefault(r => r.CellNumber == request.CellNumber);
            if (cellInfo == null)
                bankDb.Bank.CellInfoList.Add(new CellInfo
                {
                    BankId = bankDb.Bank.Id,
                    CellNumber = request.CellNumber,
                    Memo = request.Memo
                });
            else
                cellInfo.Memo = request.Memo;

            return ResponseState.SUCCESS;
        }

        private ResponseState DeleteCellMemo(BankDb bankDb, ProtoPack requestPack)
        {
            var request = requestPack.Get<CellInfo>();
            var bankId = bankDb.Bank.Id;
            // The repository row is removed before the in-memory entry, so if this call throws,
            // the list is left untouched.
            ServerContext.Instance.RepositoryContainer.InfoRepository.DeleteCellMemo(bankId, request.CellNumber);

            if (bankDb.Bank.CellInfoList == null) bankDb.Bank.CellInfoList = new List<CellInfo>();

            // Removes every entry with this bank id and cell number. When none match, nothing
            // changes and SUCCESS is still returned.
            bankDb.Bank.CellInfoList.RemoveAll(r => r.BankId == bankId && r.CellNumber == request.CellNumber);

            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// 일시 균등 충전 조건 설정
        /// </summary>
        private ResponseState SetAlarmStandardEqualizingCharge(BankDb bankDb, ProtoPack requestPack)
        {
            var request = requestPack.Get<LowAlarmStandard>();

            // Unlike the other alarm standards, this one raises no event and sends nothing to the
            // device; it is only handed to BankDb.
            bankDb.SetAlarmStandardOfNeedEqualizingCharge(request);

            return ResponseState.SUCCESS;
        }

        private ResponseState SetAlarmStandardDcVolt(BankDb bankDb, ProtoPack request)
        {
            var standard = request.Get<HighLowAlarmStandard>();
            bankDb.SetAlarmStandardOfDcVoltage(standard);

            // Event and SNMP pushes depend on device type. GAlphaN5 and GAlphaN6 raise the
            // alarm-reference event, GAlphaN5 and GAlphaN7 raise the device-set event, and only
            // the polled SNMP types and the five M1000/M2000 SN models get a direct SNMP write. A GAlphaN5 therefore raises
            // both events.
            AlarmRefUpdateEvent(bankDb);
            DcAlarmSet2Device(bankDb);

            // 설비의 모델별 설정전송
            if (DeviceSnmpService.IsSnmpDevice(bankDb.DeviceInfo.DeviceType) ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM2000SN ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM2000SNW ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM2000SNWP ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM1000SN ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM1000SNW)
                DeviceSnmpService.SetDcVolt(bankDb.DeviceInfo, standard);

            return ResponseState.SUCCESS;
        }

        private ResponseState SetAlarmStandardDcCurr(BankDb bankDb, ProtoPack request)
        {
            var standard = request.Get<HighLowAlarmStandard>();
            bankDb.SetAlarmStandardOfDcCurrent(standard);

            // Follows the same event and SNMP rules as the DC voltage handler, with SetDcCurr as
            // the device write.
            AlarmRefUpdateEvent(bankDb);
            DcAlarmSet2Device(bankDb);

            // 설비의 모델별 설정전송
            if (DeviceSnmpService.IsSnmpDevice(bankDb.DeviceInfo.DeviceType) ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM2000SN ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM2000SNW ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM2000SNWP ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM1000SN ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM1000SNW)
                DeviceSnmpService.SetDcCurr(bankDb.DeviceInfo, standard);

            return ResponseState.SUCCESS;
        }

        private ResponseState SetAlarmStandardCharge(BankDb bankDb, ProtoPack request)
        {
            var standard = request.Get<DetectStandard>();
            bankDb.SetAlarmStandardOfCharge(standard);

            // Charge and discharge detection standards raise only the alarm-reference event; no
            // device-set event or SNMP write follows.
            AlarmRefUpdateEvent(bankDb);

            return ResponseState.SUCCESS;
        }

        private ResponseState SetAlarmStandardDischarge(BankDb bankDb, ProtoPack request)
        {
            var standard = request.Get<DetectStandard>();
            bankDb.SetAlarmStandardOfDischarge(standard);

            AlarmRefUpdateEvent(bankDb);

            return ResponseState.SUCCESS;
        }

        private ResponseState SetAlarmStandardCellVolt(BankDb bankDb, ProtoPack request)
        {
            var standard = request.Get<HighLowAlarmStandard>();
            log.Trace("Set CellVolt statndard \n{0}", standard);
            bankDb.SetAlarmStandardOfCellVoltage(standard);

            AlarmRefUpdateEvent(bankDb);
            // Cell voltage and cell temperature raise the cell device-set event, not the DC one,
            // so GAlphaN5 and GAlphaN7 banks receive CellAlarmSet2DevByBankId here.
            CellAlarmSet2Device(bankDb);

            // 설비의 모델별 설정전송
            if (DeviceSnmpService.IsSnmpDevice(bankDb.DeviceInfo.DeviceType) ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM2000SN ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM2000SNW ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM2000SNWP ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM1000SN ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM1000SNW)
                DeviceSnmpService.SetCellVolt(bankDb.DeviceInfo, standard);

            return ResponseState.SUCCESS;
        }

        private ResponseState SetAlarmStandardCellTemp(BankDb bankDb, ProtoPack request)
        {
            var standard = request.Get<HighLowAlarmStandard>();
            bankDb.SetAlarmStandardOfCellTemp(standard);

            AlarmRefUpdateEvent(bankDb);
            CellAlarmSet2Device(bankDb);

            // 설비의 모델별 설정전송
            if (DeviceSnmpService.IsSnmpDevice(bankDb.DeviceInfo.DeviceType) ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM2000SN ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM2000SNW ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM2000SNWP ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM1000SN ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM1000SNW)
                DeviceSnmpService.SetCellTemp(bankDb.DeviceInfo, standard);

            return ResponseState.SUCCESS;
        }

        private ResponseState SetAlarmStandardCellResistance(BankDb bankDb, ProtoPack request)
        {
            var standard = request.Get<ResistanceAlarmStandard>();
            bankDb.SetAlarmStandardOfCellResistance(standard);

            // Cell resistance skips the alarm-reference event, so a GAlphaN6 bank gets no event
            // for this change, while GAlphaN5 and GAlphaN7 still get the cell device-set event.
            CellAlarmSet2Device(bankDb);

            // 설비의 모델별 설정전송
            if (DeviceSnmpService.IsSnmpDevice(bankDb.DeviceInfo.DeviceType) ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM2000SN ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM2000SNW ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM2000SNWP ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM1000SN ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM1000SNW)
                DeviceSnmpService.SetCellResistance(bankDb.DeviceInfo, standard);

            return ResponseState.SUCCESS;
        }

        private ResponseState SetAlarmStandardAmbientTemp(BankDb bankDb, ProtoPack request)
        {
            var standard = request.Get<HighLowAlarmStandard>();
            bankDb.SetAlarmStandardOfAmbientTemp(standard);

            // Ambient temperature raises the alarm-reference event and may trigger an SNMP write,
            // but it raises no device-set event.
            AlarmRefUpdateEvent(bankDb);

            // 설비의 모델별 설정전송
            if (DeviceSnmpService.IsSnmpDevice(bankDb.DeviceInfo.DeviceType) ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM2000SN ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM2000SNW ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM2000SNWP ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM1000SN ||
                bankDb.DeviceInfo.DeviceType == DeviceType.TypeM1000SNW)
                DeviceSnmpService.SetAmbientTemp(bankDb.DeviceInfo, standard);

            return ResponseState.SUCCESS;
        }

        private ResponseState SetAlarmStandardCellSiemes(BankDb bankDb, ProtoPack request)
        {
            var standard = request.Get<SiemensAlarmStandard>();
            bankDb.SetAlarmStandardOfCellSiemens(standard);

            // Siemens standards are stored and announced through the alarm-reference event only;
            // nothing is written to the device.
            AlarmRefUpdateEvent(bankDb);

            return ResponseState.SUCCESS;
        }

        private ResponseState SetBankInfo(BankDb bankDb, ProtoPack requestPack)
        {
            var request = requestPack.Get<BankInfo>();

            // The decoded object replaces the BankInfo reference as a whole, so no field carries
            // over from the previous value. No repository call, event or log entry happens here.
            bankDb.BankInfo = request;

            return ResponseState.SUCCESS;
        }

        private ResponseState SetBankName(BankDb bankDb, ProtoPack requestPack)
        {
            var request = requestPack.Get<PackString>();

            // 단체를 변경합니다.
            bankDb.Name = request.Value;

            // 설비, 단체 시스템로그를 기록합니다.
            var systemLogContainer = ServerContext.Instance.SystemLogContainer;
            // The entry records the new name as a string stamped with local time from
            // DateTime.Now; the previous name is not kept in it.
            var systemLog = new SystemLogOfBank
            {
                BankId = bankDb.Id,
                LogMsg = LogMsgOfBank.CHANGE_BANK_NAME,
                LogData = TypeOfBankLogData.STRING,
                Time = DateTime.Now,
                ValueString = request.Value
            };
            systemLogContainer.AddBankLog(systemLog);

            return ResponseState.SUCCESS;
        }

        private ResponseState SetDevicePeriod(BankDb bankDb, ProtoPack requestPack)
        {
            var request = requestPack.Get<PackInt32>();

            // The period is stored only for a defined device type, but listeners are notified for
            // every bank, UNKNOWN included.
            if (bankDb.DeviceInfo.DeviceType != DeviceType.UNKNOWN) bankDb.SetPeriod(request.Value);

            ChangePeriodByBankId?.Invoke(bankDb.Id, request.Value);

            return ResponseState.SUCCESS;
        }

        private ResponseState SetLinkInfo(BankDb bankDb, ProtoPack requestPack)
        {
            var deviceInfo = requestPack.Get<DeviceInfo>();

            // The link details go to BankDb as decoded, and no event, log entry or reply follows.
            bankDb.SetLinkInfo(deviceInfo);

            return ResponseState.SUCCESS;
        }

        private void AlarmRefUpdateEvent(BankDb bankDb)
        {
            // The null-conditional invoke makes this a no-op when nothing subscribes, and the
            // request still returns SUCCESS.
            if (bankDb.DeviceInfo.DeviceType == DeviceType.TypeGAlphaN5
                || bankDb.DeviceInfo.DeviceType == DeviceType.TypeGAlphaN6)
            AlarmRefUpdateByBankId?.Invoke(bankDb.Id);
        }

        private void DcAlarmSet2Device(BankDb bankDb)
        {
            // Both device-set helpers test for GAlphaN5 or GAlphaN7, whereas the alarm-reference
            // helper tests for GAlphaN5 or GAlphaN6.
            if (bankDb.DeviceInfo.DeviceType == DeviceType.TypeGAlphaN5
                || bankDb.DeviceInfo.DeviceType == DeviceType.TypeGAlphaN7)
            DCAlarmSet2DevByBankId?.Invoke(bankDb.Id);
        }

        private void CellAlarmSet2Device(BankDb bankDb)
        {
            if (bankDb.DeviceInfo.DeviceType == DeviceType.TypeGAlphaN5
                || bankDb.DeviceInfo.DeviceType == DeviceType.TypeGAlphaN7)
                CellAlarmSet2DevByBankId?.Invoke(bankDb.Id);
        }

        private void Send(ILinker linker, ProtoPack pack)
        {
            // MsgSize is the serialized byte length; for example, a 12-byte pack gives MsgSize 12.
            // The linker gets one WriteMessage per reply.
            var data = ProtoPack.Serialize(pack);
            var message = new WriteMessage { MessageData = data, MsgSize = data.Length };
            linker.WriteMessage(message);
        }

        /// <summary>
        /// A single NLog logger is shared by all instances of this class.
        /// </summary>
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    }
}
