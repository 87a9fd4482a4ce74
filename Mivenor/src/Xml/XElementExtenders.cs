using System.Xml.Linq;

namespace Mivenor.Xml
{
    public static class XElementExtenders
    {
        /// <summary>
        /// The attribute's value, or null when the element has no such attribute.
        /// </summary>
        public static string GetAttributeValue(this XElement element, string attributeName)
        {
            var attribute = element.Attribute(attributeName);
            return attribute == null ? null : attribute.Value;
        }

        /// <summary>
        /// The value of the first child element with that name, or null when there is none.
        /// </summary>
        public static string GetChildElementValue(this XElement element, string childName)
        {
            var child = element.Element(childName);
            return child == null ? null : child.Value;
        }
    }
}
