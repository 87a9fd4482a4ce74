using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Mivenor.Common;
using Mivenor.Logging;

namespace Mivenor.Data
{
    /// <summary>
    /// Provides support for executing, transaction handling, error logging, and de-serializing database results into ADO.NET objects for a single 
    /// database command.
    /// </summary>
    internal class DatabaseCommand : IDatabaseCommand
    {
        #region Internal Members
        
        /// <summary>
        /// The command singleton object wrapped by the dba component.
        /// </summary>
        protected IDbCommand _command;
        
        /// <summary>
        /// The provider of database objects.
        /// </summary>
        protected IDatabaseProvider _provider;

        /// <summary>
        /// Manages database transactions (committing, aborting).
        /// </summary>
        protected ITransactionManager _transactionManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseCommand"/> class.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="provider">The database provider.</param>
        internal DatabaseCommand(string command, IDatabaseProvider provider) : this(provider == null ? null : provider.GetCommand(command), provider)
        {
            
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseCommand"/> class.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="provider">The database provider.</param>
        internal DatabaseCommand(IDbCommand command, IDatabaseProvider provider) : this(command, provider, new IDbDataParameter[] { })
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseCommand"/> class.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="provider">The database provider.</param>
        /// <param name="parameters">The parameters.</param>
        internal DatabaseCommand(string command, IDatabaseProvider provider, IEnumerable<IDbDataParameter> parameters) : this(provider == null ? null : provider.GetCommand(command), provider, parameters)
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseCommand"/> class.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="provider">The database provider.</param>
        /// <param name="parameters">The parameters.</param>
        internal DatabaseCommand(IDbCommand command, IDatabaseProvider provider, IEnumerable<IDbDataParameter> parameters): 
            this(command, provider, new TransactionManager(), parameters) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseCommand"/> class.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="provider">The database provider.</param>
        /// <param name="transactionManager">The transaction manager.</param>
        /// <param name="parameters">The parameters to marshal with the command.</param>
        internal DatabaseCommand(IDbCommand command, IDatabaseProvider provider, ITransactionManager transactionManager, IEnumerable<IDbDataParameter> parameters )
        {
            // The string constructors pass a null command here when the provider is null, so this
            // check fires before the provider check in that case.
            if (command == null)
                throw new ArgumentNullException("command");

            if (provider == null)
                throw new ArgumentNullException("provider");

            if (transactionManager == null)
                throw new ArgumentNullException("transactionManager");

            _command = command;
            _provider = provider;
            _transactionManager = transactionManager;
            // Parameters are added only after the command is stored, because AddParameters writes
            // into _command.Parameters.
            AddParameters(parameters);

        }

        /// <summary>
        /// Adds a collection of parameters to the command.
        /// </summary>
        /// <param name="parameters"></param>
        private void AddParameters(IEnumerable<IDbDataParameter> parameters)
        {
            // A null or empty sequence adds nothing. The sequence is enumerated twice, once to
            // count it and once to copy it.
            if( parameters != null && parameters.Count() > 0 )
                parameters.ToList().ForEach(p => _command.Parameters.Add(p));
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Retreives a DBCommand parameter from the internal collection by name.
        /// </summary>
        /// <param name="parameterName">The paramter name to query for.</param>
        /// <returns>A DBCommand parameter</returns>
        public IDbDataParameter this[string parameterName]
        {
            get
            {
                return (IDbDataParameter) _command.Parameters[parameterName];
            }
        }
        
        /// <summary>
        /// Aborts the current transaction.
        /// </summary>
        public void AbortTransaction()
        {
            _transactionManager.AbortTransaction();
            
            // The manager is disposed right after an abort, so a later transaction call on this
            // command starts from a disposed scope.
            if (_transactionManager is IDisposable) 
                ( (IDisposable) _transactionManager).Dispose();
        }
       
        /// <summary>
        /// Starts a new transaction.
        /// </summary>
        public virtual void BeginTransaction()
        {
            _transactionManager.BeginTransaction();
        }

        /// <summary>
        /// Commits the current transaction.
        /// </summary>
        public virtual void CompleteTransaction()
        {
            _transactionManager.CompleteTransaction();
            
            // Disposing after the commit ends the scope. A reader opened inside the scope should
            // already be consumed before this point.
            if (_transactionManager is IDisposable)
                ( (IDisposable) _transactionManager).Dispose();
        }

        /// <summary>
        /// Converts a data reader into a single data-table.
        /// </summary>
        /// <param name="reader">The reader object.</param>
        /// <param name="tableName">The name of the data-table.</param>
        /// <returns>A new <see cref="System.Data.DataTable"/> instance.</returns>
        public DataTable BuildTable(IDataReader reader, string tableName)
        {
            DataTable table = new DataTable(tableName);

            // Whether the load succeeds or fails, the reader is closed in finally. The caller's
            // using block then disposes a reader that is already closed.
            try
            {
                //begin new table fill
                table.BeginLoadData();

                //Load tabledata into reader
                table.Load(reader);

                //End load
                table.EndLoadData();

            }
            catch (Exception ex)
            {
                // Load failures are logged here as Critical before being rethrown as a
                // DataInterfaceException that carries the command text and its parameter values.
                DataInterfaceException exception = GetException(ex);
                LogManager.LogError(exception, Severities.Critical);
                throw exception;
            }
            finally
            {
                reader.Close();
            }

            return table;
        }

        /// <summary>
        /// Builds a <see cref="DataSet"/> object from a given <see cref="IDataReader"/> object.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="datasetName">The name of the dataset.</param>
        /// <param name="tables">An array of strings containing the table names in the order that they are being returned.</param>
        /// <returns>A new <see cref="DataSet"/> instance.</returns>
        public DataSet BuildSet(IDataReader reader, string datasetName, string[] tables)
        {
            DataSet set = new DataSet(datasetName);

            try
            {
                // Tables are named in result order. With OverwriteChanges, rows already loaded
                // with matching keys take the incoming values.
                set.Load(reader, LoadOption.OverwriteChanges, tables);
            }
            catch (Exception ex)
            {
                DataInterfaceException exception = GetException(ex);
                LogManager.LogError(exception, Severities.Critical);
                throw exception;
            }
            finally
            {
                reader.Close();
            }

            return set;
        }

        /// <summary>
        /// Gets the <see cref="DataSet"/> result for the command.
        /// </summary>
        /// <returns>A new <see cref="DataSet"/> object</returns>
        public virtual DataSet GetDataSet(IDbConnection connection, string datasetName, string[] tables)
        {
            // The connection is closed whether or not BuildSet throws.
            using (IDataReader reader = ExecuteCommand(connection, false, c => c.ExecuteReader()))
            {
                DataSet set = Load(connection, false, () => BuildSet(reader, datasetName, tables));
                
                connection.Close();
                return set;
            }

           
        }

        /// <summary>
        /// Gets the <see cref="DataTable"/> result for the command.
        /// </summary>
        /// <returns>The new <see cref="Datatable"/> object</returns>
        public virtual DataTable GetDataTable(IDbConnection connection, string tableName)
        {
            using (IDataReader reader = ExecuteCommand(connection, false, c => c.ExecuteReader()))
            {            
                DataTable table = Load(connection, false, () => BuildTable(reader, tableName));
                connection.Close();
                return table;
            }
        }
       
        /// <summary>
        /// Gets a single scalar result from the database call.
        /// </summary>
        /// <returns>A generic object.</returns>
        public virtual object GetScalar(IDbConnection connection)
        {
            // For scalar and non-query calls the commit already happened inside ExecuteCommand,
            // because T is not IDataReader.
            object retValue = ExecuteCommand<object>(connection, false, c => c.ExecuteScalar());
            connection.Close();
            return retValue;
        }

        /// <summary>
        /// Executes a database call that does not return a value.
        /// </summary>
        /// <param name="useTransactionScope">if set to <c>true</c> the command will start a new transaction.</param>
        /// <returns>Int32 value indicating the number of rows affected.</returns>
        public virtual int Execute(IDbConnection connection, bool useTransactionScope)
        {
            int retValue = this.ExecuteCommand(connection, useTransactionScope, c => c.ExecuteNonQuery());
            connection.Close();
            return retValue;
        }

        /// <summary>
        /// Executes a database call that returns a single datatable result.
        /// </summary>
        /// <param name="connection">The database connection to execute the query with.</param>
        /// <param name="useTransactionScope">true if the execution should use a transaction scope; otherwise false.</param>
        /// <returns>A <see cref="DataTable"/> instance constructed from the query results.</returns>
        public virtual DataTable ExecuteWithTableResult(IDbConnection connection, bool useTransactionScope, string tableName)
        {
            using (IDataReader reader = ExecuteCommand(connection, useTransactionScope, c => c.ExecuteReader()))
            {
                DataTable table = Load(connection, useTransactionScope, () => BuildTable(reader, tableName));

                // Reader results skip the commit inside ExecuteCommand. The commit is done here,
                // after the reader has been fully loaded and closed.
                if (useTransactionScope)
                    CompleteTransaction();

                connection.Close();
                return table;
            }
        }

        /// <summary>
        /// Executes a database call that returns a single dataset result.
        /// </summary>
        /// <param name="connection">The database connection to execute the query with.</param>
        /// <param name="useTransactionScope">true if the execution should use a transaction scope; otherwise false.</param>
        /// <returns>A <see cref="DataSet"/> instance constructed from the query results.</returns>
        public virtual DataSet ExecuteWithSetResult(IDbConnection connection, bool useTransactionScope, string datasetName, string[] tables)
        {
            using (IDataReader reader = ExecuteCommand(connection, useTransactionScope, c => c.ExecuteReader()))
            {
                DataSet set = Load(connection, useTransactionScope, () => BuildSet(reader, datasetName, tables));

                if (useTransactionScope)
                    CompleteTransaction();

                connection.Close();
                return set;
            }
        }

        /// <summary>
        /// Executes a command in the generic format.
        /// </summary>
        /// <typeparam name="T">The expected return type</typeparam>
        /// <param name="connection">The connection to execute the command with.</param>
        /// <param name="useTransactionScope">If set to <c>true</c> use transaction scope.</param>
        /// <param name="commandWrapper">The lambda to wrap the command execution.</param>
        /// <returns>A new instance of type <typeparam name="T"/>.</returns>
        public virtual T ExecuteCommand<T>(IDbConnection connection, bool useTransactionScope, Func<IDbCommand, T> commandWrapper)
        {
            if (useTransactionScope)
                BeginTransaction();

            try
            {
                _command.Connection = connection;

                // An already-open connection is reused as it is. A closed one is opened here and
                // then closed by the calling method.
                if (connection.State != ConnectionState.Open) connection.Open();

                var retValue = commandWrapper(_command);

                //if the execution is complete and it was started as a scoped transaction, commit the transaction
                if (useTransactionScope && !typeof(T).Equals(typeof(IDataReader)))
                    CompleteTransaction();

                return retValue;
            }
            catch (DbException dbex)
            {
                if (useTransactionScope)
                    AbortTransaction();

                connection.Close();

                // Provider error code 14 is mapped to a ConcurrencyException. The exception
                // message is stored as its Table value.
                if (_provider.GetErrorCodeFromDbException(dbex) == 14)
                {
                    throw new ConcurrencyException().FailedToUpdate(dbex.Message);
                }
                else
                {
                    throw GetException(dbex);
                }
            }
            catch (Exception e)
            {
                DataInterfaceException exception = GetException(e);

                if (useTransactionScope)
                    AbortTransaction();

                connection.Close();
                throw exception;
            }
        }

        /// <summary>
        /// Builds a result from an executed reader; a failed build aborts the transaction and closes the
        /// connection, as a failed command does.
        /// </summary>
        private T Load<T>(IDbConnection connection, bool useTransactionScope, Func<T> build)
        {
            try
            {
                return build();
            }
            catch
            {
                if (useTransactionScope)
                    AbortTransaction();

                connection.Close();
                throw;
            }
        }

        /// <summary>
        /// Parses an exception object and returns a <see cref="DataInterfaceException"/> 
        /// containing detailed information.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <returns>A new <see cref="DataInterfaceException"/> instance</returns>
        public DataInterfaceException GetException(Exception ex)
        {
            // Parameter values appear in the message verbatim, so anything sensitive passed as a
            // parameter ends up in the exception text and the logs.
            string paramString = "No parameters provided.";

            if (_command.Parameters.Count > 0)
            {
                DelimitedBuilder builder = new DelimitedBuilder(",");
                
                foreach (IDbDataParameter p in _command.Parameters)
                    builder.AppendFormat("{0} = [{1}]", p.ParameterName, p.Value == DBNull.Value ? "DBNull" : p.Value);

                paramString = builder.ToString();
            }

            return new DataInterfaceException(ex, string.Format("An error occurred trying to execute the command {0}. Parameters supplied: {1}", _command.CommandText, paramString));
        }

        /// <summary>
        /// Sets the command parameters
        /// </summary>
        /// <param name="parameters">The output parameter.</param>
        public virtual void SetParameters(IEnumerable<IDbDataParameter> parameters)
        {
            // Existing parameters are cleared first, so this call replaces them instead of
            // appending.
            _command.Parameters.Clear();
            AddParameters(parameters);
        }

        /// <summary>
        /// Sets the command parameters.
        /// </summary>
        /// <param name="parameters">An IEnumberable of DbDataParameters</param>
        public virtual void SetParameters(Dictionary<string, object> parameters)
        {
            _command.Parameters.Clear();
            foreach (KeyValuePair<string, object> kvp in parameters)
            {
                // Every parameter is created as InputOutput, whatever its use in the command.
                _command.Parameters.Add(_provider.GetParameter(kvp.Key, kvp.Value, ParameterDirection.InputOutput));
            }
        }

        /// <summary>
        /// Sets the command parameters with an ordered, weakly-typed array of values.
        /// </summary>
        /// <param name="values">An array of object values where the array is equal to the number of pre-registered command parameters. </param>
        public virtual void SetParameters(object[] values)
        {
            // A null or empty array leaves the current values untouched instead of failing.
            if (values == null || values.Length == 0)
                return;

            if (_command.Parameters.Count == 0)
                throw new DataInterfaceException("You cannot supply an object[] to populate parameters unless you provide parameters during initialization.");

            if (_command.Parameters.Count != values.Length)
                throw new DataInterfaceException(string.Format("Parameters supplied ({0}) for call {1} do not match the number of registered parameters for this command ({2})",
                    values.Length, _command.CommandText, _command.Parameters.Count));

            int i = 0;
            // Values are assigned by position, in the order the parameters were registered, not by
            // name.
            foreach (IDbDataParameter param in _command.Parameters)
            {
                param.Value = values[i];
                i++;
            }
        }

        #endregion
    }
}
