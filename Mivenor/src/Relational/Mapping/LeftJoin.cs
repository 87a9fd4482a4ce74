using System;

namespace Mivenor.Relational.Mapping
{
    /// <summary>
    /// Equality and hashing are taken entirely from BaseJoin. The subclass adds no state of its
    /// own.
    /// </summary>
    [Serializable]
    public class LeftJoin : BaseJoin, IEquatable<LeftJoin>
    {
        /// <summary>
        /// Determines if two values are equal.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool Equals(LeftJoin obj)
        {
            return base.Equals(obj);
        }

        /// <summary>
        /// Determines if the instance is equal to a specified object.
        /// </summary>
        /// <param name="obj">The object to evaluate against</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // A null argument is unequal, and the same reference is equal without further checks.
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // A non-LeftJoin argument becomes null here and is passed on to the typed Equals.
            return Equals(obj as LeftJoin);
        }

        /// <summary>
        /// Gets the base object hash code.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
