using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Mivenor.Xml;

namespace Mivenor.Relational.Mapping
{
    /// <summary>
    /// A link table. Each pair's Source is a link-table column; a subject pair's Target is a property of
    /// the subject, a relative pair's Target one of the relative. Both lists are read by the same index.
    /// </summary>
    [Serializable]
    public class RelationContainer : ILinqToXml
    {
        public string ContainerName { get; set; }
        public List<RelationPair> SubjectPairs { get; set; }
        public List<RelationPair> RelativePairs { get; set; }

        public RelationContainer()
        {
            SubjectPairs = new List<RelationPair>();
            RelativePairs = new List<RelationPair>();
        }

        public XElement GetXElementRepresentation()
        {
            return new XElement("container", new XAttribute("name", ContainerName),
                SubjectPairs.Concat(RelativePairs).Select(p => p.GetXElementRepresentation()));
        }

        public object ParseXElement(XElement element)
        {
            ContainerName = element.GetAttributeValue("name");
            foreach (var pair in element.Elements().Select(e => (RelationPair)new RelationPair().ParseXElement(e)))
                (pair.PairType == RelationPairType.Subject ? SubjectPairs : RelativePairs).Add(pair);
            return this;
        }
    }
}
