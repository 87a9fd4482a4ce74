/*
 * Groups IClause items together with the conjunction that joins the group to whatever precedes it.
 * The IEnumerable constructor sets the conjunctions of the items in place as it adds them, and &
 * wraps two clauses in a new group. Clone copies each item through ICloneable. ToString renders
 * each item with an MSSQL9Visitor. The XML form stores the conjunction and the items in order and
 * reads them back through QueryDeserializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Mivenor.Xml;

namespace Mivenor.Data.Query
{
    /// <summary>
    /// A bracketed group of criteria or nested clauses.
    /// </summary>
    [Serializable]
    public class CriteriaClause : QueryComponent, IClause, ICloneable
    {
        protected List<IClause> _criteria = new List<IClause>();

        public List<IClause> Criteria { get { return _criteria; } }

        public Conjunctions Conjunction { get; set; }

        public IClause And()
        {
            Conjunction = Conjunctions.And;
            return this;
        }

        public IClause Or()
        {
            Conjunction = Conjunctions.Or;
            return this;
        }

        /// <summary>
        /// Both sides in one clause, the right one joined by AND.
        /// </summary>
        public static CriteriaClause operator &(CriteriaClause left, CriteriaClause right)
        {
            // Both operands are changed: right.And() sets right's conjunction, and the constructor
            // then sets left's to None because it is the first item. For example, a & b gives (a,
            // AND b).
            return new CriteriaClause(left, right.And());
        }

        public object Clone()
        {
            // Every item must implement ICloneable or the cast throws. The copies pass through the
            // IEnumerable constructor, so the first copy's conjunction becomes None.
            return new CriteriaClause(_criteria.Select(c => (IClause)((ICloneable)c).Clone())) { Conjunction = Conjunction };
        }

        public override string ToString()
        {
            // Each item gets a new visitor, and the translations are joined by single spaces.
            return string.Join(" ", _criteria.Select(c => new MSSQL9Visitor().Translate(c)));
        }

        public override XElement GetXElementRepresentation()
        {
            return new XElement("clause", new XAttribute("conjunction", Conjunction), _criteria.Select(c => c.GetXElementRepresentation()));
        }

        public override object ParseXElement(XElement element)
        {
            Conjunction = (Conjunctions)Enum.Parse(typeof(Conjunctions), element.GetAttributeValue("conjunction") ?? "None");
            // This replaces the list instead of appending to it, so parsing into a used instance
            // drops its old items.
            _criteria = element.Elements().Select(x => QueryDeserializer.DeserializeAmbiguousChild<IClause>(x)).ToList();
            return this;
        }

        public CriteriaClause()
        {
        }

        public CriteriaClause(XElement element)
        {
            ParseXElement(element);
        }

        public CriteriaClause(params IClause[] criteria)
            : this((IEnumerable<IClause>)criteria)
        {
        }

        /// <summary>
        /// The first item gets no conjunction; a later one without its own is joined by AND.
        /// </summary>
        public CriteriaClause(IEnumerable<IClause> criteria)
        {
            // The conjunctions are set on the passed items themselves. For example, (a Or, b None,
            // c Or) becomes (a None, b And, c Or).
            foreach (var c in criteria)
            {
                if (_criteria.Count == 0) c.Conjunction = Conjunctions.None;
                else if (c.Conjunction == Conjunctions.None) c.Conjunction = Conjunctions.And;
                _criteria.Add(c);
            }
        }
    }
}
