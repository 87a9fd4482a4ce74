/*
 * Converts a relation pair's type, target and source to and from one XML element:
 * GetXElementRepresentation names the element by pair type and writes target and source as
 * attributes, while ParseXElement overwrites this instance from such an element and returns it.
 */
using System;
using System.Xml.Linq;

using Mivenor.Xml;

namespace Mivenor.Relational.Mapping
{
    [Serializable]
    public class RelationPair : ILinqToXml
    {
        #region Members

        RelationPairType pairType;
        public RelationPairType PairType { get { return pairType; } set { pairType = value; } }

        string target;
        public string Target { get { return target; } set { target = value; } }

        string source;
        public string Source { get { return source; } set { source = value; } }
        #endregion

        #region ILinqToXml Members

        public XElement GetXElementRepresentation()
        {
            // Subject yields parentAssignment; every other pair type yields childAssignment, which
            // ParseXElement reads back as Relative.
            return new XElement(PairType.Equals(RelationPairType.Subject) ? "parentAssignment" : "childAssignment",
                new XAttribute("target", Target), new XAttribute("source", Source));
        }


        public object ParseXElement(XElement element)
        {
            // Any element name other than parentAssignment reads back as Relative.
            this.PairType = element.Name == "parentAssignment" ? RelationPairType.Subject : RelationPairType.Relative;
            this.Target = element.GetAttributeValue("target");
            this.Source = element.GetAttributeValue("source");
            // Returning the instance itself lets callers use the parsed result directly.
            return this;
        }
        #endregion
    }
}
