/*
 * Describes a relationship whose subject and relatives are joined through a link table. It writes
 * itself to XML as a "manyToMany" element with the container nested inside, and reads that element
 * back the same way.
 */
using System;
using System.Xml.Linq;
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Relational.Mapping
{
    /// <summary>
    /// Subject and relative are linked through the rows of a link table, the container.
    /// </summary>
    [Serializable]
    public class ManyToManyRelationship : TargetRelationship, IRelateManyToMany
    {
        public RelationContainer Container { get; set; }

        public ManyToManyRelationship()
        {
            // The relationship kind defaults to Peer, and the container is created here. This lets
            // GetXElementRepresentation serialize a freshly built instance without a null check.
            Relationship = Relationship.Peer;
            Container = new RelationContainer();
        }

        public override XElement GetXElementRepresentation()
        {
            return GetXElementRepresentation("manyToMany", Container.GetXElementRepresentation());
        }

        public override object ParseXElement(XElement element)
        {
            base.ParseXElement(element);
            // Parsing replaces the container with a new one built only from the "container" child,
            // so any pairs set before parsing are dropped.
            Container = (RelationContainer)new RelationContainer().ParseXElement(element.Element("container"));
            return this;
        }
    }
}
