/*
 * Criterion's static factories build criteria whose field is an owned column, a literal value or a
 * property name. The generic overloads build Criterion<T> the same way through its Field property.
 * Property holds a name and an optional owner type and converts to and from string. It serializes
 * as a "property" element containing only the name. Greater adds a compared value, written as an
 * extra child of the base criterion's element and read back by its element name through
 * QueryDeserializer. NullQueryObject is what Greater.Than returns when no value was set, and it
 * refuses any serialization.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Mivenor.Xml;
using System.Runtime.Serialization;

namespace Mivenor.Data.Query
{
	[Serializable, KnownType( "GetValueTypes" ), DataContract]
	public class Criterion : BaseCriterion
	{
		public static Criterion Column( string column, string owner )
		{
			// The column is named and then given its owner before being assigned to the inherited
			// _field.
			return new Criterion { _field = BaseColumn<Column>.Named( column ).OwnedBy( owner ) };
		}

		public static Criterion Literal( object value )
		{
			return new Criterion { _field = new Literal( value ) };
		}

		public static Criterion Property( string property )
		{
			// The string becomes a Property through the implicit operator below, so the result has
			// a name but a null Type.
			return new Criterion { _field = (Property)property };
		}

		public static Criterion<T> Column<T>( string column, string owner )
		{
			return new Criterion<T>
			{
				Field = BaseColumn<Column>.Named( column ).OwnedBy( owner )
			};
		}

		public static Criterion<T> Literal<T>( T value )
		{
			return new Criterion<T> { Field = new Literal( value ) };
		}

		public static Criterion<T> Property<T>( string property )
		{
			return new Criterion<T> { Field = (Property)property };
		}
	}

    [Serializable]
    public class Property : IQueryObject, ILinqToXml
    {
        /// <summary>
        /// Starts empty so ToString has a value on a freshly created instance.
        /// </summary>
        private string _property = "";
        private Type _type;

        #region Properties
        public Type Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string PropertyName
        {
            get { return _property; }
            set { _property = value; }
        }
        #endregion

        #region Static Methods
        public static Property Named(string property)
        {
            return new Property { _property = property };
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Sets the owner and returns the same instance for chaining, as in
        /// Property.Named("Age").OwnedBy(typeof(Person)).
        /// </summary>
        public Property OwnedBy(Type type)
        {
            this._type = type;
            return this;
        }
        #endregion

        #region IQueryObject Members
        public XElement GetXElementRepresentation()
        {
            // Only the name is written. The owner type is not, so a Property read back by
            // ParseXElement has a null Type.
            return new XElement( "property", this._property );
        }

        public object ParseXElement( XElement element )
        {
            // XElement.Value joins all descendant text, so nested markup would be flattened into
            // the name.
            this._property = element.Value;
            return this;
        }
        #endregion

        #region Implicit Operators
        public static implicit operator string(Property property)
        {
            // Yields just the property name by way of ToString.
            return property.ToString();
        }

        public static implicit operator Property(string property)
        {
            return new Property { _property = property };
        }
        #endregion

        #region Overriden Methods
        public override string ToString()
        {
            return _property.ToString();
        }
        #endregion
    }

    [Serializable, DataContract]
    public class Criterion<T> : BaseCriterion
    {
    }

    [Serializable]
    public class Greater : Criterion
    {
        protected IQueryObject _value;

        #region BaseCriterion Members
        public override object ParseXElement( XElement element )
        {
            base.ParseXElement( element );

            // Takes the second child; the first is the base criterion's field, whatever it nests.
            _value = QueryDeserializer.DeserializeAmbiguousChild<IQueryObject>( element.Elements().ElementAt( 1 ) );

            return this;
        }

        public override XElement GetXElementRepresentation()
        {
            XElement me = base.GetXElementRepresentation();
            // The base element is renamed so that QueryDeserializer's "greater" entry maps it back
            // to this class.
            me.Name = "greater";
            // Appended after the base content so it lands where ParseXElement looks for it, at
            // ElementAt(1).
            me.Add( _value.GetXElementRepresentation() );

            return me;
        }
        #endregion

        public IQueryObject Than
        {
            // Never returns null. An unset value reads as a new NullQueryObject each time, and
            // that object throws if serialized.
            get { return _value ?? new Query.NullQueryObject(); }
            internal set { _value = value; }
        }
    }

    [Serializable]
    public class NullQueryObject : IQueryObject, ILinqToXml
    {
        #region ILinqToXml Members
        public System.Xml.Linq.XElement GetXElementRepresentation()
        {
            // An absent value has no XML form.
            throw new NotSupportedException();
        }
        #endregion

        #region IQueryObject Members
        public object ParseXElement( System.Xml.Linq.XElement element )
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
