/*
 * Lists the path bases None and ExecutableRoot.
 */
namespace Mivenor.Relational.Mapping.Index
{
    public enum StandardPaths
    {
        None,
        ExecutableRoot
    }
}
