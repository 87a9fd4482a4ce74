/*
 * Holds an ordered list of criteria clauses, combines them with AND or OR, and renders them as
 * query text or XML. And, Or and the single-item constructors reset the first clause's
 * conjunctions so that the rendered text never starts with a dangling operator. GetCriterion
 * flattens nested clauses into plain criteria, while implicit conversions let a Criterion, a
 * CriteriaClause and a SearchCriteria stand in for one another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mivenor.Common;
using Mivenor.Xml;
using System.Xml.Linq;
using System.Xml;
using System.Xml.Schema;

namespace Mivenor.Data.Query
{
    /// <summary>
    /// Represents a list of criteria clauses used to build the query against the database.
    /// </summary>
    /// <remarks>
    /// An instance of <c>SearchCriteria</c> can also be passed to a <see cref="IDataInterface"/>
    /// to perform a query</remarks>
    [Serializable]
    [XmlRoot("criteria")]
    [XmlInclude(typeof(List<object>))]
    [XmlInclude(typeof(CriteriaClause))]
    public class SearchCriteria : List<CriteriaClause>, IXmlSerializable, ICloneable, IDisposable, IQueryObject, ILinqToXml
    {
        #region Public Methods
        /// <summary>
        /// Adds a clause to the instance using the logical and operator.
        /// </summary>
        /// <param name="clause"></param>
        public SearchCriteria And(CriteriaClause clause)
        {
            // The first clause gets no conjunction, and neither does its first inner criterion, so
            // it renders without a leading operator; First() throws if the clause holds no
            // criteria.
            if (Count > 0)
                clause.Conjunction = Conjunctions.And;
            else
            {
                clause.Conjunction = Conjunctions.None;
                clause.Criteria.First().Conjunction = Conjunctions.None;
            }
            Add(clause);
            return this;
        }

        /// <summary>
        /// Ors the with the other criteria.
        /// </summary>
        /// <param name="clause">The clause.</param>
        /// <returns></returns>
        public SearchCriteria Or(CriteriaClause clause)
        {
            // Same rule as And: only clauses added after the first carry the OR conjunction.
            if (Count > 0)
                clause.Conjunction = Conjunctions.Or;
            else
            {
                clause.Conjunction = Conjunctions.None;
                clause.Criteria.First().Conjunction = Conjunctions.None;
            }
            Add(clause);
            return this;
        }
        
        /// <summary>
        /// Walks clauses depth-first and returns their leaf criteria in order, so nested clause
        /// structure and conjunctions are dropped.
        /// </summary>
        public List<Criterion> GetCriterion()
        {
            List<Criterion> criterion = new List<Criterion>();

            // This placeholder exists so the next lambda can capture the variable; the real body
            // is assigned below, and because the closure reads the variable at call time,
            // recursion works.
            Action<CriteriaClause, List<Criterion>> getFromClause = (c, list) =>
                {
                    list.Clear();
                };

            Action<IClause, List<Criterion>> getFromICriterion = (ic, list) =>
                {
                    // A nested clause is recognised only when its runtime type is exactly
                    // CriteriaClause; anything else is cast to Criterion.
                    if (ic.GetType().Equals(typeof(CriteriaClause)))
                        getFromClause((CriteriaClause)ic, list);
                    else
                        list.Add((Criterion)ic);
                };
            
            getFromClause = (c, list) =>
                {
                    c.Criteria.ForEach(ic => getFromICriterion(ic, list));
                };

            this.ForEach(c => getFromClause(c, criterion));
            return criterion;
        }

        /// <summary>
        /// Returns a <see cref="System.String"></see> that represents the current <see cref="System.Object"></see>.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"></see> that represents the current <see cref="System.Object"></see>.
        /// </returns>
        /// <remarks>Used to compose safe SQL when using dynamic SQL</remarks>
        public override string ToString()
        {
            // Clauses are processed in list order. For example, A(None), B(And), C(Or) renders as
            // "A AND (B) OR (C)".
            Queue<CriteriaClause> procQueue = new Queue<CriteriaClause>();
            foreach (CriteriaClause clause in this)
                procQueue.Enqueue(clause);

            DelimitedBuilder sb = new DelimitedBuilder(" ");

            while (procQueue.Count > 0)
            {
                CriteriaClause current = procQueue.Dequeue();
                string p = "";
                // An operator is emitted only once text already exists, so the first clause never
                // gets a prefix, even if its conjunction is set.
                if (current.Conjunction != Conjunctions.None && sb.ToString() != "")
                    p = current.Conjunction == Conjunctions.And ? "AND" : "OR";

                // A later clause whose conjunction is None is appended without an operator or
                // parentheses.
                if (p != "")
                    sb.AppendFormat("{0} ({1})", p, current.ToString());
                else
                    sb.AppendFormat("{0}", current.ToString());
            }

            string rv = sb.ToString();
            // Strips a leading "AND " from the joined text.
            if (rv.StartsWith("AND "))
                rv = rv.Substring(4);

            return rv;
        }
        #endregion
        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Consumes the whole current element, then appends each child "clause" to any clauses
            // already held.
            XElement xe = XElement.Parse(reader.ReadOuterXml());
            AddRange(xe.Elements("clause").Select(x => new CriteriaClause(x)));
        }

        public void WriteXml(XmlWriter writer)
        {
            // Writes only the clause elements; the serializer supplies the "criteria" root
            // declared by XmlRoot.
            this.ForEach(c => c.GetXElementRepresentation().WriteTo(writer));
        }

        #endregion

        #region ILinqToXml Members

        public XElement GetXElementRepresentation()
        {
            return new XElement("criteria", from c in this select c.GetXElementRepresentation());
        }

        public object ParseXElement(XElement element)
        {
            // Appends to the existing contents rather than replacing them, and returns the same
            // instance.
            this.AddRange(element.Elements("clause").Select( x => new CriteriaClause(x)));
            return this;
        }

        #endregion

        #region Operators
        /// <summary>
        /// Implicitly conversion of <see cref="CriteriaClause"/> and <see cref="SearchCriteria"/>.
        /// </summary>
        /// <remarks>
        /// This method is only used as a convenience so we do not need to explicitly cast.
        /// </remarks>
        public static implicit operator SearchCriteria(CriteriaClause clause)
        {
            return new SearchCriteria(clause);
        }

        public static implicit operator CriteriaClause(SearchCriteria criteria)
        {
            // Wraps the existing clause objects themselves, not copies, inside one new clause.
            List<IClause> criteriaList = new List<IClause>();
            criteria.ForEach(c => criteriaList.Add(c));
            return new CriteriaClause(criteriaList);
        }

        public static implicit operator SearchCriteria(Criterion criterion)
        {
            return new SearchCriteria(criterion);
        }
        #endregion

        #region ICloneable Members

        public object Clone()
        {
            SearchCriteria clone = new SearchCriteria();
            // Each clause is cloned, so changes to the copy do not reach this instance's clauses.
            this.ForEach(c => clone.Add((CriteriaClause)c.Clone()));
            return clone;
        }

        #endregion

        #region Constructor
        public SearchCriteria()
        {
        }

        public SearchCriteria(CriteriaClause clause)
        {
            // This constructor mutates the passed clause, clearing its conjunction and that of its
            // first criterion.
            clause.Conjunction = Conjunctions.None;
            clause.Criteria.First().Conjunction = Conjunctions.None;
            Add(clause);
        }

        public SearchCriteria(Criterion criterion)
        {
            // The criterion is cleared of its conjunction and wrapped in a new single-item clause.
            criterion.Conjunction = Conjunctions.None;
            base.Add(new CriteriaClause(criterion));
        }
        #endregion

        public void Dispose()
        {
            // Disposing only empties the list; the instance can still be used afterwards.
            Clear();
        }
    }
}
