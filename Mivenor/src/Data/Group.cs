using System;
using System.Linq;
using System.Xml.Linq;
using Mivenor.Data.Query;

namespace Mivenor.Data
{
    /// <summary>
    /// GROUP BY columns. It lives in Mivenor.Data because MSSQL9Visitor also imports Regex's Group.
    /// </summary>
    [Serializable]
    public class Group : ColumnContainer<Column>, IQueryQualifier
    {
        public override XElement GetXElementRepresentation()
        {
            return new XElement("group", _columns.GetXElementRepresentation());
        }

        public override object ParseXElement(XElement element)
        {
            _columns = QueryDeserializer.DeserializeAmbiguousChild<QueryList>(element.Elements().First());
            return this;
        }
    }
}
