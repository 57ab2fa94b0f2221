/*
 * Disposable transaction handle with a Complete call, returned by IUnitOfWork.BeginTransaction.
 */
using System;

namespace Pelbenix.Bms.DataAccessLayer
{
    public interface ITransaction : IDisposable
    {
        void Complete();
    }
}
