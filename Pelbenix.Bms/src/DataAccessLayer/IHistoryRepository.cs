/*
 * Extends the generic repository with alarm and measurement history: adding and clearing alarm
 * items, reading alarms by time range or by category and bank, external alarm status and history
 * per bank and DryDevice, per-date bank and cell records, and a per-cell resistance alarm counter.
 */
namespace Pelbenix.Bms.DataAccessLayer
{
    using System.Collections.Generic;
    using Domain;
    using System;
    using Pelbenix.Bms.Remote;
    using static Pelbenix.Bms.Domain.DryIo;

    public interface IHistoryRepository : IRepository
    {
        //알람테이블에 저장
        void AddAlarmAtFirst(AlarmItem alarm);
        //알람테이블 업데이트
        void UpdateClearAlarm(AlarmItem alarm);
        //점검 및 일간 주간 월간 테이블에 저장
        void InsertUpdateRecord(Cell cell);
        //히스토리
        AlarmItem GetLastByCategory(AlarmCategory category, Guid bankid);
        bool? ExternalCurrentStatus(Guid bankId, DryDevice deviceAlarmType);
        IList<ExternalAlarm> ExternalHistory(ExternalAlarmHistory parameter);
        IList<AlarmItem> GetAlarmHistory(DateTime begin, DateTime end);
        IList<AlarmItem> GetAlarmHistory(AlarmCategory category, Guid bankid);
        /// <summary>
        /// Despite the Get prefix, this returns void and takes a key and a time, as does
        /// GetHistoryDateDelete, so by signature both remove records rather than read them.
        /// </summary>
        void GetAlarmHistoryDelete(Guid alarmid, DateTime time);
        IList<DateTime> GetHistoryDate(DateTime begin, DateTime end, Guid bankid);
        IList<BankData> GetHistoryBankData(DateTime begin, DateTime end, Guid bankid);
        void GetHistoryDateDelete(DateTime dateTime, Guid bankid);
        IList<Cell> GetCellHistory(DateTime begin, DateTime end, Guid bankid);
        IList<DateWithCell2> GetHistoryDateWithAll2(DateTime begin, DateTime end, Guid bankid);
        IList<Cell> GetHistoryByCellNo(PackCellNoPeriod arg);
        IList<Cell> GetHistoryByBankId(Guid bankid);
        /// <summary>
        /// Both counter calls return int?, so callers must handle a null result as well as a count.
        /// </summary>
        int? UpdateResistanceAlarmCount(Guid bankId, int cellNumber, int count);
        int? GetUpdateResistanceAlarmCountPlus(Guid bankId, int cellNumber);
    }
}
