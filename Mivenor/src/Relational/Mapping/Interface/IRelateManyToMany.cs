/*
 * Declares a target relationship that also carries a RelationContainer.
 */
using Mivenor.Xml;

namespace Mivenor.Relational.Mapping.Interface
{
    public interface IRelateManyToMany : ITargetRelationship, ILinqToXml
    {
        RelationContainer Container { get; set; }
    }
}
