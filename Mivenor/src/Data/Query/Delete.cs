/*
 * Models a delete statement as a query object that converts to and from XML. Table, column list
 * and qualifiers live in the base class. An optional output clause is attached through Outputs or
 * the Output setter; it is written after the other sections only when set, and read back from an
 * output child.
 */
using System;
using System.Linq;
using Mivenor.Xml;
using System.Xml.Linq;

namespace Mivenor.Data.Query
{
    [Serializable]
    public class Delete : QualifiedTableAction<Delete, Column>, IHaveOutput
    {
        /// <summary>
        /// Null until an output clause is attached or parsed, and the XML writer skips it while
        /// null.
        /// </summary>
        protected Output _output;

        #region Accessors
        public Output Output
        {
            get { return _output; }
            set { _output = value; }
        }

        /// <summary>
        /// Changes the caller's list in place: each item is cast to Column and owned by DELETED.
        /// The same list and a table variable of the given name then form the output clause.
        /// </summary>
        public Delete Outputs(QueryList columnList, string tableVariable)
        {
            columnList.ForEach((c) => (c as Column).OwnedBy("DELETED"));
            _output = new Output(columnList, Table.Variable(tableVariable));
            return this;
        }
        #endregion

        #region Methods
        public override XElement GetXElementRepresentation()
        {
            var x = new XElement("delete",
                                 new XElement("table", _table.GetXElementRepresentation()),
                                 new XElement("columns", _columns.GetXElementRepresentation()),
                                 new XElement("qualifiers", _qualifiers.GetXElementRepresentation())
                                 );
            if (_output != null)
                x.Add(_output.GetXElementRepresentation());
            return x;
        }

        public override object ParseXElement(XElement element)
        {
            var table = element.Element("table");
            var columns = element.Element("columns");
            var qualifiers = element.Element("qualifiers");
            var output = element.Element("output");
            // Each section is optional. A missing element leaves that member null, and a present
            // one uses its first descendant (the output element is parsed itself).
            _table = table != null ? QueryDeserializer.DeserializeAmbiguousChild<Table>(table.Descendants().First()) : null;
            _columns = columns != null ? QueryDeserializer.DeserializeAmbiguousChild<QueryList>(columns.Descendants().First()) : null;
            _qualifiers = qualifiers != null ? QueryDeserializer.DeserializeAmbiguousChild<QueryList>(qualifiers.Descendants().First()) : null;
            _output = output != null ? QueryDeserializer.DeserializeAmbiguousChild<Output>(output) : null;
            return this;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The first constructor leaves every member for ParseXElement to fill. The second passes
        /// null for columns, so only table and qualifiers are set.
        /// </summary>
        public Delete() : base(null, null) {}
        public Delete(Table table, params IQueryQualifier[] qualifiers) : base(table, null, qualifiers) {}
        #endregion
    }
}
