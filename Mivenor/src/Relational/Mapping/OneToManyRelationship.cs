/*
 * Maps a one-to-many relationship in which the subject's properties are tied to the relative's
 * properties by key/value constraints. Each constraint is written to XML as a "constraint" element
 * and read back into the same dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Xml;

namespace Mivenor.Relational.Mapping
{
    /// <summary>
    /// The subject holds many relatives. Each constraint pairs a property of the subject (key) with a
    /// property of the relative (value).
    /// </summary>
    [Serializable]
    public class OneToManyRelationship : TargetRelationship, IRelateOneToMany<string>
    {
        /// <summary>
        /// Keys are subject properties and values are relative properties. Because it is a
        /// dictionary, a subject property can be constrained to only one relative property.
        /// </summary>
        private readonly Dictionary<string, string> _constraints = new Dictionary<string, string>();

        public Dictionary<string, string> Constraints
        {
            get { return _constraints; }
        }

        public OneToManyRelationship()
        {
            // The relationship kind defaults to Child.
            Relationship = Relationship.Child;
        }

        public override XElement GetXElementRepresentation()
        {
            return GetXElementRepresentation("oneToMany",
                Constraints.Select(c => new XElement("constraint", new XAttribute("key", c.Key), new XAttribute("value", c.Value))));
        }

        public override object ParseXElement(XElement element)
        {
            base.ParseXElement(element);
            // The indexer assignment means a repeated key in the XML keeps its last value instead
            // of throwing.
            foreach (var constraint in element.Elements("constraint"))
                Constraints[constraint.GetAttributeValue("key")] = constraint.GetAttributeValue("value");
            return this;
        }
    }
}
