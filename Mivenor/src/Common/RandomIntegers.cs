/*
 * Lazily yields total random integers from min up to but not including max; Get gathers one run
 * into a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mivenor.Common
{
    public class RandomIntegers : IEnumerable<int>
    {
        private int _min;
        private int _max;
        private long _total;
        private Random _rnd;

        public static List<int> Get(int min, int max, long total)
        {
            return new RandomIntegers(min, max, total).ToList();
        }

        public RandomIntegers(int min, int max, long total)
        {
            _rnd = new Random();
            _min = min;
            _max = max;
            _total = total;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<int> GetEnumerator()
        {
            // Each enumeration draws fresh values from the shared Random, so two passes differ.
            for (var i = 0; i < _total; i++)
            {
                // Next throws ArgumentOutOfRangeException when min exceeds max, and returns min
                // when they are equal.
                yield return _rnd.Next(_min, _max);
            }
        }
    }
}
