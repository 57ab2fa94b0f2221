/*
 * Wraps a data-access session as an ITransaction: Complete commits it, Dispose releases it. Errors
 * from committing, and a null session, are passed to DalExeption.HandleExcpetion. The session is
 * released only by an explicit Dispose, never by the finalizer.
 */
using System;
using Pelbenix.Bms.DataAccessLayer;
using IBatisNet.Common;

namespace Pelbenix.Module.DataService.MariadbMybatis.Repository
{
    internal class Transaction : ITransaction
    {
        #region Member Vars
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        private bool _disposed;
        /// <summary>
        /// Owned by this wrapper once passed in, since Dispose disposes it.
        /// </summary>
        private IDalSession _tx;
        #endregion

        #region Constructors
        public Transaction(IDalSession tx)
        {
            _tx = tx;
        }

        #endregion

        #region Methods
        #region Public Methods
        //提交事务
        public void Complete()
        {

            try
            {
                // With no session, the problem is reported and nothing is committed.
                if (_tx == null)
                {
                    DalExeption.HandleExcpetion(
                        "The current transaction has not been initialized.");
                    return;
                }

                _tx.Complete();
            }
            catch (Exception ex)
            {
                // Any exception from the commit goes to the handler with the message rather than
                // leaving this catch unchanged.
                DalExeption.HandleExcpetion(
                    "An error occured during the Commit Tx method.", ex);
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Dispose method.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // From the finalizer, disposing is false, so the session is left alone.
                if (disposing && _tx != null)
                {
                    _tx.Dispose();
                }
            }

            // Set on both paths, so any later Dispose call does nothing.
            _disposed = true;
        }

        ~Transaction()
        {
            Dispose(false);
        }
        #endregion
        #endregion
    }
}
