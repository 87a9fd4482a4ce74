/*
 * Represents a less-than criterion in a query tree that round-trips through XML. Writing renames
 * the base element to "less" and appends the right operand, and reading restores that operand
 * after the base class parses its own part.
 */
using System.Xml.Linq;
using System.Linq;
using System;

namespace Mivenor.Data.Query
{
    [Serializable]
    public class Less : Criterion
    {
         protected IQueryObject _value;

         public IQueryObject Than
         {
             // An unset operand reads as a new NullQueryObject each time, while the field itself
             // stays null.
             get { return _value ?? new NullQueryObject(); }    
             internal set { _value = value; }

         }
         
        #region ILinqToXml Members

        public override object ParseXElement(XElement element)
        {
            base.ParseXElement(element);
            // Takes the second child element; the first is the left operand written by the base class.
            _value = QueryDeserializer.DeserializeAmbiguousChild<IQueryObject>(element.Elements().ElementAt(1)); return this;
        }

        public override XElement GetXElementRepresentation()
        {
            XElement representation = base.GetXElementRepresentation();
            representation.Name = "less";
            representation.Add(_value.GetXElementRepresentation());
            return representation;
        }

        #endregion
    }
}
