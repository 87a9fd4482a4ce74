// Stands in for SqlConnection: a connection to a SQLite database (the connection string is SQLite's, e.g.
// "Data Source=/tmp/test.db") that, like SqlConnection, enlists in the ambient System.Transactions transaction when
// opened and keeps its work open until that transaction ends, even when closed before.
using System.Data;
using System.Data.Common;
using System.Transactions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public class StandInConnection : DbConnection, IEnlistmentNotification
    {
        private readonly SqliteConnection _sqlite;
        private SqliteTransaction _transaction;
        private bool _closed = true;

        public StandInConnection(string connectionString)
        {
            ConnectionString = connectionString;
            _sqlite = new SqliteConnection(connectionString + ";Enlist=N");
        }

        internal SqliteConnection Sqlite
        {
            get { return _sqlite; }
        }

        public override string ConnectionString { get; set; }
        public override string Database { get { return _sqlite.Database; } }
        public override string DataSource { get { return _sqlite.DataSource; } }
        public override string ServerVersion { get { return _sqlite.ServerVersion; } }

        public override ConnectionState State
        {
            get { return _closed ? ConnectionState.Closed : ConnectionState.Open; }
        }

        /// <summary>
        /// Opens the database, with the stand-in's procedure catalogue, and joins the ambient transaction.
        /// </summary>
        public override void Open()
        {
            // Calling Open on a connection that is already open succeeds here, where SqlConnection
            // throws InvalidOperationException.
            if (_sqlite.State != ConnectionState.Open)
            {
                _sqlite.Open();
                using (var command = new SqliteCommand(
                    "CREATE TABLE IF NOT EXISTS [INFORMATION_SCHEMA.ROUTINES] (ROUTINE_NAME nvarchar PRIMARY KEY, ROUTINE_DEFINITION nvarchar);" +
                    "CREATE TABLE IF NOT EXISTS [INFORMATION_SCHEMA.PARAMETERS] (SPECIFIC_NAME nvarchar, ORDINAL_POSITION int, PARAMETER_NAME nvarchar, DATA_TYPE nvarchar, PARAMETER_MODE nvarchar)", _sqlite))
                    command.ExecuteNonQuery();
            }
            _closed = false;
            if (_transaction == null && Transaction.Current != null)
            {
                _transaction = _sqlite.BeginTransaction();
                Transaction.Current.EnlistVolatile(this, EnlistmentOptions.None);
            }
        }

        public override void Close()
        {
            _closed = true;
            if (_transaction == null) _sqlite.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }

        public override void ChangeDatabase(string databaseName)
        {
            // Always throws here, where SqlConnection.ChangeDatabase switches the connection to
            // the named database.
            throw new System.NotSupportedException();
        }

        protected override DbTransaction BeginDbTransaction(System.Data.IsolationLevel isolationLevel)
        {
            return _sqlite.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new StandInCommand("") { Connection = this };
        }

        void IEnlistmentNotification.Prepare(PreparingEnlistment preparingEnlistment)
        {
            preparingEnlistment.Prepared();
        }

        void IEnlistmentNotification.Commit(Enlistment enlistment)
        {
            _transaction.Commit();
            End(enlistment);
        }

        void IEnlistmentNotification.Rollback(Enlistment enlistment)
        {
            _transaction.Rollback();
            End(enlistment);
        }

        void IEnlistmentNotification.InDoubt(Enlistment enlistment)
        {
            End(enlistment);
        }

        private void End(Enlistment enlistment)
        {
            _transaction = null;
            if (_closed) _sqlite.Close();
            enlistment.Done();
        }
    }
}
