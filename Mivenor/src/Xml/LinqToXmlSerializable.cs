using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace Mivenor.Xml
{
    [System.Serializable]
    public abstract class LinqToXmlSerializable : IXmlSerializable, ILinqToXml
    {
        public abstract XElement GetXElementRepresentation();

        public abstract object ParseXElement(XElement element);

        #region IXmlSerializable

        /// <summary>
        /// No schema is offered; the shape is defined only by the derived class's XElement form.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Only the serializer's current element is read, whose first child is the one WriteXml wrote;
            // the parsed object returned by ParseXElement is discarded, so it must fill this instance.
            ParseXElement(((XElement) XNode.ReadFrom(reader)).Elements().First());
        }

        public void WriteXml(XmlWriter writer)
        {
            // Written raw, so the element string is emitted as is without the writer escaping or
            // checking it.
            writer.WriteRaw(GetXElementRepresentation().ToString());
        }
        #endregion
    }
}
