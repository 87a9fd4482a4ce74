/*
 * Models an insert statement whose rows come either from a list of values or from a select query,
 * with an optional output clause, and converts it to and from XML. The static Query methods and
 * public constructors each set exactly one row source and leave the other null, which decides
 * whether the XML carries a values section or a select element. Output columns are re-owned by
 * INSERTED when built through the first Outputs overload, and the + operator joins the insert with
 * another query object into a list.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Mivenor.Xml;

namespace Mivenor.Data.Query
{
    [Serializable]
    public class Insert : ColumnContainer<InsertColumn>, ITableAction, IHaveOutput
    {
        #region Protected Members
        /// <summary>
        /// The constructors set only one of _selectQuery and _insertValues. Both stay null after
        /// the internal constructor until parsing fills them.
        /// </summary>
        protected Select _selectQuery;
        protected QueryList _insertValues;
        protected Table _into;
        protected Output _output;
        #endregion

        #region Public Members

        #region Accessors

        public Output Output
        {
            get { return _output; }
            set { _output = value; }
        }

        public Insert Outputs(QueryList columnList, string tableVariable)
        {
            // Only Column items are re-owned, since OfType skips other objects, but those objects
            // still become output columns.
            columnList.OfType<Column>().ToList().ForEach((c) => c.OwnedBy("INSERTED"));
            _output = new Output(columnList, Table.Variable(tableVariable));
            return this;
        }

        public Insert Outputs(Output outputClause)
        {
            _output = outputClause;
            return this;
        } 

        public Select SelectQuery { get { return _selectQuery; } }

        public QueryList InsertValues { get { return _insertValues; } }

        public Table Table { get { return _into; } }
        #endregion

        #region Methods

        #region XElement


        /// <summary>
        /// Unlike values, the select query is added as its own element without a wrapper.
        /// ParseXElement therefore looks for a direct child named select and parses that child
        /// whole, so the two only match when the query's element carries that name.
        /// </summary>
        public override XElement GetXElementRepresentation()
        {
            var x = new XElement("insert",
                                 new XElement("table", _into.GetXElementRepresentation()),
                                 new XElement("columns", _columns.GetXElementRepresentation()),
                                 _insertValues != null ? new XElement("values", _insertValues.GetXElementRepresentation()) : null,
                                 _selectQuery != null ? _selectQuery.GetXElementRepresentation() : null
                                 );
            if (_output != null)
                x.Add(_output.GetXElementRepresentation());
            return x;
        }

        /// <summary>
        /// Initializes an object of type Insert from a supplied XML representation.
        /// </summary>
        /// <param name="element">XML element</param>
        /// <returns></returns>
        public override object ParseXElement(XElement element)
        {
            var table = element.Element("table");
            var columns = element.Element("columns");
            var values = element.Element("values");
            var select = element.Element("select");
            var output = element.Element("output");
            _into = table != null ? QueryDeserializer.DeserializeAmbiguousChild<Table>(table.Descendants().First()) : null;
            _columns = columns != null ? QueryDeserializer.DeserializeAmbiguousChild<QueryList>(columns.Descendants().First()) : null;
            _insertValues = values != null ? QueryDeserializer.DeserializeAmbiguousChild<QueryList>(values.Descendants().First()) : null;
            _selectQuery = select != null ? QueryDeserializer.DeserializeAmbiguousChild<Select>(select) : null;
            _output = output != null ? QueryDeserializer.DeserializeAmbiguousChild<Output>(output) : null;
            return this;
        }

        #endregion

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// These two overloads pass a new empty QueryList as the column list.
        /// </summary>
        public static Insert Query(Table table, QueryList values)
        {
            return new Insert(table, new QueryList(), values);
        }

        public static Insert Query(Table table, Select query)
        {
            return new Insert(table, new QueryList(), query);
        }

        public static Insert Query(Table table, QueryList columnList, QueryList values)
        {
            return new Insert(table, columnList, values);
        }

        public static Insert Query(Table table, QueryList columnList, Select query)
        {
            return new Insert(table, columnList, query);
        }

        /// <summary>
        /// Builds a new list holding the insert first and the item second. For example, insert +
        /// select gives a two-item list in that order.
        /// </summary>
        public static QueryList operator +(Insert insert, IQueryObject item)
        {
            return new QueryList().Add(insert).Add(item);
        }

        public Insert(Table table, QueryList columnList, Select query)
        {
            _into = table;
            _columns = columnList;
            _selectQuery = query;
        }

        public Insert(Table table, QueryList columnList, QueryList values)
        {
            _into = table;
            _columns = columnList;
            _insertValues = values;
        }

        /// <summary>
        /// Leaves every member null for ParseXElement to fill.
        /// </summary>
        internal Insert() { }
        #endregion
    }
}
