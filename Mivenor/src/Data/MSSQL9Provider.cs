/*
 * Supplies the SQL Server objects the data layer asks for: SqlCommand and SqlConnection,
 * SqlParameter built from a value, a T-SQL type name or a CLR type, metadata queries for stored
 * procedure parameters, and the visitor and parameterizer for query objects.
 * GetCommand(IQueryObject) translates a query with a new MSSQL9Visitor and wraps the resulting
 * text in a command. A CLR type goes to a T-SQL declaration, loses any size, and is parsed as a
 * SqlDbType. A null value becomes DBNull.Value in every parameter built here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Mivenor.Data.Query;

namespace Mivenor.Data
{
    /// <summary>
    /// SQL Server 2005/2008 provider over System.Data.SqlClient.
    /// </summary>
    public class MSSQL9Provider : IDatabaseProvider
    {
        /// <summary>
        /// T-SQL declarations for the CLR types the mapped members use.
        /// </summary>
        private static readonly Dictionary<Type, string> _declarations = new Dictionary<Type, string>
        {
            {typeof(bool), "bit"}, {typeof(byte), "tinyint"}, {typeof(short), "smallint"}, {typeof(int), "int"},
            {typeof(long), "bigint"}, {typeof(float), "real"}, {typeof(double), "float"}, {typeof(decimal), "decimal(18,4)"},
            {typeof(char), "nchar(1)"}, {typeof(string), "nvarchar(max)"}, {typeof(DateTime), "datetime"},
            {typeof(Guid), "uniqueidentifier"}, {typeof(byte[]), "varbinary(max)"}
        };

        /// <summary>
        /// Virtual, so a derived provider can return another command type; the query and metadata
        /// commands are all built through it.
        /// </summary>
        public virtual IDbCommand GetCommand(string commandText)
        {
            return new SqlCommand(commandText);
        }

        public IDbCommand GetCommand(IQueryObject query)
        {
            return GetCommand(GetQueryVisitor().Translate(query));
        }

        public virtual IDbConnection GetConnection(string connectionString)
        {
            return new SqlConnection(connectionString);
        }

        public IDbConnection GetConnection(IDbConnection connection)
        {
            // Builds a new connection from the other one's connection string instead of sharing
            // it.
            return GetConnection(connection.ConnectionString);
        }

        /// <summary>
        /// Rows of SPECIFIC_NAME, PARAMETER_NAME, DATA_TYPE and PARAMETER_MODE in parameter order.
        /// </summary>
        public IDbCommand GetParamsForProcedureCommand(string procedureName)
        {
            // The procedure name goes in as a parameter instead of being spliced into the text.
            var command = GetCommand("SELECT SPECIFIC_NAME, PARAMETER_NAME, DATA_TYPE, PARAMETER_MODE FROM INFORMATION_SCHEMA.PARAMETERS WHERE SPECIFIC_NAME = @procedureName ORDER BY ORDINAL_POSITION");
            // This overload has no type, so SqlParameter infers the type from the string value.
            command.Parameters.Add(GetParameter("@procedureName", procedureName, ParameterDirection.Input));
            return command;
        }

        public IDbCommand GetParamsForAllProceduresCommand()
        {
            // Sorted by SPECIFIC_NAME, then by position, so the grouping in AddAllProcedures sees
            // each procedure's parameters in call order.
            return GetCommand("SELECT SPECIFIC_NAME, PARAMETER_NAME, DATA_TYPE, PARAMETER_MODE FROM INFORMATION_SCHEMA.PARAMETERS ORDER BY SPECIFIC_NAME, ORDINAL_POSITION");
        }

        public IDbDataParameter GetParameter(string name, object value, ParameterDirection direction)
        {
            return new SqlParameter(name, value ?? DBNull.Value) { Direction = direction };
        }

        public IDbDataParameter GetParameter(string name, object value, Type target, ParameterDirection direction)
        {
            // The size is stripped before parsing: decimal(18,4) becomes decimal and nvarchar(max)
            // becomes nvarchar, each a SqlDbType name. A type missing from _declarations throws
            // KeyNotFoundException.
            return GetParameter(name, value, Regex.Replace(GetTypeDeclarationFromType(target), @"\(.*\)", ""), direction);
        }

        /// <summary>
        /// dbType is a T-SQL type name such as int or nvarchar; numeric is SqlDbType's Decimal.
        /// </summary>
        public IDbDataParameter GetParameter(string name, object value, string dbType, ParameterDirection direction)
        {
            // Enum.Parse ignores case, so names such as nvarchar or datetime match their SqlDbType
            // members; a name with no member, such as one that still carries a size, throws
            // ArgumentException.
            return new SqlParameter(name, (SqlDbType) Enum.Parse(typeof(SqlDbType), Regex.Replace(dbType, "^numeric$", "Decimal", RegexOptions.IgnoreCase), true)) { Value = value ?? DBNull.Value, Direction = direction };
        }

        /// <summary>
        /// A new parameterizer per call, since one collects the parameters of a single query.
        /// </summary>
        public IParameterize GetParameterizer()
        {
            return new Parameterizer();
        }

        public IQueryVisitor GetQueryVisitor()
        {
            return new MSSQL9Visitor();
        }

        public string ParameterPrefix
        {
            get { return "@"; }
        }

        /// <summary>
        /// The state of the error, which is what RAISERROR(message, severity, state) sets.
        /// </summary>
        public virtual int GetErrorCodeFromDbException(DbException ex)
        {
            var sqlException = ex as SqlException;
            // Exceptions from other providers give 0.
            return sqlException == null ? 0 : sqlException.State;
        }

        public string GetTypeDeclarationFromType(Type type)
        {
            // int? declares as int, and an enum as its underlying type, so an enum over byte
            // declares tinyint.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum) type = Enum.GetUnderlyingType(type);
            return _declarations[type];
        }
    }
}
