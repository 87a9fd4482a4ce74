/*
 * Lists the assignment kinds; None is zero, so it is the default value.
 */
namespace Mivenor.Relational.Mapping
{
    public enum AssignmentType
    {
        None,                      
        Simple,
        Append,
        Split,
        Aggregate,
        Conditional,
        Decrement,
        Formula,
    }
}
