// Stands in for a SQL Server 2005 database behind Mivenor's MSSQL9Provider: the same provider (T-SQL, SqlParameters,
// error state codes), whose connections and commands run on SQLite. Select it with the connection string's
// providerName "SqlServerStandIn.StandInProvider, SqlServerStandIn" and a SQLite connection string.
using System.Data;
using System.Data.Common;
using Mivenor.Data;

namespace SqlServerStandIn
{
    public class StandInProvider : MSSQL9Provider
    {
        public override IDbCommand GetCommand(string commandText)
        {
            return new StandInCommand(commandText);
        }

        public override IDbConnection GetConnection(string connectionString)
        {
            return new StandInConnection(connectionString);
        }

        public override int GetErrorCodeFromDbException(DbException ex)
        {
            var error = ex as SqlServerError;
            return error == null ? base.GetErrorCodeFromDbException(ex) : error.State;
        }
    }
}
