/*
 * Runs SQL text, stored procedures and query objects on one connection, through commands that the
 * factory wraps around the provider's native commands. Each public call picks a GetCommand
 * overload by how its parameters come (parameter objects, a name-value map, positional values or a
 * query object), then executes, fills a table or set, or reads a scalar. Table and set results
 * pass through Hold, which keeps them by name only while CacheResults is on. The filter, column
 * and DataSet-building methods further down read only those held objects, so a table must be
 * fetched with caching on, or extracted, before they can find it. Positional values reach a stored
 * procedure only after AddProcedure or AddAllProcedures has registered it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using Mivenor.Data.Query;
using Mivenor.Relational.Mapping.Index;

namespace Mivenor.Data
{
    /// <summary>
    /// Database access on one connection of a configured provider. With CacheResults set, the tables and DataSets
    /// that calls return are held by name for the in-memory operations.
    /// </summary>
    public class DataInterface : IDataInterface
    {
        /// <summary>
        /// DatabaseCommandFactory keeps no per-instance state, so one instance serves every call.
        /// </summary>
        protected readonly IDatabaseCommandFactory _factory = new DatabaseCommandFactory();
        /// <summary>
        /// Held results keyed by DataSetName and TableName; a later result with the same name
        /// replaces the earlier one, because Hold assigns through the indexer.
        /// </summary>
        protected readonly Dictionary<string, DataSet> _sets = new Dictionary<string, DataSet>();
        protected readonly Dictionary<string, DataTable> _tables = new Dictionary<string, DataTable>();

        /// <summary>
        /// Registered stored procedures and their parameters, in call order.
        /// </summary>
        protected readonly Dictionary<string, IDbDataParameter[]> _procedures = new Dictionary<string, IDbDataParameter[]>();

        /// <summary>
        /// The provider is the assembly-qualified type named by the settings' providerName.
        /// </summary>
        public DataInterface(ConnectionStringSettings settings)
        {
            // The connection object is created once here and handed to every command this instance
            // runs; Dispose releases it.
            Provider = DatabaseProviderFactory.GetProvider(settings.ProviderName);
            Connection = Provider.GetConnection(settings.ConnectionString);
        }

        /// <summary>
        /// Off by default; while it is off, Hold passes results through and the held-object methods
        /// see nothing new.
        /// </summary>
        public bool CacheResults { get; set; }
        public IDbConnection Connection { get; private set; }
        public IDatabaseProvider Provider { get; private set; }

        #region Commands

        protected IDatabaseCommand GetCommand(string commandText, IEnumerable<IDbDataParameter> parameters)
        {
            // The provider builds the native command from the text, and the factory attaches the
            // given parameters to it.
            return _factory.GetCommand(Provider.GetCommand(commandText), Provider, parameters);
        }

        protected IDatabaseCommand GetCommand(string commandText, Dictionary<string, object> parameters)
        {
            // The factory's text-only overload builds the command, then SetParameters applies the
            // name-value map to it.
            var command = _factory.GetCommand(commandText, Provider);
            command.SetParameters(parameters);
            return command;
        }

        /// <summary>
        /// Positional values fill the parameters of a registered procedure; other commands refuse them.
        /// </summary>
        protected IDatabaseCommand GetCommand(string commandText, object[] values)
        {
            IDbDataParameter[] parameters;
            IDatabaseCommand command;
            // A name found in _procedures becomes a StoredProcedure command, so positional values
            // only reach a procedure that has been registered.
            if (_procedures.TryGetValue(commandText, out parameters))
            {
                var procedure = Provider.GetCommand(commandText);
                procedure.CommandType = CommandType.StoredProcedure;
                // Each call gets clones of the registered parameters, so filling values for one
                // call leaves the registered ones untouched; the cast requires the provider's
                // parameters to implement ICloneable.
                command = _factory.GetCommand(procedure, Provider, parameters.Select(p => (IDbDataParameter) ((ICloneable) p).Clone()));
            }
            else command = _factory.GetCommand(commandText, Provider);
            command.SetParameters(values);
            return command;
        }

        /// <summary>
        /// Moves the query's values into parameters, then translates it.
        /// </summary>
        protected IDatabaseCommand GetCommand(IQueryObject query, IRepositoryMapIndex index)
        {
            // A fresh parameterizer from the provider does the work, with the index supplying the
            // member-to-column mapping; the parameters it returns are attached to the translated
            // command.
            var parameters = Provider.GetParameterizer().Parameterize(query, Provider, index);
            return _factory.GetCommand(Provider.GetCommand(query), Provider, parameters);
        }

        protected DataTable Hold(DataTable table)
        {
            // The table is returned whether or not it is held; a held table of the same name is
            // replaced.
            if (CacheResults) _tables[table.TableName] = table;
            return table;
        }

        protected DataSet Hold(DataSet set)
        {
            if (CacheResults) _sets[set.DataSetName] = set;
            return set;
        }

        public int ExecuteCommand(string commandText, bool useTransaction)
        {
            // Text with no parameters goes straight to the factory; useTransaction passes through
            // to Execute unchanged.
            return _factory.GetCommand(commandText, Provider).Execute(Connection, useTransaction);
        }

        public int ExecuteCommand(string commandText, bool useTransaction, List<IDbDataParameter> parameters)
        {
            return GetCommand(commandText, parameters).Execute(Connection, useTransaction);
        }

        public int ExecuteCommand(string commandText, bool useTransaction, Dictionary<string, object> parameters)
        {
            return GetCommand(commandText, parameters).Execute(Connection, useTransaction);
        }

        public int ExecuteCommand(string commandText, bool useTransaction, params object[] parameters)
        {
            // Because of params, a call with loose values lands here, and a registered procedure
            // name then runs as that procedure.
            return GetCommand(commandText, parameters).Execute(Connection, useTransaction);
        }

        public int ExecuteCommand(IQueryObject query, bool useTransaction, IRepositoryMapIndex index)
        {
            return GetCommand(query, index).Execute(Connection, useTransaction);
        }

        public DataTable ExecuteCommandWithTableResult(IQueryObject query, bool useTransaction, IRepositoryMapIndex index, string tableName)
        {
            // Only the table's TableName decides the key it is held under.
            return Hold(GetCommand(query, index).ExecuteWithTableResult(Connection, useTransaction, tableName));
        }

        public DataSet ExecuteCommandWithSetResult(IQueryObject query, bool useTransaction, IRepositoryMapIndex index, string datasetName, List<string> tableNames)
        {
            return Hold(GetCommand(query, index).ExecuteWithSetResult(Connection, useTransaction, datasetName, tableNames.ToArray()));
        }

        public DataSet GetSet(string commandText, string datasetName, List<string> tableNames)
        {
            return Hold(_factory.GetCommand(commandText, Provider).GetDataSet(Connection, datasetName, tableNames.ToArray()));
        }

        public DataSet GetSet(string commandText, string datasetName, List<string> tableNames, IEnumerable<IDbDataParameter> parameters)
        {
            return Hold(GetCommand(commandText, parameters).GetDataSet(Connection, datasetName, tableNames.ToArray()));
        }

        public DataSet GetSet(string commandText, string datasetName, List<string> tableNames, Dictionary<string, object> parameters)
        {
            return Hold(GetCommand(commandText, parameters).GetDataSet(Connection, datasetName, tableNames.ToArray()));
        }

        public DataSet GetSet(string commandText, string datasetName, List<string> tableNames, params object[] parameters)
        {
            return Hold(GetCommand(commandText, parameters).GetDataSet(Connection, datasetName, tableNames.ToArray()));
        }

        public DataSet GetSet(IQueryObject query, string datasetName, List<string> tableNames, IRepositoryMapIndex index)
        {
            return Hold(GetCommand(query, index).GetDataSet(Connection, datasetName, tableNames.ToArray()));
        }

        public DataTable GetTable(string commandText, string tableName)
        {
            return Hold(_factory.GetCommand(commandText, Provider).GetDataTable(Connection, tableName));
        }

        public DataTable GetTable(string commandText, string tableName, List<IDbDataParameter> parameters)
        {
            return Hold(GetCommand(commandText, parameters).GetDataTable(Connection, tableName));
        }

        public DataTable GetTable(string commandText, string tableName, Dictionary<string, object> parameters)
        {
            return Hold(GetCommand(commandText, parameters).GetDataTable(Connection, tableName));
        }

        public DataTable GetTable(string commandText, string tableName, params object[] parameters)
        {
            return Hold(GetCommand(commandText, parameters).GetDataTable(Connection, tableName));
        }

        public DataTable GetTable(IQueryObject query, string tableName, IRepositoryMapIndex index)
        {
            return Hold(GetCommand(query, index).GetDataTable(Connection, tableName));
        }

        public object GetValue(string commandText)
        {
            return _factory.GetCommand(commandText, Provider).GetScalar(Connection);
        }

        public object GetValue(string commandText, IEnumerable<IDbDataParameter> parameters)
        {
            return GetCommand(commandText, parameters).GetScalar(Connection);
        }

        public object GetValue(string commandText, Dictionary<string, object> parameters)
        {
            return GetCommand(commandText, parameters).GetScalar(Connection);
        }

        public object GetValue(string commandText, params object[] parameters)
        {
            return GetCommand(commandText, parameters).GetScalar(Connection);
        }

        public object GetValue(IQueryObject query, IRepositoryMapIndex index)
        {
            return GetCommand(query, index).GetScalar(Connection);
        }

        #endregion

        #region Stored procedures

        /// <summary>
        /// Registers every procedure the provider's metadata lists.
        /// </summary>
        public void AddAllProcedures()
        {
            // One query fetches the parameter metadata of every procedure; the rows are grouped by
            // SPECIFIC_NAME and each group is registered, so a procedure with no rows in the
            // result gets no entry.
            var table = _factory.GetCommand(Provider.GetParamsForAllProceduresCommand(), Provider).GetDataTable(Connection, "Parameters");
            foreach (var procedure in table.Rows.Cast<DataRow>().GroupBy(r => (string) r["SPECIFIC_NAME"]))
                AddProcedure(procedure.Key, DatabaseCommandFactory.GetParameters(Provider, procedure).ToArray());
        }

        public void AddProcedure(string procedureName)
        {
            // With no rows the procedure still registers, with an empty parameter array, which is
            // enough for positional calls to run it as a stored procedure.
            var table = _factory.GetCommand(Provider.GetParamsForProcedureCommand(procedureName), Provider).GetDataTable(Connection, "Parameters");
            AddProcedure(procedureName, DatabaseCommandFactory.GetParameters(Provider, table.Rows.Cast<DataRow>()).ToArray());
        }

        public void AddProcedure(string procedureName, params IDbDataParameter[] parameters)
        {
            // Registering a name again replaces its earlier parameters.
            _procedures[procedureName] = parameters;
        }

        #endregion

        #region Held sets and tables

        public bool CreateDataSet(string dataSetName)
        {
            return CreateDataSet(dataSetName, new string[0]);
        }

        /// <summary>
        /// Returns false when a set of that name is already held.
        /// </summary>
        public bool CreateDataSet(string dataSetName, params string[] tableNames)
        {
            // An existing set is never replaced; the new set is held before its tables are added,
            // so a table name that is not held throws KeyNotFoundException and leaves the set held
            // with only the tables added before it.
            if (_sets.ContainsKey(dataSetName)) return false;
            _sets[dataSetName] = new DataSet(dataSetName);
            AddTablesToDataSet(dataSetName, tableNames);
            return true;
        }

        public void AddTableToDataSet(string dataSetName, string tableName)
        {
            // A DataTable can belong to only one DataSet at a time, so adding a held table that
            // still sits in another set throws; RemoveSet is what frees tables for reuse.
            _sets[dataSetName].Tables.Add(_tables[tableName]);
        }

        public void AddTablesToDataSet(string dataSetName, params string[] tableNames)
        {
            foreach (var tableName in tableNames) AddTableToDataSet(dataSetName, tableName);
        }

        public bool AddRelationToDataSet(string dataSetName, string relationName, string parentTableName, string childTableName, string parentColumn, string childColumn, bool nested)
        {
            // The single columns are wrapped in one-element lists for the list overload.
            return AddRelationToDataSet(dataSetName, relationName, parentTableName, childTableName, new List<string> {parentColumn}, new List<string> {childColumn}, nested);
        }

        public bool AddRelationToDataSet(string dataSetName, string relationName, string parentTableName, string childTableName, List<string> parentList, List<string> childList, bool nested)
        {
            var set = _sets[dataSetName];
            // Columns are looked up by name in the set's own tables, so both tables must already
            // be in the set; parent and child lists pair up by position. Relations.Add also
            // creates a unique constraint on the parent columns and a foreign key on the child
            // columns.
            var relation = set.Relations.Add(relationName,
                parentList.Select(c => set.Tables[parentTableName].Columns[c]).ToArray(),
                childList.Select(c => set.Tables[childTableName].Columns[c]).ToArray());
            relation.Nested = nested;
            // Failures throw instead of returning false, so the result is true whenever the method
            // returns.
            return true;
        }

        public void ExtractTableByFilter(string filter, string sourceTable, string tableName)
        {
            var source = _tables[sourceTable];
            // Clone copies only the schema; ImportRow then copies each matching row with its
            // values and row state, leaving the source table unchanged. The result is held under
            // tableName and replaces any table already held by that name.
            var table = source.Clone();
            table.TableName = tableName;
            foreach (var row in source.Select(filter)) table.ImportRow(row);
            _tables[tableName] = table;
        }

        public DataRow[] GetRowsByFilter(string filter, string tableName)
        {
            // The filter uses DataColumn expression syntax, and the rows returned still belong to
            // the held table.
            return _tables[tableName].Select(filter);
        }

        public DataSet GetSet(string datasetName)
        {
            return _sets[datasetName];
        }

        public DataTable GetTable(string tableName)
        {
            return _tables[tableName];
        }

        public object[] GetValuesByColumn(string tableName, string columnName)
        {
            // One entry per row, in row order; null columns come back as DBNull.Value.
            return _tables[tableName].Rows.Cast<DataRow>().Select(r => r[columnName]).ToArray();
        }

        public object[] GetValuesByColumn(string tableName, int columnOrdinal)
        {
            return _tables[tableName].Rows.Cast<DataRow>().Select(r => r[columnOrdinal]).ToArray();
        }

        public int RecordsInTable(string tableName)
        {
            return _tables[tableName].Rows.Count;
        }

        /// <summary>
        /// The set lets go of its tables, with the relations and keys between them, so they can join another set.
        /// </summary>
        public void RemoveSet(string datasetName)
        {
            DataSet set;
            if (_sets.TryGetValue(datasetName, out set))
            {
                // The foreign key each relation created on its child table is removed before the
                // relations and tables are cleared, so the tables leave the set without keys tying
                // them together.
                foreach (DataRelation relation in set.Relations) relation.ChildTable.Constraints.Remove(relation.ChildKeyConstraint);
                set.Relations.Clear();
                set.Tables.Clear();
            }
            // The name is removed even when no such set was held, and the detached tables stay
            // held in _tables.
            _sets.Remove(datasetName);
        }

        public void RemoveTable(string tableName)
        {
            // Only forgets the table; a set that contains it keeps it.
            _tables.Remove(tableName);
        }

        #endregion

        public void Dispose()
        {
            // Releases only the connection; held tables, sets and registered procedures are not
            // cleared.
            Connection.Dispose();
        }
    }
}
