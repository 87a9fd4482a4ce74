using System;
using System.Xml.Linq;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Xml;

namespace Mivenor.Relational.Mapping
{
    /// <summary>
    /// What one-to-many and many-to-many relationships share: the subject (the type whose map declares
    /// the relationship), the relative type and the subject's property that holds the relatives.
    /// </summary>
    [Serializable]
    public abstract class TargetRelationship : ITargetRelationship
    {
        public Relationship Relationship { get; set; }
        public string Relative { get; set; }
        public Type RelativeType { get; set; }
        public string RelativeProperty { get; set; }
        public string Subject { get; set; }
        public Type SubjectType { get; set; }

        public bool IsInverse(ITargetRelationship relationship)
        {
            return relationship.SubjectType == RelativeType && relationship.RelativeType == SubjectType;
        }

        protected XElement GetXElementRepresentation(string name, object content)
        {
            return new XElement(name, new XAttribute("relativeType", RelativeType.AssemblyQualifiedName),
                new XAttribute("relativeProperty", RelativeProperty), content);
        }

        /// <summary>
        /// Reads the relative; SubjectType is set by the map that holds the relationship.
        /// </summary>
        public virtual object ParseXElement(XElement element)
        {
            RelativeType = Type.GetType(element.GetAttributeValue("relativeType"), true);
            RelativeProperty = element.GetAttributeValue("relativeProperty");
            Relative = RelativeType.Name;
            Subject = SubjectType == null ? null : SubjectType.Name;
            return this;
        }

        public abstract XElement GetXElementRepresentation();
    }
}
