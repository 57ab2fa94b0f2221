/*
 * Defines the client-side contract for one connection to a remote service. It covers connection
 * control, a raw Send for ProtoPack, incoming packs raised through RecvData, and typed requests
 * for banks, cells, alarms, sites, users, email and SNMP settings. Requests that take an
 * Action<IRemoteProxy, PackActionData> pair with the response-action lookup.
 * AlarmNotifyCateProcessor resolves a response's RequestGuid through TryGetResponseAction and
 * invokes the callback it finds with this proxy and the message, type and value. Id identifies the
 * connection, for example when live alarms are pushed into AlarmObserverView.
 */
using Pelbenix.Bms.AlarmService.Mail;
using System;
using System.Collections.Generic;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;

namespace Pelbenix.Module.RemoteService.Protobuf.Client
{
    public interface IRemoteProxy : IDisposable
    {
        /// <summary>
        /// The delegate type for incoming packs is declared inside the RemoteProxy class, so this
        /// interface refers to that class.
        /// </summary>
        event RemoteProxy.ProtoPackHandler RecvData;
        event EventHandler Connected;

        /// <summary>
        /// AlarmNotifyCateProcessor passes this Id along with every live alarm it forwards to
        /// AlarmObserverView.
        /// </summary>
        Guid Id { get; }
        EmailProperty EmailProperty { get; }

        bool IsConnected { get; }

        string IpAddress { get; }

        void Connect();
        void Release();
        void Send(ProtoPack pack);

        /// <summary>
        /// AlarmNotifyCateProcessor calls this with pack.RequestGuid and logs an error when it
        /// returns false.
        /// </summary>
        bool TryGetResponseAction(Guid requestId, out Action<IRemoteProxy, PackActionData> action);
        /// <summary>
        /// Takes the same request Guid as TryGetResponseAction and reports the outcome through its
        /// bool and out value. RemoveResponseAction below gives no result.
        /// </summary>
        bool TryRemoveResponseAction(Guid requestId, out Action<IRemoteProxy, PackActionData> removed);

        void RemoveResponseAction(Guid requestId);

        void RequestBankTree();

        void RequestBank(Guid bankId);
        void RequestSetBankName(Guid bankId, string name);

        void RequestSetSiteName(Guid siteId, string name);

        void RequesUpdatedDryIo(Guid id, DryIo DryIo);

        void RequestBankDcList(Guid bankId);
        /// <summary>
        /// The overload with a DateTime carries a point in time, and the one without carries none.
        /// RequestCellList below has the same pair.
        /// </summary>
        void RequestBankDcList(Guid bankId, DateTime time);

        // 소켓 프로토콜 변경으로 +LastUpdateTime
        void RequestRealTimeData(Guid bankId, DateTime lastUpdateTime);

        void RequestCellList(Guid bankId);

        void RequestCellList(Guid bankId, DateTime lastUpdateTime);

        void RequestMeasuringCellResistanceOfBank(Guid bankId);

        void RequestReset(Guid bankId);
        void RequestStopMeasuringOfBank(Guid bankId);
        /// <summary>
        /// In the bank group from RequestBankTree down to the alarm-standard setters, this is the
        /// only request that takes a response callback.
        /// </summary>
        void RequestRecordData(Guid bankId, Action<IRemoteProxy, PackActionData> action);

        /// <summary>
        /// These take the whole AlarmSummary or CellStatistic value for a bank rather than one
        /// member at a time.
        /// </summary>
        void RequestUpdatedAlarmSummary(Guid bankId, AlarmSummary value);

        void RequestUpdatedCellStatistic(Guid bankId, CellStatistic value);

        void RequestSetDeviceInfo(Guid bankId, DeviceInfo deviceInfo);

        /// <summary>
        /// The Updated variants for device and bank info take a long timestamp, while the Set
        /// variants take the DeviceInfo or BankInfo itself.
        /// </summary>
        void RequestUpdatedDeviceInfo(Guid bankId, long timestamp);
        void RequestSetDevicePeriod(Guid bankId, int period);
        void RequestSetDeviceLinkInfo(Guid bankId, DeviceInfo deviceInfo);

        void RequestSetBankInfo(Guid bankId, BankInfo value);
        void RequestUpdatedBankInfo(Guid bankId, long timestamp);

        /// <summary>
        /// Each per-kind setter below takes the same type that UpdateLastestAlarmStandardsProcessor
        /// reads for the matching RESP_ALARM_STANDARD_OF_* message. That is HighLowAlarmStandard
        /// for DC voltage, DC current, cell voltage, cell temperature and ambient temperature,
        /// LowAlarmStandard for need-equalizing, and DetectStandard for charge and discharge.
        /// Resistance and siemens use their own types.
        /// </summary>
        void RequestUpdatedAlarmStandards(Guid bankId, AlarmStandards value);
        void RequestSetDcVoltageAlarmStandards(Guid bankId, Bms.Domain.HighLowAlarmStandard value);
        void RequestSetDcCurrentAlarmStandards(Guid bankId, Bms.Domain.HighLowAlarmStandard value);
        void RequestSetNeedEqualizingAlarmStandards(Guid bankId, Bms.Domain.LowAlarmStandard value);
        void RequestSetChargeAlarmStandard(Guid bankId, Bms.Domain.DetectStandard value);
        void RequestSetDischargeAlarmStandard(Guid bankId, Bms.Domain.DetectStandard value);
        void RequestSetCellVoltageAlarmStandards(Guid bankId, Bms.Domain.HighLowAlarmStandard value);
        void RequestSetCellTempAlarmStandards(Guid bankId, Bms.Domain.HighLowAlarmStandard value);
        void RequestSetCellResistAlarmStandards(Guid bankId, Bms.Domain.ResistanceAlarmStandard value);
        void RequestSetAmbientTempAlarmStandards(Guid bankId, Bms.Domain.HighLowAlarmStandard value);
        void RequestSetSimensAlarmStandards(Guid bankId, Bms.Domain.SiemensAlarmStandard value);

        /// <summary>
        /// From here down, every request takes a response callback except RequestModuleStatus,
        /// RequestSystemLog, RequestSetEmailInfo, the two cell-memo requests and
        /// RequestDeleteInsertAlarmDb.
        /// </summary>
        void RequestBankAlarmList(Guid bankId, Action<IRemoteProxy, PackActionData> action);
        void RequestBankAlarmDelete(Guid bankId, int cellnumber, Guid alarmid, Action<IRemoteProxy, PackActionData> action);
        void RequestBankAlarmHistoryData(Guid bankId, Action<IRemoteProxy, PackActionData> action);
        void RequestCellAlarmHistoryData(Guid bankId, Action<IRemoteProxy, PackActionData> action);
        /// <summary>
        /// This is the only history request without a bankId; it is bounded by the begin and end
        /// times alone.
        /// </summary>
        void RequestAlarmHistoryData(DateTime begin, DateTime end, Action<IRemoteProxy, PackActionData> action);
        void RequestCellHistoryData(Guid bankId, DateTime begin, DateTime end, Action<IRemoteProxy, PackActionData> action);
        void RequestCellHistoryBankData(Guid bankId, DateTime begin, DateTime end, Action<IRemoteProxy, PackActionData> action);
        void RequestCellHistoryDataDelete(Guid bankId, DateTime time, Action<IRemoteProxy, PackActionData> action);
        void RequestBankHistoryWithCell2(Guid bankId, DateTime begin, DateTime end, Action<IRemoteProxy, PackActionData> action);
        /// <summary>
        /// The second RequestCellHistoryData overload adds an int cellNo between bankId and the
        /// time range.
        /// </summary>
        void RequestCellHistoryData(Guid bankId, int cellNo, DateTime begin, DateTime end, Action<IRemoteProxy, PackActionData> action);
        void RequestModuleStatus();
        void RequestExternalHistory(Guid bankId, DateTime sDate, DateTime eDate, Action<IRemoteProxy, PackActionData> action);
        void RequestListExternalSetting(Guid bankId, Action<IRemoteProxy, PackActionData> action);
        void RequestAddExternalSetting(Guid bankId, List<ExternalSetting> externalSettings, Action<IRemoteProxy, PackActionData> action);
        void RequestAddNewBank(Bank bank, Action<IRemoteProxy, PackActionData> action);
        void RequestDeleteBank(Bank bank, Action<IRemoteProxy, PackActionData> action);
        void RequestSystemDevicesNotRegisted(Action<IRemoteProxy, PackActionData> action);
        void RequestSystemDevicesRegisted(Action<IRemoteProxy, PackActionData> action);
        /// <summary>
        /// Takes a PackTimestampOfSystemLog instead of a DateTime range, and no callback.
        /// </summary>
        void RequestSystemLog(PackTimestampOfSystemLog lastestTime);
        void RequestAddNewSite(Site site, Action<IRemoteProxy, PackActionData> action);
        void RequestDelteSite(Site site, Action<IRemoteProxy, PackActionData> action);
        void RequestSnmpOidList(Action<IRemoteProxy, PackActionData> action);
        void RequestSetSnmpOidList(List<Bank> list, Action<IRemoteProxy, PackActionData> action);
        void GetDischargeLogList(Action<IRemoteProxy, PackActionData> action);
        void GetDischargeLogData(Guid logId, Action<IRemoteProxy, PackActionData> action);
        void RequestGetEmailInfo(Action<IRemoteProxy, PackActionData> action);
        void RequestSetEmailInfo(EmailProperty emailProperty);
        void RequestSendEmail(SendEmailPack emailPack, Action<IRemoteProxy, PackActionData> action);
        void RequestSignIn(string id, Action<IRemoteProxy, PackActionData> action);
        /// <summary>
        /// User ids are int in the user requests, while RequestSignIn takes a string id.
        /// </summary>
        void RequestChagePassword(int id, string currentPassword, string newPassword, Action<IRemoteProxy, PackActionData> action);
        void RequestSelectAllUser(Action<IRemoteProxy, PackActionData> action);
        void RequestAddUser(User user, Action<IRemoteProxy, PackActionData> action);
        void RequestDeleteUser(int id, Action<IRemoteProxy, PackActionData> action);
        void RequestUpdateUser(User user, Action<IRemoteProxy, PackActionData> action);
        void ReqeustUpdateCellMemo(Guid bankId, int cellNumber, string memo);
        void ReqeustDeleteCellMemo(Guid bankId, int cellNumber);
        /// <summary>
        /// The ambient-temperature cell number is nullable, so null can be passed as a value.
        /// </summary>
        void ReqeustUpdateAmbientTempCellNumber(Guid bankId, int? ambientTempCellNumber, Action<IRemoteProxy, PackActionData> action);
        void RequestAlarmDb(Action<IRemoteProxy, PackActionData> action);
        void RequestDeleteInsertAlarmDb(AlarmDb alarmDb);
    }
}
