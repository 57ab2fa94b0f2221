using System;
using System.Collections.Generic;
using NLog;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;

namespace Pelbenix.Module.DataService.MariadbMybatis.Repository.History
{
    /// <summary>
    /// Alarm, cell and bank history, external (dry-contact) alarms and the resistance-alarm
    /// counter. Like the other repositories, errors are logged and an empty list or null returned.
    /// </summary>
    internal sealed class HIstoryRepository : Repository, IHistoryRepository
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public HIstoryRepository(IUnitOfWork uow) : base(uow)
        {
        }

        /// <summary>
        /// The alarm and its first tag are stored in one transaction.
        /// </summary>
        public void AddAlarmAtFirst(AlarmItem alarm)
        {
            try
            {
                using (ITransaction trx = Uow.BeginTransaction())
                {
                    Uow.Add(alarm);
                    Uow.Add(alarm.LastestTag);
                    trx.Complete();
                }
            }
            catch (Exception ex)
            {
                log.Error("!! DB ERROR - Method:HIstoryRepository.AddAlarmAtFirst, entity:{0} ex:{1}", alarm, ex);
            }
        }

        /// <summary>
        /// Writes the alarm's state and release time and stores its LastestTag, the clear tag.
        /// </summary>
        public void UpdateClearAlarm(AlarmItem alarm)
        {
            try
            {
                using (ITransaction trx = Uow.BeginTransaction())
                {
                    Uow.Update(alarm);
                    Uow.Add(alarm.LastestTag);
                    trx.Complete();
                }
            }
            catch (Exception ex)
            {
                log.Error("!! DB ERROR - Method:HIstoryRepository.UpdateClearAlarm, entity:{0} ex:{1}", alarm, ex);
            }
        }

        public void InsertUpdateRecord(Cell cell)
        {
            AddOrUpdate(cell);
        }

        public AlarmItem GetLastByCategory(AlarmCategory category, Guid bankid)
        {
            return Query(() => GetSession().QueryForObject<AlarmItem>("AlarmItem.GetLastByCategory", CategoryArg(category, bankid)), null);
        }

        public bool? ExternalCurrentStatus(Guid bankId, DryIo.DryDevice deviceAlarmType)
        {
            var arg = new Dictionary<string, object> {{"BankId", bankId}, {"DeviceType", deviceAlarmType}};
            return Query(() => GetSession().QueryForObject<bool?>("ExternalAlarm.CurrentStatus", arg), null);
        }

        public IList<ExternalAlarm> ExternalHistory(ExternalAlarmHistory parameter)
        {
            return Query(() => GetSession().QueryForList<ExternalAlarm>("ExternalAlarm.SelectByPeriod", parameter), new List<ExternalAlarm>());
        }

        public IList<AlarmItem> GetAlarmHistory(DateTime begin, DateTime end)
        {
            return Query(() => GetSession().QueryForList<AlarmItem>("AlarmItem.SelectByPeriod", PeriodArg(begin, end, Guid.Empty)), new List<AlarmItem>());
        }

        public IList<AlarmItem> GetAlarmHistory(AlarmCategory category, Guid bankid)
        {
            return Query(() => GetSession().QueryForList<AlarmItem>("AlarmItem.SelectByCategory", CategoryArg(category, bankid)), new List<AlarmItem>());
        }

        public void GetAlarmHistoryDelete(Guid alarmid, DateTime time)
        {
            DeleteByAlarmID<AlarmItem>(new Dictionary<string, object> {{"MakeTime", time}, {"Id", alarmid}});
        }

        /// <summary>
        /// The distinct times at which cell records were stored for the bank.
        /// </summary>
        public IList<DateTime> GetHistoryDate(DateTime begin, DateTime end, Guid bankid)
        {
            return Query(() => GetSession().QueryForList<DateTime>("Cell.SelectKeyTime", PeriodArg(begin, end, bankid)), new List<DateTime>());
        }

        public IList<BankData> GetHistoryBankData(DateTime begin, DateTime end, Guid bankid)
        {
            return Query(() => GetSession().QueryForList<BankData>("BankData.SelectByPeriod", PeriodArg(begin, end, bankid)), new List<BankData>());
        }

        /// <summary>
        /// Removes the cell and bank records of one record time.
        /// </summary>
        public void GetHistoryDateDelete(DateTime dateTime, Guid bankid)
        {
            var arg = new Dictionary<string, object> {{"KeyTime", dateTime}, {"BankId", bankid}};
            try
            {
                using (ITransaction trx = Uow.BeginTransaction())
                {
                    Uow.DeleteBykeytime<Cell>(arg);
                    Uow.DeleteBykeytime<BankData>(arg);
                    trx.Complete();
                }
            }
            catch (Exception ex)
            {
                log.Error("!! DB ERROR - Method:HIstoryRepository.GetHistoryDateDelete, dateTime:{0},ex:{1}", dateTime, ex);
            }
        }

        public IList<Cell> GetCellHistory(DateTime begin, DateTime end, Guid bankid)
        {
            return Query(() => GetSession().QueryForList<Cell>("Cell.SelectByPeriod", PeriodArg(begin, end, bankid)), new List<Cell>());
        }

        /// <summary>
        /// Bank records of the period, each with cells 1 and 2 of the same record time.
        /// </summary>
        public IList<DateWithCell2> GetHistoryDateWithAll2(DateTime begin, DateTime end, Guid bankid)
        {
            return Query(() => GetSession().QueryForList<DateWithCell2>("BankData.SelectWithCell2", PeriodArg(begin, end, bankid)), new List<DateWithCell2>());
        }

        public IList<Cell> GetHistoryByCellNo(PackCellNoPeriod arg)
        {
            return Query(() => GetSession().QueryForList<Cell>("Cell.SelectByCellNo", arg), new List<Cell>());
        }

        public IList<Cell> GetHistoryByBankId(Guid bankid)
        {
            return Query(() => GetSession().QueryForList<Cell>("Cell.SelectByBankId", bankid), new List<Cell>());
        }

        /// <summary>
        /// Sets the cell's counter and returns the count it had before (null if it had none).
        /// </summary>
        public int? UpdateResistanceAlarmCount(Guid bankId, int cellNumber, int count)
        {
            var arg = new ResistanceAlarmCount {BankId = bankId, CellNumber = cellNumber, Count = count};
            try
            {
                using (ITransaction trx = Uow.BeginTransaction())
                {
                    int? before = GetSession().QueryForObject<int?>("ResistanceAlarmCount.SelectCount", arg);
                    GetSession().Insert("ResistanceAlarmCount.InsertUpdate", arg);
                    trx.Complete();
                    return before;
                }
            }
            catch (Exception ex)
            {
                log.Error("!! DB ERROR - Method:HIstoryRepository.UpdateResistanceAlarmCount, bank:{0} cell:{1} ex:{2}", bankId, cellNumber, ex);
                return null;
            }
        }

        /// <summary>
        /// Adds one to the cell's counter (starting at 1) and returns the new count.
        /// </summary>
        public int? GetUpdateResistanceAlarmCountPlus(Guid bankId, int cellNumber)
        {
            var arg = new ResistanceAlarmCount {BankId = bankId, CellNumber = cellNumber};
            try
            {
                using (ITransaction trx = Uow.BeginTransaction())
                {
                    GetSession().Insert("ResistanceAlarmCount.Plus", arg);
                    int? count = GetSession().QueryForObject<int?>("ResistanceAlarmCount.SelectCount", arg);
                    trx.Complete();
                    return count;
                }
            }
            catch (Exception ex)
            {
                log.Error("!! DB ERROR - Method:HIstoryRepository.GetUpdateResistanceAlarmCountPlus, bank:{0} cell:{1} ex:{2}", bankId, cellNumber, ex);
                return null;
            }
        }

        private static Dictionary<string, object> PeriodArg(DateTime begin, DateTime end, Guid bankId)
        {
            return new Dictionary<string, object> {{"Begin", begin}, {"End", end}, {"BankId", bankId}};
        }

        private static Dictionary<string, object> CategoryArg(AlarmCategory category, Guid bankId)
        {
            return new Dictionary<string, object> {{"AlarmCategory", category}, {"BankId", bankId}};
        }

        private static T Query<T>(Func<T> query, T onError)
        {
            try
            {
                return query();
            }
            catch (Exception ex)
            {
                log.Error("!! DB ERROR - Method:HIstoryRepository query, type:{0} ex:{1}", typeof(T), ex);
                return onError;
            }
        }
    }
}
