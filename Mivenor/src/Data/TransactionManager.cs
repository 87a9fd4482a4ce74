using System;
using System.Transactions;

namespace Mivenor.Data
{
    /// <summary>
    /// Manages transaction state and commit/abort actions.
    /// </summary>
    public class TransactionManager : ITransactionManager, IDisposable
    {
        /// <summary>
        /// The current <see cref="TransactionScope"/> instance.
        /// </summary>
        private TransactionScope _transactionScope;

        /// <summary>
        /// Aborts the current transaction.
        /// </summary>
        public void AbortTransaction()
        {
            // Disposing a scope without calling Complete rolls back its transaction. With no scope
            // begun, this does nothing.
            if (_transactionScope != null)
            {
                _transactionScope.Dispose();
            }
        }

        /// <summary>
        /// Starts a new transaction with a default isolation level of Serializable.
        /// </summary>
        public void BeginTransaction()
        {
            //commands will only begin the transaction scope when using a transaction scope.
            _transactionScope = new TransactionScope(TransactionScopeOption.Required);
        }

        /// <summary>
        /// Commits the current transaction scope.
        /// </summary>
        public void CompleteTransaction()
        {
            // Throws NullReferenceException if BeginTransaction was never called.
            _transactionScope.Complete();
            _transactionScope.Dispose();
        }

        /// <summary>
        /// Disposes the transaction object.
        /// </summary>
        public void Dispose()
        {
            // Safe to call after Complete or Abort, since disposing a TransactionScope again does
            // nothing.
            if (_transactionScope != null)
                _transactionScope.Dispose();
        }
    }
}
