using System;
using System.Collections.Generic;
using IBatisNet.DataMapper;
using NLog;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Module.DataService.MariadbMybatis.Repository.Mem
{

    internal sealed class MemRepository : Repository, IMemRepotitory
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        public MemRepository(IUnitOfWork uow) : base(uow)
        {
        }

        /// <summary>
        /// The alarm and its LastestTag are inserted in one transaction, so an alarm is never
        /// stored without its first tag.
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
                log.Error("!! DB ERROR - Method:MemRepository.AddAlarmAtFirst, entity:{0} ex:{1}", alarm, ex);
            }
        }

        public  void DeleteAll()
        {
            try
            {
                // Runs "Cell.DeleteAll" outside any transaction. The exception is not logged, only
                // a fixed message is.
                GetSession().Delete("Cell.DeleteAll", null);
            }
            catch (Exception )
            {
                log.Error("!! DB ERROR - Method:MemRepository.DeleteAll");
            }
        }
        /// <summary>
        /// Deletes the AlarmItem rows that match both the alarm id and MakeTime. Errors are already
        /// swallowed inside DeleteByAlarmID.
        /// </summary>
        public void GetAlarmHistoryDelete(Guid alarmid, DateTime MakeTime)
        {
            try
            {
                var argument = new Dictionary<string, object> {{"MakeTime", MakeTime},{"Id", alarmid}};
                this.DeleteByAlarmID<AlarmItem>(argument);
            }
            catch (Exception ex)
            {
                log.Error("!! DB ERROR - Method:HIstoryRepository.GetHistoryDate, dateTime:{0},ex:{1}", MakeTime, ex);
            }
        }

        public IList<Cell> GetMemByBankId(Guid bankid)
        {
            var dic = new Dictionary<string, Guid> { { "BankId", bankid }};
            try
            {
                return GetSession().QueryForList<Cell>("Cell.GetbyBankId", dic);
            }
            catch (Exception e)
            {
                log.Error("!! DB ERROR - Method:Mem.GetMemByBankId, arg:{0}, ex:{1}", dic, e);
                return new List<Cell>();
            }
        }
    }
}
