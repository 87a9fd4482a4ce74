/*
 * Lists the source map kinds; Undefined is zero, so it is the default value.
 */
namespace Mivenor.Relational.Mapping
{
    public enum SourceMapType
    {
        Undefined,
        Parent,
        Child,
        ManyToMany,
    }
}
