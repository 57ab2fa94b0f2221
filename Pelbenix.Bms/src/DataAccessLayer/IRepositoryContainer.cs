/*
 * Gives access to the four repositories through one object and deletes a bank by its Guid.
 */
namespace Pelbenix.Bms.DataAccessLayer
{
    using System;

    public interface IRepositoryContainer
    {
        IInfoRepository InfoRepository { get; }
        IMemRepotitory MemRepository { get; }
        IHistoryRepository HistoryRepository { get; }
        IDischargeLogRepository DisLogRepository { get; }
        void DeleteBank(Guid bankId);
    }
}
