/*
 * Declares a read-only Table that the action applies to.
 */
namespace Mivenor.Data.Query
{
    public interface ITableAction
    {
        Table Table { get; }
    }
}
