using System;
using System.Transactions;
using IsolationLevel = System.Transactions.IsolationLevel;

namespace Mivenor.Data
{
    /// <summary>
    /// Represents some basic concurrency issues that can occur when multiple users fight for the same information at the same time.
    /// </summary>
    public class ConcurrencyException : Exception 
    {
        public string Table { get; private set; }

        public ConcurrencyException()
        {
        }

        /// <summary>
        /// Fluent setter that returns the same instance so it can be thrown in one expression.
        /// </summary>
        public ConcurrencyException FailedToUpdate(string tableName)
        {
            this.Table = tableName;
            return this;
        }
    }
}
