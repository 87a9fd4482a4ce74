using System;
using System.Linq;
using System.Xml.Linq;
using Mivenor.Xml;

namespace Mivenor.Data.Query
{
    /// <summary>
    /// A column paired with the value assigned to it, as used in update assignments.
    /// </summary>
    [Serializable]
    public class AssignmentColumn : BaseColumn<AssignmentColumn>, ITakeValue
    {
        #region Public Members
        /// <summary>
        /// Value associated with assignment.
        /// </summary>
        public IQueryObject Value
        {
            get
            {
                // An unset value reads as a NullQueryObject rather than null, so callers need no
                // null check.
                return _value ?? new NullQueryObject();
            }

            internal set
            {
                _value = value;
            }
        }

        /// <summary>
        /// This allows fluent use, for example new AssignmentColumn("a").Set(v).
        /// </summary>
        public AssignmentColumn Set(IQueryObject value)
        {
            _value = value;
            return this;
        }

        #region Overrides

        #region XElement
        /// <summary>
        /// This reads the raw field rather than Value, so an unset value writes no value element
        /// instead of the null object, which has no XML form.
        /// </summary>
        public override XElement GetXElementRepresentation()
        {
            return new XElement(
                "assignmentColumn",
                new XAttribute("name", _name),
                new XAttribute("alias", _alias),
                new XAttribute("owner", _owner),
                _value != null ? _value.GetXElementRepresentation() : null
                );
        }

        /// <summary>
        /// Initializes an object of type AssignmentColumn from a supplied XML representation.
        /// </summary>
        /// <param name="element">XML element</param>
        /// <returns></returns>
        public override object ParseXElement(XElement element)
        {
            // Missing attributes become empty strings, so the name, alias and owner are never null
            // after parsing.
            _name = element.GetAttributeValue("name") ?? "";
            _alias = element.GetAttributeValue("alias") ?? "";
            _owner = element.GetAttributeValue("owner") ?? "";
            _value = element.HasElements ? QueryDeserializer.DeserializeAmbiguousChild<IQueryObject>(element.Elements().First()) : null;
            return this;
        }
        #endregion

        #endregion
        #endregion

        #region Constructors
        public AssignmentColumn() : base("") { }
        public AssignmentColumn(string name) : base(name) { }
        #endregion

        #region Protected Members
        protected IQueryObject _value;
        #endregion
    }
}
