/*
 * Defines the comparison criteria of the query model and how they serialize to and from XML.
 * BaseCriterion holds the field and the conjunction that joins it to the previous criterion. The
 * value criteria and Between, built on Criterion, add one value or two bounds as child elements
 * after the field, and parsing finds them again by position. DomainCriterion builds a criterion
 * from a lambda over a domain type's property, naming the field by its property path and owning
 * type.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
using Mivenor.Extensions;
using Mivenor.Xml;

namespace Mivenor.Data.Query
{
    /// <summary>
    /// A single comparison on a field, joined to the previous one by its conjunction.
    /// </summary>
    public interface ICriterion : IClause
    {
        IQueryObject Field { get; }
    }

    [Serializable]
    public abstract class BaseCriterion : QueryComponent, ICriterion, ICloneable
    {
        protected IQueryObject _field;

        public IQueryObject Field
        {
            get { return _field; }
            set { _field = value; }
        }

        public Conjunctions Conjunction { get; set; }

        public IClause And()
        {
            // Sets this criterion's conjunction and returns the criterion itself, so calls can be
            // chained.
            Conjunction = Conjunctions.And;
            return this;
        }

        public IClause Or()
        {
            Conjunction = Conjunctions.Or;
            return this;
        }

        public CriteriaClause ToClause()
        {
            return new CriteriaClause(this);
        }

        public object Clone()
        {
            // MemberwiseClone is shallow: the copy shares the field and value objects with the
            // original.
            return MemberwiseClone();
        }

        /// <summary>
        /// Subclasses rename the element and add their values after the field.
        /// </summary>
        public override XElement GetXElementRepresentation()
        {
            // The conjunction is written as its enum name, and the field is the first child
            // element, which ParseXElement reads back by position.
            return new XElement("criterion", new XAttribute("conjunction", Conjunction), _field.GetXElementRepresentation());
        }

        public override object ParseXElement(XElement element)
        {
            // A missing conjunction attribute parses as None; a name that is not a Conjunctions
            // member throws.
            Conjunction = (Conjunctions)Enum.Parse(typeof(Conjunctions), element.GetAttributeValue("conjunction") ?? "None");
            _field = QueryDeserializer.DeserializeAmbiguousChild<IQueryObject>(element.Elements().First());
            return this;
        }
    }

    /// <summary>
    /// A comparison of the field with one value; the element is named after the type, e.g. "notEqual".
    /// </summary>
    [Serializable]
    public abstract class ValueCriterion : Criterion
    {
        protected IQueryObject _value;

        protected IQueryObject GetValue()
        {
            // An unset value reads as a NullQueryObject, so the typed properties below never
            // return null.
            return _value ?? new NullQueryObject();
        }

        public override XElement GetXElementRepresentation()
        {
            XElement me = base.GetXElementRepresentation();
            // Lower-cases the first letter of the type name: NotEqual becomes notEqual and
            // GreaterOrEqual becomes greaterOrEqual.
            me.Name = char.ToLower(GetType().Name[0]) + GetType().Name.Substring(1);
            // The value is appended after the field, the second child that ParseXElement reads
            // back.
            me.Add(_value.GetXElementRepresentation());
            return me;
        }

        public override object ParseXElement(XElement element)
        {
            base.ParseXElement(element);
            _value = QueryDeserializer.DeserializeAmbiguousChild<IQueryObject>(element.Elements().ElementAt(1));
            return this;
        }
    }

    [Serializable]
    public class Equal : ValueCriterion
    {
        public IQueryObject To { get { return GetValue(); } internal set { _value = value; } }
    }

    [Serializable]
    public class NotEqual : ValueCriterion
    {
        public IQueryObject To { get { return GetValue(); } internal set { _value = value; } }
    }

    [Serializable]
    public class GreaterOrEqual : ValueCriterion
    {
        public IQueryObject Than { get { return GetValue(); } internal set { _value = value; } }
    }

    [Serializable]
    public class LessOrEqual : ValueCriterion
    {
        public IQueryObject Than { get { return GetValue(); } internal set { _value = value; } }
    }

    [Serializable]
    public class Like : ValueCriterion
    {
        public IQueryObject Pattern { get { return GetValue(); } internal set { _value = value; } }
    }

    /// <summary>
    /// Field IN (values), where the values are a list or a select.
    /// </summary>
    [Serializable]
    public class In : ValueCriterion
    {
        public IQueryObject Values { get { return GetValue(); } internal set { _value = value; } }
    }

    [Serializable]
    public class Between : Criterion
    {
        public IQueryObject Lower { get; internal set; }
        public IQueryObject Upper { get; internal set; }

        /// <summary>
        /// Unlike the parameterless And, which sets the conjunction, this overload sets the upper
        /// bound and returns the Between, so a chain can end with And(upper).
        /// </summary>
        public Between And(IQueryObject upper)
        {
            Upper = upper;
            return this;
        }

        public override XElement GetXElementRepresentation()
        {
            XElement me = base.GetXElementRepresentation();
            // The name is fixed, unlike the value criteria; lower and upper become the second and
            // third children, the order ParseXElement reads them in.
            me.Name = "between";
            me.Add(Lower.GetXElementRepresentation(), Upper.GetXElementRepresentation());
            return me;
        }

        public override object ParseXElement(XElement element)
        {
            base.ParseXElement(element);
            Lower = QueryDeserializer.DeserializeAmbiguousChild<IQueryObject>(element.Elements().ElementAt(1));
            Upper = QueryDeserializer.DeserializeAmbiguousChild<IQueryObject>(element.Elements().ElementAt(2));
            return this;
        }
    }

    /// <summary>
    /// Criteria on the properties of a domain type T; Parameterizer maps them to T's columns.
    /// </summary>
    public class DomainCriterion<T>
    {
        public Criterion Property(Expression<Func<T, object>> property)
        {
            // A value-type member is boxed to object, which wraps the body in a Convert node;
            // unwrapping it lets x => x.Age reach the member access.
            var body = property.Body is UnaryExpression ? ((UnaryExpression)property.Body).Operand : property.Body;
            // The body must be a member access; anything else, such as a method call, fails the
            // cast with InvalidCastException. The parts of the path are joined with dots.
            var name = string.Join(".", ((MemberExpression)body).GetPropertyPath());
            // OwnedBy records T as the type whose mapping resolves the property name.
            return new Criterion { Field = Query.Property.Named(name).OwnedBy(typeof(T)) };
        }
    }
}
