/*
 * Identifies one end of a mapping by entity name, field name and whether that field is a primary
 * key, with value equality over these three.
 */
using System;
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Relational.Mapping
{
    [Serializable]
    public class AssignmentPoint : IAssignmentPoint, IEquatable<AssignmentPoint>
    {
        /// <summary>
        /// Entity and field start as empty strings, but the setters accept null, which Equals and
        /// GetHashCode both tolerate.
        /// </summary>
        private string _entity = "";

        public string Entity
        {
            get { return _entity; }
            set { _entity = value; }
        }


        private string _field = "";

        public string Field
        {
            get { return _field; }
            set { _field = value; }
        }

        private bool _primaryKey;

        public bool PrimaryKey
        {
            get { return _primaryKey; }
            set { _primaryKey = value; }
        }

        public AssignmentPoint()
        {
        }

        /// <summary>
        /// The argument order is key flag first, then entity, then field.
        /// </summary>
        public AssignmentPoint(bool primarykey, string entity, string field)
        {
            _primaryKey = primarykey;
            _entity = entity;
            _field = field;
        }

        #region IEquatable<AssignmentPoint> Members

        public bool Equals(AssignmentPoint obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Names are compared by value through static object.Equals, so two null names are
            // equal. This overload also accepts subclasses of AssignmentPoint.
            return Equals(obj._entity, _entity) && Equals(obj._field, _field) && obj._primaryKey.Equals(_primaryKey);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact type AssignmentPoint, so a subclass instance is unequal here even
            // when the typed overload would match it.
            if (obj.GetType() != typeof(AssignmentPoint)) return false;
            return Equals((AssignmentPoint)obj);
        }

        public override int GetHashCode()
        {
            // Wraps on overflow instead of throwing. A false key adds 0 and a true key adds 1
            // after the last multiply by 397.
            unchecked
            {
                int result = (_entity != null ? _entity.GetHashCode() : 0);
                result = (result * 397) ^ (_field != null ? _field.GetHashCode() : 0);
                result = (result * 397) ^ _primaryKey.GetHashCode();
                return result;
            }
        }

        #endregion
    }
}
