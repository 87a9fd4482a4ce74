using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Mivenor.Data.Query
{
    /// <summary>
    /// An ordered list of query nodes: a batch of statements, a column list or a list of values.
    /// </summary>
    [Serializable]
    public class QueryList : List<IQueryObject>, IQueryObject
    {
        public new QueryList Add(IQueryObject item)
        {
            base.Add(item);
            return this;
        }

        public new QueryList AddRange(IEnumerable<IQueryObject> items)
        {
            base.AddRange(items);
            return this;
        }

        /// <summary>
        /// Gives a new list holding the list's items followed by the item.
        /// </summary>
        public static QueryList operator +(QueryList list, IQueryObject item)
        {
            return new QueryList().AddRange(list).Add(item);
        }

        public XElement GetXElementRepresentation()
        {
            return new XElement("list", this.Select(i => i.GetXElementRepresentation()));
        }

        public object ParseXElement(XElement element)
        {
            base.AddRange(element.Elements().Select(x => QueryDeserializer.DeserializeAmbiguousChild<IQueryObject>(x)));
            return this;
        }
    }

    public static class QueryListExtensions
    {
        public static QueryList ToQueryList(this IEnumerable<IQueryObject> source)
        {
            return new QueryList().AddRange(source);
        }
    }
}
