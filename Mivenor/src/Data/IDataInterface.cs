/*
 * Declares a disposable facade over a connection and its IDatabaseProvider. It runs commands and
 * returns results as a DataTable, a DataSet, a scalar or an int count. Most operations come as a
 * family of overloads that differ only in how parameters arrive: an IDbDataParameter collection, a
 * name-to-value dictionary, a params object array, or an IQueryObject paired with an
 * IRepositoryMapIndex. Named tables and datasets can also be built, related, filtered, counted and
 * removed by name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mivenor.Data.Query;
using Mivenor.Relational.Mapping.Index;

// ReSharper disable CheckNamespace
namespace Mivenor.Data
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Because it extends IDisposable, holders should dispose it, for example with a using block.
    /// </summary>
    public interface IDataInterface : IDisposable 
    {
        bool CacheResults { get; set; }
        IDbConnection Connection { get; }
        IDatabaseProvider Provider { get; }
        void AddAllProcedures();
        void AddProcedure(string procedureName);
        void AddProcedure(string procedureName, params IDbDataParameter[] parameters);
        /// <summary>
        /// One overload relates a single parent column to a single child column; the other takes
        /// lists of parent and child column names for a relation over several columns. Both return
        /// a bool and take a nested flag.
        /// </summary>
        bool AddRelationToDataSet(string dataSetName, string relationName, string parentTableName, string childTableName, string parentColumn, string childColumn, bool nested);
        bool AddRelationToDataSet(string dataSetName, string relationName, string parentTableName, string childTableName, List<string> parentList, List<string> childList, bool nested);
        void AddTableToDataSet(string dataSetName, string tableName);
        void AddTablesToDataSet(string dataSetName, params string[] tableNames);
        bool CreateDataSet(string dataSetName);
        bool CreateDataSet(string dataSetName, params string[] tableNames);
        /// <summary>
        /// Every ExecuteCommand overload returns an int and takes its own useTransaction flag, so
        /// transaction use is chosen per call.
        /// </summary>
        int ExecuteCommand(string commandText, bool useTransaction);
        int ExecuteCommand(string commandText, bool useTransaction, List<IDbDataParameter> parameters);
        int ExecuteCommand(string commandText, bool useTransaction, Dictionary<string, object> parameters);
        /// <summary>
        /// The params object array passes values without names, unlike the dictionary overload,
        /// which keys each value by name.
        /// </summary>
        int ExecuteCommand(string commandText, bool useTransaction, params object[] parameters);
        /// <summary>
        /// Here and in the overloads below, an IQueryObject always comes with an
        /// IRepositoryMapIndex, which gives access to the IBindingMap for each mapped type.
        /// </summary>
        int ExecuteCommand(IQueryObject query, bool useTransaction, IRepositoryMapIndex index);
        DataTable ExecuteCommandWithTableResult(IQueryObject query, bool useTransaction, IRepositoryMapIndex index, string tableName);
        DataSet ExecuteCommandWithSetResult(IQueryObject query, bool useTransaction, IRepositoryMapIndex index, string datasetName, List<string> tableNames);
        void ExtractTableByFilter(string filter, string sourceTable, string tableName);
        DataRow[] GetRowsByFilter(string filter, string tableName);
        /// <summary>
        /// The GetSet overloads mirror GetTable, but they return a DataSet named by datasetName and
        /// take a list of table names.
        /// </summary>
        DataSet GetSet(string commandText, string datasetName, List<string> tableNames);
        DataSet GetSet(string commandText, string datasetName, List<string> tableNames, IEnumerable<IDbDataParameter> parameters);
        DataSet GetSet(string commandText, string datasetName, List<string> tableNames, Dictionary<string, object> parameters);
        DataSet GetSet(string commandText, string datasetName, List<string> tableNames, params object[] parameters);
        DataSet GetSet(IQueryObject query, string datasetName, List<string> tableNames, IRepositoryMapIndex index);
        /// <summary>
        /// Takes only a dataset name and no command text, unlike the other GetSet overloads.
        /// </summary>
        DataSet GetSet(string datasetName);
        DataTable GetTable(string commandText, string tableName);
        DataTable GetTable(string commandText, string tableName, List<IDbDataParameter> parameters);
        DataTable GetTable(string commandText, string tableName, Dictionary<string, object> parameters);
        DataTable GetTable(string commandText, string tableName, params object[] parameters);
        /// <summary>
        /// Takes only a table name and no command text, unlike the other GetTable overloads.
        /// </summary>
        DataTable GetTable(string tableName);
        DataTable GetTable(IQueryObject query, string tableName, IRepositoryMapIndex index);
        object GetValue(string commandText);
        object GetValue(string commandText, IEnumerable<IDbDataParameter> parameters);
        object GetValue(string commandText, Dictionary<string, object> parameters);
        object GetValue(string commandText, params object[] parameters);
        object GetValue(IQueryObject query, IRepositoryMapIndex index);
        /// <summary>
        /// Two overloads let a column be chosen either by name or by ordinal.
        /// </summary>
        object[] GetValuesByColumn(string tableName, string columnName);
        object[] GetValuesByColumn(string tableName, int columnOrdinal);
        /// <summary>
        /// RecordsInTable, RemoveSet and RemoveTable all identify their target by name only.
        /// </summary>
        int RecordsInTable(string tableName);
        void RemoveSet(string datasetName);
        void RemoveTable(string tableName);
    }
}
