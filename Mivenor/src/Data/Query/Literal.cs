/*
 * Wraps a constant as a query value with an optional alias, built implicitly from common CLR
 * primitives and written to XML as a literal element. The alias goes in an attribute and the value
 * goes in the element's text. Reading the XML back fills the same instance, but the value comes
 * back as the element's text string, so an int 5 returns as "5".
 */
using System;
using System.Xml.Linq;
using Mivenor.Xml;

namespace Mivenor.Data.Query
{
    [Serializable]
    public class Literal : QueryValue, IAliasable<Literal>
    {
        /// <summary>
        /// Starts empty, so a literal that was never aliased still writes an alias attribute, just
        /// with an empty value.
        /// </summary>
        protected string _alias = "";

        internal Literal( object value )
            : base( value )
        {
        }

        internal Literal()
        {
        }

        #region IAliasable<Literal> Members

        /// <summary>
        /// Sets the alias on this instance and returns it so calls can chain; no copy is made, so
        /// every holder of this reference sees the new alias.
        /// </summary>
        public Literal As( string alias )
        {
            _alias = alias;
            return this;
        }

        #endregion

        public string Alias
        {
            get { return _alias; }
        }

        #region Explicit and Implicit operators

        /// <summary>
        /// Each conversion wraps the value unchanged, so passing 5 where a Literal is expected
        /// builds one holding the int 5.
        /// </summary>
        public static implicit operator Literal( short value )
        {
            return new Literal( value );
        }

        public static implicit operator Literal( int value )
        {
            return new Literal( value );
        }

        public static implicit operator Literal( long value )
        {
            return new Literal( value );
        }

        public static implicit operator Literal( float value )
        {
            return new Literal( value );
        }

        public static implicit operator Literal( double value )
        {
            return new Literal( value );
        }

        public static implicit operator Literal( decimal value )
        {
            return new Literal( value );
        }

        public static implicit operator Literal( bool value )
        {
            return new Literal( value );
        }

        public static implicit operator Literal( string value )
        {
            return new Literal( value );
        }

        public static implicit operator Literal( char value )
        {
            return new Literal( value );
        }

        public static implicit operator Literal( Guid value )
        {
            return new Literal( value );
        }

        public static implicit operator Literal( DateTime value )
        {
            return new Literal( value );
        }

        public static implicit operator Literal( DBNull value )
        {
            return new Literal( value );
        }

        #endregion

        public override XElement GetXElementRepresentation()
        {
            return new XElement( "literal",
                                 new XAttribute( "alias", _alias ),
                                 _value );
        }

        public override object ParseXElement( XElement element )
        {
            // A null result is replaced by an empty string, matching the field's default.
            _alias = element.GetAttributeValue( "alias" ) ?? "";
            _value = element.Value;
            // Returns this instance, now filled in place, rather than a new object.
            return this;
        }
    }
}
