/*
 * Declares how IDatabaseCommand objects are created for an IDatabaseProvider. A command can start
 * from command text or from an existing IDbCommand. Optional extras are a timeout and parameters,
 * given as a parameter collection, a DataTable or an array of DataRow.
 */
using System.Collections.Generic;
using System.Data;

// ReSharper disable CheckNamespace
namespace Mivenor.Data
// ReSharper restore CheckNamespace
{
    public interface IDatabaseCommandFactory
    {
        /// <summary>
        /// The simplest overload takes only text and a provider, with no timeout and no parameters.
        /// </summary>
        IDatabaseCommand GetCommand(string commandText, IDatabaseProvider provider);
        IDatabaseCommand GetCommand(string commandText, IDatabaseProvider provider, int timeout, IEnumerable<IDbDataParameter> parameters);
        IDatabaseCommand GetCommand(string commandText, IDatabaseProvider provider, int timeout, DataTable parameters);
        IDatabaseCommand GetCommand(IDbCommand command, IDatabaseProvider provider);
        IDatabaseCommand GetCommand(IDbCommand command, IDatabaseProvider provider, IEnumerable<IDbDataParameter> parameters);
        IDatabaseCommand GetCommand(string commandText, IDatabaseProvider provider, int timeout, DataRow[] rows);
    }
}
