/*
 * Declares the database-specific pieces the data layer draws on. These cover commands built from
 * text or from an IQueryObject, connections, parameters and the parameter prefix. They also cover
 * the IParameterize and IQueryVisitor that work on query objects, integer error codes from a
 * DbException, and type declaration strings for CLR types.
 */
using System.Data;
using System.Data.Common;
using Mivenor.Data.Query;

// ReSharper disable CheckNamespace
namespace Mivenor.Data
// ReSharper restore CheckNamespace
{
    public interface IDatabaseProvider
    {
        IDbCommand GetCommand(string commandText);
        IDbCommand GetCommand(IQueryObject query);
        IDbConnection GetConnection(string connectionString);
        IDbConnection GetConnection(IDbConnection connection);
        /// <summary>
        /// Returns commands tied to procedure names, either for one named procedure or with no name
        /// at all.
        /// </summary>
        IDbCommand GetParamsForProcedureCommand(string procedureName);
        IDbCommand GetParamsForAllProceduresCommand();
        IDbDataParameter GetParameter(string name, object value, ParameterDirection direction);
        /// <summary>
        /// The GetParameter overloads differ in how the type is given: not at all, as a
        /// System.Type, or as a type-name string.
        /// </summary>
        IDbDataParameter GetParameter(string name, object value, System.Type target, ParameterDirection direction);
        IDbDataParameter GetParameter(string name, object value, string dbType, ParameterDirection direction);
        IParameterize GetParameterizer();
        IQueryVisitor GetQueryVisitor();
        string ParameterPrefix { get; }
        int GetErrorCodeFromDbException(DbException ex);
        string GetTypeDeclarationFromType(System.Type type);

    }
}
