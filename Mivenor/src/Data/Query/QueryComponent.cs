using System;
using System.Xml.Linq;
using Mivenor.Xml;

namespace Mivenor.Data.Query
{
    /// <summary>
    /// Any node of a query tree; it can be translated by a visitor and written to and read from XML.
    /// </summary>
    public interface IQueryObject : ILinqToXml
    {
    }

    /// <summary>
    /// A value node, such as a literal or a raw SQL reference.
    /// </summary>
    public interface IQueryValue : IQueryObject
    {
    }

    /// <summary>
    /// A qualifier of a select, update or delete: where, order, page or group.
    /// </summary>
    public interface IQueryQualifier : IQueryObject
    {
    }

    /// <summary>
    /// Common root of the translatable and serializable query nodes.
    /// </summary>
    [Serializable]
    public abstract class QueryComponent : LinqToXmlSerializable, IQueryObject
    {
    }

    /// <summary>
    /// A named node with an optional owner and alias; the setters change this instance and return it.
    /// </summary>
    [Serializable]
    public abstract class QueryObject<T> : QueryComponent, INamed, IHaveOwner, IAliasable<T> where T : QueryComponent
    {
        protected string _name = "";
        protected string _owner = "";
        protected string _alias = "";

        public string Name { get { return _name; } }
        public string Owner { get { return _owner; } }
        public string Alias { get { return _alias; } }

        public T OwnedBy(string owner)
        {
            _owner = owner;
            return this as T;
        }

        public T As(string alias)
        {
            _alias = alias;
            return this as T;
        }

        /// <summary>
        /// The element is named after the type with a lower-case first letter, e.g. "insertColumn".
        /// </summary>
        public override XElement GetXElementRepresentation()
        {
            return new XElement(char.ToLower(typeof(T).Name[0]) + typeof(T).Name.Substring(1),
                                new XAttribute("name", _name),
                                new XAttribute("owner", _owner),
                                new XAttribute("alias", _alias));
        }

        public override object ParseXElement(XElement element)
        {
            _name = element.GetAttributeValue("name") ?? "";
            _owner = element.GetAttributeValue("owner") ?? "";
            _alias = element.GetAttributeValue("alias") ?? "";
            return this;
        }
    }

    [Serializable]
    public abstract class QueryValue : QueryComponent, IQueryValue
    {
        protected object _value;

        protected QueryValue()
        {
        }

        protected QueryValue(object value)
        {
            _value = value;
        }

        public object Value { get { return _value; } }

        public static Reference Reference(string text)
        {
            return (Reference)text;
        }
    }

    /// <summary>
    /// Raw SQL text written as is, e.g. a parameter name or NULL.
    /// </summary>
    [Serializable]
    public class Reference : QueryValue
    {
        public static explicit operator Reference(string text)
        {
            return new Reference { _value = text };
        }

        public override XElement GetXElementRepresentation()
        {
            return new XElement("reference", _value);
        }

        public override object ParseXElement(XElement element)
        {
            _value = element.Value;
            return this;
        }
    }
}
