/*
 * Declares a read-only sort direction that uses the SqlClient SortOrder enum.
 */
using System.Data.SqlClient;

namespace Mivenor.Data.Query
{
    public interface IHaveOrder
    {
        SortOrder Order { get; }
    }
}
