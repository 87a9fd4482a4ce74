/*
 * Describes a join between a subject source and a relative source, both given by name, with the
 * search criteria that link them. It reads and writes itself as a join element holding an optional
 * criteria child. Equality compares all three parts, while the hash uses only the two names, so
 * joins that differ only in criteria share a hash but are not equal.
 */
using System;
using System.Xml.Linq;
using Mivenor.Data.Query;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Xml;

namespace Mivenor.Relational.Mapping
{
    /// <summary>
    /// Joins the relative source to the subject source on the join criteria.
    /// </summary>
    [Serializable]
    public abstract class BaseJoin : IJoin, IEquatable<BaseJoin>
    {
        public string Subject { get; set; }
        public string Relative { get; set; }
        public SearchCriteria JoinCriteria { get; set; }

        protected BaseJoin()
        {
            // Starting with empty criteria keeps JoinCriteria non-null after construction, which
            // GetXElementRepresentation relies on.
            JoinCriteria = new SearchCriteria();
        }

        public bool Equals(BaseJoin other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Criteria are compared with SearchCriteria's own Equals.
            return Equals(other.Subject, Subject) && Equals(other.Relative, Relative) && Equals(other.JoinCriteria, JoinCriteria);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the two name hashes by multiplying by 397 and XOR-ing; unchecked lets
                // the product wrap instead of throwing. A null name counts as 0.
                return ((Subject != null ? Subject.GetHashCode() : 0) * 397) ^ (Relative != null ? Relative.GetHashCode() : 0);
            }
        }

        #region ILinqToXml Members

        public XElement GetXElementRepresentation()
        {
            // XAttribute throws on a null value, so Subject and Relative must both be set before
            // serializing.
            return new XElement("join", new XAttribute("subject", Subject), new XAttribute("relative", Relative),
                JoinCriteria.GetXElementRepresentation());
        }

        public object ParseXElement(XElement element)
        {
            Subject = element.GetAttributeValue("subject");
            Relative = element.GetAttributeValue("relative");
            // Criteria are reset before parsing, so a join without a criteria element ends with
            // empty criteria rather than keeping earlier ones.
            JoinCriteria = new SearchCriteria();
            var criteria = element.Element("criteria");
            if (criteria != null) JoinCriteria.ParseXElement(criteria);
            return this;
        }

        #endregion
    }
}
