/*
 * Holds two values as a pair that is equal to any other pair of the same type arguments whose
 * values are equal, so pairs can serve as dictionary or set keys; Tuple.Create infers the two type
 * arguments from its arguments.
 */
using System;
using System.Collections.Generic;

namespace Mivenor.Common
{
    /// <summary>
    /// A pair of values, equal to any other pair holding equal values.
    /// </summary>
    [Serializable]
    public class Tuple<T1, T2>
    {
        public Tuple(T1 value1, T2 value2)
        {
            Value1 = value1;
            Value2 = value2;
        }

        public T1 Value1 { get; private set; }
        public T2 Value2 { get; private set; }

        public override bool Equals(object obj)
        {
            // The as-cast yields null for null or for any object that is not this pair type, so
            // such objects compare unequal.
            var other = obj as Tuple<T1, T2>;
            return other != null && EqualityComparer<T1>.Default.Equals(Value1, other.Value1) && EqualityComparer<T2>.Default.Equals(Value2, other.Value2);
        }

        public override int GetHashCode()
        {
            // The hash of Value1 times 31 plus the hash of Value2: hashes 2 and 5 give 67, while
            // swapped they give 160, so order counts.
            return EqualityComparer<T1>.Default.GetHashCode(Value1) * 31 + EqualityComparer<T2>.Default.GetHashCode(Value2);
        }
    }

    public static class Tuple
    {
        public static Tuple<T1, T2> Create<T1, T2>(T1 value1, T2 value2)
        {
            return new Tuple<T1, T2>(value1, value2);
        }
    }
}
