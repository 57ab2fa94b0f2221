using System;
using System.Collections.Generic;
using NLog;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Module.DataService.MariadbMybatis.Repository.Discharge
{
    internal sealed class DisLogRepository : Repository, IDischargeLogRepository
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public DisLogRepository(IUnitOfWork uow) : base(uow)
        {
        }

        public IList<LogBankData> GetLogBanks(Guid logid)
        {
            try
            {
                return GetSession().QueryForList<LogBankData>("LogBankData.SelectByLogId", logid);
            }
            catch (Exception ex)
            {
                log.Error("!! DB ERROR - Method:DisLogRepository.GetLogBanks, logId:{0} ex:{1}", logid, ex);
                return new List<LogBankData>();
            }
        }

        public IList<LogCell> GetLogCells(Guid logid)
        {
            try
            {
                return GetSession().QueryForList<LogCell>("LogCell.SelectByLogId", logid);
            }
            catch (Exception ex)
            {
                log.Error("!! DB ERROR - Method:DisLogRepository.GetLogCells, logId:{0} ex:{1}", logid, ex);
                return new List<LogCell>();
            }
        }
    }
}
