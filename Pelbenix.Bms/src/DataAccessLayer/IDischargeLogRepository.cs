/*
 * Repository that adds lookups of the bank records and cell records belonging to one discharge
 * log, selected by log Guid.
 */
namespace Pelbenix.Bms.DataAccessLayer
{
    using Pelbenix.Bms.Domain;
    using System;
    using System.Collections.Generic;

    public interface IDischargeLogRepository : IRepository
    {
        IList<LogBankData> GetLogBanks(Guid logid);
        IList<LogCell> GetLogCells(Guid logid);
    }

}
