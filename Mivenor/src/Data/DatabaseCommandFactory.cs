/*
 * Wraps provider commands in DatabaseCommand objects, built either from text or from a native
 * IDbCommand, optionally with parameters and a command timeout. Parameter metadata rows pass
 * through GetParameters, which turns each row into a provider parameter without a value;
 * DataInterface uses it to register stored procedures.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Mivenor.Data
{
    /// <summary>
    /// Creates <see cref="DatabaseCommand"/>s. The DataTable and DataRow overloads read parameters from rows laid
    /// out as the provider's GetParamsFor...Command returns them (PARAMETER_NAME, DATA_TYPE, PARAMETER_MODE).
    /// </summary>
    public class DatabaseCommandFactory : IDatabaseCommandFactory
    {
        /// <summary>
        /// Maps PARAMETER_MODE values to directions; the lookup upper-cases the mode first, and any
        /// other mode throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, ParameterDirection> _directions = new Dictionary<string, ParameterDirection>
        {
            {"IN", ParameterDirection.Input}, {"OUT", ParameterDirection.Output}, {"INOUT", ParameterDirection.InputOutput}
        };

        public IDatabaseCommand GetCommand(string commandText, IDatabaseProvider provider)
        {
            return new DatabaseCommand(commandText, provider);
        }

        public IDatabaseCommand GetCommand(string commandText, IDatabaseProvider provider, int timeout, IEnumerable<IDbDataParameter> parameters)
        {
            var command = provider.GetCommand(commandText);
            // The timeout is set on the native command before wrapping, in seconds, as
            // IDbCommand's CommandTimeout defines it.
            command.CommandTimeout = timeout;
            return new DatabaseCommand(command, provider, parameters);
        }

        public IDatabaseCommand GetCommand(string commandText, IDatabaseProvider provider, int timeout, DataTable parameters)
        {
            // Select() with no filter returns every row in table order, and each row becomes one
            // parameter.
            return GetCommand(commandText, provider, timeout, parameters.Select());
        }

        public IDatabaseCommand GetCommand(IDbCommand command, IDatabaseProvider provider)
        {
            return new DatabaseCommand(command, provider);
        }

        public IDatabaseCommand GetCommand(IDbCommand command, IDatabaseProvider provider, IEnumerable<IDbDataParameter> parameters)
        {
            return new DatabaseCommand(command, provider, parameters);
        }

        public IDatabaseCommand GetCommand(string commandText, IDatabaseProvider provider, int timeout, DataRow[] rows)
        {
            return GetCommand(commandText, provider, timeout, GetParameters(provider, rows));
        }

        /// <summary>
        /// Builds valueless parameters from parameter metadata rows.
        /// </summary>
        internal static IEnumerable<IDbDataParameter> GetParameters(IDatabaseProvider provider, IEnumerable<DataRow> rows)
        {
            // ToList runs the conversion at once, so a bad row fails here rather than later; a row
            // of @Id, int, in becomes an Input parameter of SqlDbType Int named @Id under the SQL
            // Server provider.
            return rows.Select(r => provider.GetParameter((string) r["PARAMETER_NAME"], null, (string) r["DATA_TYPE"],
                _directions[((string) r["PARAMETER_MODE"]).ToUpperInvariant()])).ToList();
        }
    }
}
