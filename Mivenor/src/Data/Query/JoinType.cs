/*
 * Lists the join kinds; None comes first, so it is the default value of zero.
 */
namespace Mivenor.Data.Query
{
    public enum JoinType
    {
        None,
        Inner,
        Left,
        Right,
        FullOuter
    }
}
