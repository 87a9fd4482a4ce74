/*
 * Models an update statement, with conversion to and from XML. The base class holds a target
 * table, a list of assignment columns and the qualifiers, and this class adds an optional output
 * clause. Output is set through either Outputs overload, the setter or the last constructor. The
 * XML writer appends it after the table, columns and qualifiers sections only when it is not null.
 */
using System;
using System.Linq;
using Mivenor.Xml;
using System.Xml.Linq;

namespace Mivenor.Data.Query
{
    [Serializable]
    public class Update : QualifiedTableAction<Update, AssignmentColumn>, IHaveOutput
    {
        #region Protected Members
        /// <summary>
        /// Stays null unless set, and then the update has no output section in XML.
        /// </summary>
        protected Output _output;
        #endregion

        #region Accessors

        public Output Output
        {
            get { return _output; }
            set { _output = value; }
        }

        /// <summary>
        /// Re-owns only the Column items of the list by INSERTED, skipping others via OfType. It
        /// then wraps the list with a table variable of the given name as the output clause.
        /// </summary>
        public Update Outputs(QueryList columnList, string tableVariable)
        {
            columnList.OfType<Column>().ToList().ForEach((c) => c.OwnedBy("INSERTED"));
            _output = new Output(columnList, Table.Variable(tableVariable));
            return this;
        }

        /// <summary>
        /// Takes a ready clause as is, with no change of column owners.
        /// </summary>
        public Update Outputs(Output outputClause)
        {
            _output = outputClause;
            return this;
        } 
        #endregion

        #region Overrides

        #region XElement



        public override XElement GetXElementRepresentation()
        {
            var x = new XElement("update",
                                 new XElement("table", _table.GetXElementRepresentation()),
                                 new XElement("columns", _columns.GetXElementRepresentation()),
                                 new XElement("qualifiers", _qualifiers.GetXElementRepresentation())
                                 );
            if (_output != null)
                x.Add(_output.GetXElementRepresentation());
            return x;
        }

        /// <summary>
        /// Initializes an object of type Update from a supplied XML representation.
        /// </summary>
        /// <param name="element">XML element</param>
        /// <returns></returns>
        public override object ParseXElement(XElement element)
        {
            var table = element.Element("table");
            var columns = element.Element("columns");
            var qualifiers = element.Element("qualifiers");
            var output = element.Element("output");
            // Each optional section falls back to null when missing. When present, its first
            // descendant is parsed, except output, which is parsed itself.
            _table = table != null ? QueryDeserializer.DeserializeAmbiguousChild<Table>(table.Descendants().First()) : null;
            _columns = columns != null ? QueryDeserializer.DeserializeAmbiguousChild<QueryList>(columns.Descendants().First()) : null;
            _qualifiers = qualifiers != null ? QueryDeserializer.DeserializeAmbiguousChild<QueryList>(qualifiers.Descendants().First()) : null;
            _output = output != null ? QueryDeserializer.DeserializeAmbiguousChild<Output>(output) : null;
            return this;
        }

        #endregion

        #endregion

        #region Constructors
        /// <summary>
        /// Passes null table and columns so ParseXElement can fill them.
        /// </summary>
        public Update() : base(null, null) {}
        public Update(Table table, QueryList columnList, params IQueryQualifier[] qualifiers) : base(table, columnList, qualifiers) {}
        /// <summary>
        /// Same as the previous constructor, but attaches the output clause at build time.
        /// </summary>
        public Update(Table table, QueryList columnList, Output output, params IQueryQualifier[] qualifiers)
            : base(table, columnList, qualifiers)
        {
            _output = output;
        }
        #endregion
    }
}
