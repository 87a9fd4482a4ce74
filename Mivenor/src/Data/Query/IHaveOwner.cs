/*
 * Declares a read-only Owner string.
 */
namespace Mivenor.Data.Query
{
    public interface IHaveOwner
    {   
        string Owner { get; }
    }
}
