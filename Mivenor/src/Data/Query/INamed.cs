/*
 * Declares a read-only Name string.
 */
namespace Mivenor.Data.Query
{
    public interface INamed
    {
        string Name { get; }
    }
}
