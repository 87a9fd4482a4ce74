/*
 * Builds select statements and the pieces that qualify them. A Select reads from either a Table or
 * a derived Select, keeps its columns and qualifiers as QueryLists, and may carry a Top. Page and
 * Order are qualifiers; Order's fluent methods append OrderColumns that carry their sort
 * direction, and Page takes a size first and then an index. Each type writes itself to XML and
 * reads the same shape back, with child nodes built through QueryDeserializer.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Mivenor.Xml;

namespace Mivenor.Data.Query
{
    /// <summary>
    /// A select from a table, or from a derived select, with columns, qualifiers and an optional top.
    /// </summary>
    [Serializable]
    public class Select : QueryComponent, IAliasable<Select>, ITableAction, IAcceptQualifiers
    {
        protected Table _table;
        protected Select _derivedQuery;
        protected QueryList _columns = new QueryList();
        protected QueryList _qualifiers = new QueryList();
        protected string _alias = "";

        public Table Table { get { return _table; } }
        public IQueryObject DerivedQuery { get { return _derivedQuery; } }
        public QueryList ColumnList { get { return _columns; } }
        public QueryList Qualifiers { get { return _qualifiers; } }
        public Top TopClause { get; set; }
        public string Alias { get { return _alias; } }

        public Select As(string alias)
        {
            _alias = alias;
            return this;
        }

        public static Select Query(Table table, QueryList columns)
        {
            return new Select(table, columns);
        }

        public static Select Query(Table table, params IQueryObject[] columns)
        {
            return new Select(table, columns.ToQueryList());
        }

        public override XElement GetXElementRepresentation()
        {
            // A null table, derived query or top passes null content, which XElement skips, so
            // those elements appear only when set. Columns and qualifiers are always written, each
            // wrapping its list element.
            return new XElement("select",
                                new XAttribute("alias", _alias),
                                _table != null ? new XElement("table", _table.GetXElementRepresentation()) : null,
                                _derivedQuery != null ? new XElement("derived", _derivedQuery.GetXElementRepresentation()) : null,
                                TopClause != null ? TopClause.GetXElementRepresentation() : null,
                                new XElement("columns", _columns.GetXElementRepresentation()),
                                new XElement("qualifiers", _qualifiers.GetXElementRepresentation()));
        }

        public override object ParseXElement(XElement element)
        {
            var table = element.Element("table");
            var derived = element.Element("derived");
            var top = element.Element("top");
            _alias = element.GetAttributeValue("alias") ?? "";
            // The table and derived wrappers each hold one child element; First throws if a
            // wrapper is empty.
            _table = table != null ? QueryDeserializer.DeserializeAmbiguousChild<Table>(table.Elements().First()) : null;
            _derivedQuery = derived != null ? QueryDeserializer.DeserializeAmbiguousChild<Select>(derived.Elements().First()) : null;
            // The top element itself goes to the deserializer, unlike table and derived, because
            // Top writes its own top element straight into select without a wrapper.
            TopClause = top != null ? QueryDeserializer.DeserializeAmbiguousChild<Top>(top) : null;
            // Both columns and qualifiers must be present; the writer always emits them, and a
            // missing one makes Element return null so the Elements call throws.
            _columns = QueryDeserializer.DeserializeAmbiguousChild<QueryList>(element.Element("columns").Elements().First());
            _qualifiers = QueryDeserializer.DeserializeAmbiguousChild<QueryList>(element.Element("qualifiers").Elements().First());
            return this;
        }

        public Select()
        {
        }

        /// <summary>
        /// The column list is kept as given, not copied, and may stay null here. The qualifiers
        /// array must not be null, or AddRange throws.
        /// </summary>
        public Select(Table table, QueryList columnList, params IQueryQualifier[] qualifiers)
        {
            _table = table;
            _columns = columnList;
            _qualifiers.AddRange(qualifiers);
        }

        public Select(Select derivedQuery, QueryList columnList, params IQueryQualifier[] qualifiers)
            : this((Table)null, columnList, qualifiers)
        {
            _derivedQuery = derivedQuery;
        }
    }

    /// <summary>
    /// TOP (count) of a select.
    /// </summary>
    [Serializable]
    public class Top : QueryComponent
    {
        /// <summary>
        /// Any query node, such as a literal or a reference. It must be set before
        /// GetXElementRepresentation, which dereferences it.
        /// </summary>
        public IQueryObject Count { get; set; }

        public override XElement GetXElementRepresentation()
        {
            return new XElement("top", Count.GetXElementRepresentation());
        }

        public override object ParseXElement(XElement element)
        {
            Count = QueryDeserializer.DeserializeAmbiguousChild<IQueryObject>(element.Elements().First());
            return this;
        }
    }

    /// <summary>
    /// A one-based page of a select: rows (Index - 1) * Size + 1 to Index * Size.
    /// </summary>
    [Serializable]
    public class Page : QueryComponent, IQueryQualifier
    {
        /// <summary>
        /// One-based; for example, Index 3 with Size 20 covers rows 41 to 60.
        /// </summary>
        public int Index { get; protected set; }
        public int Size { get; protected set; }

        /// <summary>
        /// Sets only the size, so Index stays 0 until PageIndex is called.
        /// </summary>
        public static Page PageSize(int size)
        {
            return new Page { Size = size };
        }

        public Page PageIndex(int index)
        {
            Index = index;
            return this;
        }

        public override XElement GetXElementRepresentation()
        {
            return new XElement("page", new XAttribute("index", Index), new XAttribute("size", Size));
        }

        public override object ParseXElement(XElement element)
        {
            // Both attributes are required, because int.Parse throws on the null that a missing
            // attribute yields.
            Index = int.Parse(element.GetAttributeValue("index"));
            Size = int.Parse(element.GetAttributeValue("size"));
            return this;
        }
    }

    /// <summary>
    /// ORDER BY; each Ascending or Descending call appends a column.
    /// </summary>
    [Serializable]
    public class Order : ColumnContainer<OrderColumn>, IQueryQualifier
    {
        /// <summary>
        /// Starts an empty ORDER BY; the instance methods then append columns in call order.
        /// </summary>
        public static Order By()
        {
            return new Order();
        }

        public Order Ascending(string name)
        {
            // An empty owner matches the default that QueryObject gives an unowned name.
            return Ascending(name, "");
        }

        public Order Ascending(string name, string owner)
        {
            return By(name, owner, System.Data.SqlClient.SortOrder.Ascending);
        }

        public Order Descending(string name)
        {
            return Descending(name, "");
        }

        public Order Descending(string name, string owner)
        {
            return By(name, owner, System.Data.SqlClient.SortOrder.Descending);
        }

        /// <summary>
        /// Differs from the static By() by its parameters. Each call appends a new column, even for
        /// a name that was already added.
        /// </summary>
        protected Order By(string name, string owner, System.Data.SqlClient.SortOrder order)
        {
            var column = OrderColumn.Named(name).OwnedBy(owner);
            column.Order = order;
            _columns.Add(column);
            return this;
        }

        public override XElement GetXElementRepresentation()
        {
            return new XElement("order", _columns.GetXElementRepresentation());
        }

        public override object ParseXElement(XElement element)
        {
            // Replaces the column list with the single list element found inside order.
            _columns = QueryDeserializer.DeserializeAmbiguousChild<QueryList>(element.Elements().First());
            return this;
        }
    }
}
