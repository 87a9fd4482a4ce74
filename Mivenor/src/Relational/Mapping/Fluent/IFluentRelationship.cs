/*
 * Declares one method that returns an ITargetRelationship.
 */
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Relational.Mapping.Fluent
{
    public interface IFluentRelationship
    {
        ITargetRelationship GetRelationship();
    }
}
