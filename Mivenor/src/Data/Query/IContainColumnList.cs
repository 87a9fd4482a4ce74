/*
 * Declares a read-only QueryList named ColumnList.
 */
namespace Mivenor.Data.Query
{
    public interface IContainColumnList<C>
    {
        QueryList ColumnList { get; }
    }
}
