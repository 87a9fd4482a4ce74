// Stands in for SqlException, the error SQL Server reports, e.g. for RAISERROR(message, severity, state).
using System.Data.Common;

namespace SqlServerStandIn
{
    public class SqlServerError : DbException
    {
        public SqlServerError(string message, int severity, int state) : base(message)
        {
            Severity = severity;
            State = state;
        }

        public int Severity { get; private set; }
        public int State { get; private set; }
    }
}
