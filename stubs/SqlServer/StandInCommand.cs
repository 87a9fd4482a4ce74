// Stands in for SqlCommand: runs a T-SQL batch, or a stored procedure of the stand-in's catalogue, with its
// SqlParameters on a StandInConnection. Result sets come back through a DataTableReader.
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;

namespace SqlServerStandIn
{
    public class StandInCommand : DbCommand
    {
        private readonly SqlParameterCollection _parameters = new SqlCommand().Parameters;

        public StandInCommand(string commandText)
        {
            CommandText = commandText;
        }

        public override string CommandText { get; set; }
        /// <summary>
        /// Stored but never applied, and 0 by default here, where SqlCommand's timeout defaults to
        /// 30 seconds.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return _parameters; }
        }

        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqlParameter();
        }

        private TSqlBatch Run()
        {
            var batch = new TSqlBatch(((StandInConnection) Connection).Sqlite, _parameters);
            if (CommandType == CommandType.StoredProcedure) batch.RunProcedure(CommandText);
            else batch.Run(CommandText);
            return batch;
        }

        /// <summary>
        /// behavior is ignored, so CommandBehavior.CloseConnection does not close the connection
        /// with the reader, as SqlCommand's would.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var results = Run().Results;
            return new DataTableReader(results.Count > 0 ? results.ToArray() : new[] {new DataTable()});
        }

        public override int ExecuteNonQuery()
        {
            return Run().RowsAffected;
        }

        public override object ExecuteScalar()
        {
            var result = Run().Results.FirstOrDefault();
            return result == null || result.Rows.Count == 0 ? null : result.Rows[0][0];
        }
    }
}
