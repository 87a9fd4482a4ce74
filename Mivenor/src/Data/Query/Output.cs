/*
 * Pairs a list of columns with a target table to form the output clause that insert, update and
 * delete statements attach. Converts it to and from XML as an output element holding a table
 * section and a columns section.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Mivenor.Xml;

namespace Mivenor.Data.Query
{
    [Serializable]
    public class Output : ColumnContainer<Column>, ITableAction
    {
        protected Table _table;

        public Table Table { get { return _table;} }

        #region Overrides
        public override XElement GetXElementRepresentation()
        {
            return new XElement(
                "output",
                new XElement("table", _table.GetXElementRepresentation()),
                new XElement("columns", _columns.GetXElementRepresentation())
                );
        }

        /// <summary>
        /// Initializes an object of type Output from a supplied XML representation.
        /// </summary>
        /// <param name="element">XML element</param>
        /// <returns></returns>
        public override object ParseXElement(XElement element)
        {
            var table = element.Element("table");
            var columns = element.Element("columns");
            // A missing section leaves its member null. A present one is parsed from its first
            // descendant, and First throws if that section is empty.
            _table = table != null ? QueryDeserializer.DeserializeAmbiguousChild<Table>(table.Descendants().First()) : null;
            _columns = columns != null ? QueryDeserializer.DeserializeAmbiguousChild<QueryList>(columns.Descendants().First()) : null;

            return this;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves both members null until ParseXElement runs.
        /// </summary>
        internal Output() { }

        public Output(QueryList columnList, Table table)
        {
            _table = table;
            _columns = columnList;
        }
        #endregion
    }
}
