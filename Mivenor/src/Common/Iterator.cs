/*
 * Yields the numbers 0 to count minus 1 as longs, lazily, each time it is enumerated. Go wraps the
 * constructor and hands the instance back as a plain sequence.
 */
using System.Collections.Generic;

namespace Mivenor.Common
{
    /// <summary>
    /// Acts as a surrogate loop evaluator to avoid scope captures or loop closures.
    /// </summary>
    internal class Iterator : IEnumerable<long>
    {
        private long _count;

        #region IEnumerable<long> Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<long> GetEnumerator()
        {
            long i = 0;
            // A count of zero or less yields nothing, and a count of 3 yields 0, 1 and 2.
            while (i < _count)
            {
                yield return i;
                i++;
            }
        }

        #endregion

        public static IEnumerable<long> Go(long count)
        {
            return new Iterator(count);
        }

        public Iterator(long count)
        {
            _count = count;
        }
    }
}
