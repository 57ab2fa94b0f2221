/*
 * Repository that adds alarm items, deletes one by alarm id and time, or deletes all records.
 */
namespace Pelbenix.Bms.DataAccessLayer
{
    using Pelbenix.Bms.Domain;
    using System;

    public interface IMemRepotitory : IRepository
    {
        void AddAlarmAtFirst(AlarmItem alarm);

        void DeleteAll();
        void GetAlarmHistoryDelete(Guid alarmid, DateTime MakeTime);
    }
}
