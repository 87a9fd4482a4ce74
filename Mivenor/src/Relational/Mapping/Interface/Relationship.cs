/*
 * Lists the relationship kinds Child, Parent, Pair and Peer that ITargetRelationship carries.
 */
namespace Mivenor.Relational.Mapping.Interface
{
    public enum Relationship
    {
        Child,
        Parent,
        Pair,    
        Peer
    }
}
