using System;
using System.Collections.Generic;

namespace Mivenor.Common
{
    /// <summary>
    /// Treats two types as equivalent when a value of one can be assigned to the other, in either direction.
    /// </summary>
    public class TypeEquivalenceComparer : IEqualityComparer<Type>
    {
        public bool Equals(Type x, Type y)
        {
            return x.IsAssignableFrom(y) || y.IsAssignableFrom(x);
        }

        /// <summary>
        /// Assignable types are equivalent across the hierarchy, so all types share one hash code.
        /// </summary>
        public int GetHashCode(Type obj)
        {
            return 0;
        }
    }
}
