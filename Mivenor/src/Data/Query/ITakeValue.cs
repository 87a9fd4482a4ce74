/*
 * Declares a read-only Value held as an IQueryObject.
 */
namespace Mivenor.Data.Query
{
    public interface ITakeValue
    {
        IQueryObject Value { get; }
    }
}
