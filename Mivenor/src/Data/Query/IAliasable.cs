/*
 * Declares a read-only Alias and an As method that returns T for a given alias.
 */
namespace Mivenor.Data.Query
{
    public interface IAliasable<T>
    {
        string Alias { get; }
        T As(string alias);
    }
}
