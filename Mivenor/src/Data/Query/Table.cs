/*
 * A table in a FROM clause together with the tables joined to it, forming a tree. Each joined
 * Table carries its own join type and ON criteria and may have further joins of its own. The
 * static factories set the name and either the variable flag or the join type. The instance
 * methods change this instance and return it for chaining. The XML form nests the joined tables as
 * child table elements after the join criteria and reads them back recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Mivenor.Xml;

namespace Mivenor.Data.Query
{
    /// <summary>
    /// A table, table variable or joined table, with the tables joined to it.
    /// </summary>
    [Serializable]
    public class Table : QueryObject<Table>
    {
        /// <summary>
        /// Starts as an empty SearchCriteria rather than null, so serializing works without a call
        /// to On.
        /// </summary>
        protected SearchCriteria _joinCriteria = new SearchCriteria();
        protected List<Table> _joinedTables = new List<Table>();

        public SearchCriteria JoinCriteria { get { return _joinCriteria; } }
        public List<Table> JoinedTables { get { return _joinedTables; } }
        /// <summary>
        /// Stays None for From and Variable; On turns None into Inner.
        /// </summary>
        public JoinType JoinType { get; protected set; }
        public bool IsVariable { get; protected set; }

        public static Table From(string name)
        {
            return new Table { _name = name };
        }

        public static Table Variable(string name)
        {
            return new Table { _name = name, IsVariable = true };
        }

        public static Table InnerJoin(string name)
        {
            return new Table { _name = name, JoinType = JoinType.Inner };
        }

        public static Table LeftJoin(string name)
        {
            return new Table { _name = name, JoinType = JoinType.Left };
        }

        /// <summary>
        /// A table given join criteria without a join type is inner joined.
        /// </summary>
        public Table On(SearchCriteria criteria)
        {
            _joinCriteria = criteria;
            // For example, From("b").On(c) becomes an inner join, while LeftJoin("b").On(c) stays
            // Left.
            if (JoinType == JoinType.None) JoinType = JoinType.Inner;
            return this;
        }

        /// <summary>
        /// Null means nothing to join.
        /// </summary>
        public Table Join(params Table[] tables)
        {
            // Appends to any joins already added; it does not replace them.
            if (tables != null) _joinedTables.AddRange(tables);
            return this;
        }

        public Table JoinInstruction(JoinType type)
        {
            // Any value is accepted, including None, which a later call to On would change to
            // Inner.
            JoinType = type;
            return this;
        }

        public override XElement GetXElementRepresentation()
        {
            var x = base.GetXElementRepresentation();
            // The attributes are followed by the join criteria and then each joined table, with
            // each table serialized recursively.
            x.Add(new XAttribute("joinType", JoinType),
                  new XAttribute("isVariable", IsVariable),
                  _joinCriteria.GetXElementRepresentation(),
                  _joinedTables.Select(t => t.GetXElementRepresentation()));
            return x;
        }

        public override object ParseXElement(XElement element)
        {
            base.ParseXElement(element);
            // Missing attributes read as None and false.
            JoinType = (JoinType)Enum.Parse(typeof(JoinType), element.GetAttributeValue("joinType") ?? "None");
            IsVariable = bool.Parse(element.GetAttributeValue("isVariable") ?? "false");
            var criteria = element.Element("criteria");
            // Parses into the existing criteria object instead of replacing it.
            if (criteria != null) _joinCriteria.ParseXElement(criteria);
            // Only direct table children are read, each parsed recursively into a new Table and
            // appended to any joins already present.
            _joinedTables.AddRange(element.Elements("table").Select(t => (Table)new Table().ParseXElement(t)));
            return this;
        }
    }
}
