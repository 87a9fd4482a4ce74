/*
 * Lists the two sides of a relation pair, Subject and Relative.
 */
namespace Mivenor.Relational.Mapping
{      
    public enum RelationPairType
    {
        Subject,
        Relative
    }
}
