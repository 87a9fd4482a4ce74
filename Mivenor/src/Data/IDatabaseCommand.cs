/*
 * Declares one database command. It offers access to parameters by name, explicit transaction
 * control through Begin, Complete and Abort, and several ways to run against an IDbConnection
 * passed in on each call: for a table, a set, a scalar or an int count. ExecuteCommand<T> passes
 * the underlying IDbCommand to a caller-supplied function and returns what that function returns.
 */
using System;
using System.Collections.Generic;
using System.Data;

// ReSharper disable CheckNamespace
namespace Mivenor.Data
// ReSharper restore CheckNamespace
{
    public interface IDatabaseCommand
    {
        /// <summary>
        /// Indexer that returns the parameter with the given name.
        /// </summary>
        IDbDataParameter this[string parameterName] { get; }
        void AbortTransaction();
        void BeginTransaction();
        void CompleteTransaction();
        DataTable BuildTable(IDataReader reader, string tableName);
        DataSet BuildSet(IDataReader reader, string datasetName, string[] tables);

        DataSet GetDataSet(IDbConnection connection, string datasetName, string[] tables);
        DataTable GetDataTable(IDbConnection connection, string tableName);
        object GetScalar(IDbConnection connection);

        int Execute(IDbConnection connection, bool useTransactionScope);
        DataTable ExecuteWithTableResult(IDbConnection connection, bool useTransactionScope, string tableName);
        /// <summary>
        /// The set-returning calls take the table names as a string array, whereas IDataInterface
        /// takes them as a List.
        /// </summary>
        DataSet ExecuteWithSetResult(IDbConnection connection, bool useTransactionScope, string datasetName, string[] tables);

        T ExecuteCommand<T>(IDbConnection connection, bool useTransactionScope, Func<IDbCommand, T> commandWrapper);

        /// <summary>
        /// Returns a DataInterfaceException for any given Exception.
        /// </summary>
        DataInterfaceException GetException(Exception ex);
        /// <summary>
        /// Parameters can be supplied as IDbDataParameter objects, as a name-to-value dictionary,
        /// or as an array of values without names.
        /// </summary>
        void SetParameters(IEnumerable<IDbDataParameter> parameters);
        void SetParameters(Dictionary<string, object> parameters);
        void SetParameters(object[] values);
    }
}
