/*
 * Describes a mapping from a field on a source entity to a field on a target entity. It can be
 * placed several times on one property, and it converts to and from an "assignment" XML element.
 * The entity names given to the constructor are used only to fill in the endpoints that
 * ParseXElement creates, and are never written out. Equality and hashing combine Attribute's own
 * comparison with both endpoints and the two flags.
 */
using System;
using System.Xml.Linq;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Xml;

namespace Mivenor.Relational.Mapping
{
    [Serializable]
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public abstract class Assignment : Attribute, IAssignment, ILinqToXml, IEquatable<Assignment>
    {
        /// <summary>
        /// The endpoint read from. GetXElementRepresentation dereferences it, so it must be set
        /// through Source or ParseXElement before serializing, or a NullReferenceException follows.
        /// </summary>
        protected IAssignmentPoint _source;

        /// <summary>
        /// The endpoint written to, with the same requirement as the source endpoint.
        /// </summary>
        protected IAssignmentPoint _target;


        protected bool _nullable;

        /// <summary>
        /// Defaults to true, which is also the default ParseXElement uses when the attribute is
        /// absent, so an unparsed instance and a parsed one agree.
        /// </summary>
        protected bool _persistable = true;

        public IAssignmentPoint Source
        {
            get { return _source; }
            set { _source = value; }
        }

        public IAssignmentPoint Target
        {
            get { return _target; }
            set { _target = value; }
        }

        private string _sourceEntity = "";
        private string _targetEntity = "";

        public bool Nullable
        {
            get { return _nullable; }
            set { _nullable = value; }
        }

        public bool Persistable
        {
            get { return _persistable; }
            set { _persistable = value; }
        }

        public Assignment()
        {
        }

        /// <summary>
        /// Stores the entity names for later use by ParseXElement. Source and Target stay null
        /// until they are parsed or set.
        /// </summary>
        public Assignment(string sourceEntity, string targetEntity)
        {
            _sourceEntity = sourceEntity;
            _targetEntity = targetEntity;
        }

        #region XML

        private int _argumentIndex;

        public int ArgumentIndex
        {
            get { return _argumentIndex; }
            set { _argumentIndex = value; }
        }

        private bool _isConstructorArgument;

        public bool IsConstructorArgument
        {
            get { return _isConstructorArgument; }
            set { _isConstructorArgument = value; }
        }

        private Type _constructedType;

        public Type ConstructedType
        {
            get { return _constructedType; }
            set { _constructedType = value; }
        }

        private string _constructedProperty;
        public string ConstructedProperty
        {
            get { return _constructedProperty; }
            set { _constructedProperty = value; }
        }

        #endregion

        #region ILinqToXml Members

        /// <summary>
        /// Writes the field names, key flags and both booleans as attributes. Entity names are not
        /// included, so reading the element back relies on the entity names given to the
        /// constructor. Booleans are written as "true"/"false", which bool.Parse reads back.
        /// </summary>
        public XElement GetXElementRepresentation()
        {
            return new XElement(
                "assignment",
                new XAttribute("source", _source.Field),
                new XAttribute("target", _target.Field),
                new XAttribute("sourceKey", _source.PrimaryKey),
                new XAttribute("targetKey", _target.PrimaryKey),
                new XAttribute("persistable", _persistable),
                new XAttribute("nullable", _nullable));
        }

        /// <summary>
        /// Replaces both endpoints with new AssignmentPoint objects, overwrites both flags and
        /// returns this same instance. A missing attribute falls back to an empty field name, false
        /// for the key flags and nullable, and true for persistable. Any other value makes
        /// bool.Parse throw FormatException. Steps already done stay done, so a bad targetKey
        /// leaves _source replaced.
        /// </summary>
        public object ParseXElement(XElement element)
        {
            _source = new AssignmentPoint()
            {
                Entity = _sourceEntity,
                Field = element.GetAttributeValue("source") ?? "",
                PrimaryKey =  bool.Parse(element.GetAttributeValue("sourceKey") ?? "false")
            };
            _target = new AssignmentPoint()
            {
                Entity = _targetEntity,
                Field = element.GetAttributeValue("target") ?? "",
                PrimaryKey = bool.Parse(element.GetAttributeValue("targetKey") ?? "false")
            };
            _persistable = bool.Parse(element.GetAttributeValue("persistable") ?? "true");
            _nullable = bool.Parse(element.GetAttributeValue("nullable") ?? "false");
            return this;
        }

        #endregion

        #region IEquatable<Assignment>

        public bool Equals(Assignment obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Attribute's base equality must hold first, and it requires matching runtime types.
            // Endpoints go through static object.Equals, so two null endpoints count as equal.
            return base.Equals(obj) && Equals(obj._source, _source) && Equals(obj._target, _target) &&
                obj._persistable.Equals(_persistable) && obj._nullable.Equals(_nullable);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An object that is not an Assignment becomes null here and so compares unequal.
            return Equals(obj as Assignment);
        }

        public override int GetHashCode()
        {
            // Starts from Attribute's hash and folds in each member by multiplying by 397 and
            // XOR-ing. For example, if result were 2 and _persistable true (hash 1), the step
            // gives 2*397 ^ 1 = 795.
            int result = base.GetHashCode();
            result = (result * 397) ^ (_source != null ? _source.GetHashCode() : 0);
            result = (result * 397) ^ (_target != null ? _target.GetHashCode() : 0);
            result = (result * 397) ^ _persistable.GetHashCode();
            result = (result * 397) ^ _nullable.GetHashCode();
            return result;
        }

        #endregion
    }
}
