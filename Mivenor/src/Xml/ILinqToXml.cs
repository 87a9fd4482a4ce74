using System.Xml.Linq;

namespace Mivenor.Xml
{
    /// <summary>
    /// An object that writes itself to an XElement and reads itself back from one.
    /// </summary>
    public interface ILinqToXml
    {
        XElement GetXElementRepresentation();
        object ParseXElement(XElement element);
    }
}
