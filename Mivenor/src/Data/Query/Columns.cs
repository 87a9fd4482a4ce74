/*
 * Column node types of the query tree. BaseColumn<T> builds a typed column from a name, using the
 * parameterless constructor that the new() constraint requires. The subclasses differ by role: a
 * plain column, an insert column, a schema column of a table variable and a sort column.
 * SchemaColumn and OrderColumn add their own attributes to the XML written by QueryObject and read
 * them back after the base has parsed name, owner and alias.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml.Linq;
using Mivenor.Xml;

namespace Mivenor.Data.Query
{
    [Serializable]
    public abstract class BaseColumn<T> : QueryObject<T> where T : BaseColumn<T>, new()
    {
        protected BaseColumn()
        {
        }

        protected BaseColumn(string name)
        {
            _name = name;
        }

        public bool PrimaryKey { get; set; }

        public static T Named(string name)
        {
            // The name is set straight on the field of a fresh instance, so each call returns a
            // new column.
            var column = new T();
            column._name = name;
            return column;
        }

        public static T Column(string name)
        {
            return Named(name);
        }
    }

    [Serializable]
    public class Column : BaseColumn<Column>
    {
    }

    [Serializable]
    public class InsertColumn : BaseColumn<InsertColumn>
    {
    }

    /// <summary>
    /// A column definition of a table variable.
    /// </summary>
    [Serializable]
    public class SchemaColumn : BaseColumn<SchemaColumn>, ITypeDefinition
    {
        protected System.Type _columnType;
        protected List<object> _typeSpecification = new List<object>();

        public SchemaColumn Type(System.Type type)
        {
            _columnType = type;
            return this;
        }

        public System.Type ColumnType { get { return _columnType; } }

        public List<object> TypeSpecification { get { return _typeSpecification; } }

        public bool Identity { get; set; }

        public override XElement GetXElementRepresentation()
        {
            var x = base.GetXElementRepresentation();
            // Type must have been called first, because a null _columnType throws here. The type
            // is stored by its assembly-qualified name so that System.Type.GetType can load it
            // again in ParseXElement.
            x.Add(new XAttribute("type", _columnType.AssemblyQualifiedName),
                  new XAttribute("identity", Identity),
                  new XAttribute("primaryKey", PrimaryKey));
            return x;
        }

        public override object ParseXElement(XElement element)
        {
            base.ParseXElement(element);
            // Type.GetType returns null for a name it cannot load, which leaves ColumnType null.
            _columnType = System.Type.GetType(element.GetAttributeValue("type"));
            // A missing attribute reads as false; bool.Parse also accepts the "True" and "False"
            // text that the writer produces.
            Identity = bool.Parse(element.GetAttributeValue("identity") ?? "false");
            PrimaryKey = bool.Parse(element.GetAttributeValue("primaryKey") ?? "false");
            return this;
        }
    }

    [Serializable]
    public class OrderColumn : BaseColumn<OrderColumn>, IHaveOrder
    {
        /// <summary>
        /// Only code in this assembly can set it, as Order does when it appends a column.
        /// </summary>
        public SortOrder Order { get; internal set; }

        public override XElement GetXElementRepresentation()
        {
            var x = base.GetXElementRepresentation();
            x.Add(new XAttribute("order", Order));
            return x;
        }

        public override object ParseXElement(XElement element)
        {
            base.ParseXElement(element);
            // A missing attribute reads as Unspecified. The written value is the SortOrder member
            // name, which Enum.Parse reads back.
            Order = (SortOrder)Enum.Parse(typeof(SortOrder), element.GetAttributeValue("order") ?? "Unspecified");
            return this;
        }
    }
}
