/*
 * Finds the first key whose value equals the given value, or default(K) if none does.
 */
using System.Collections.Generic;
using System.Linq;

namespace Mivenor.Extensions
{
	public static class IDictionaryExtenders
	{
		public static K GetKeyForValue<K, V>(this IDictionary<K, V> dictionary, V value)
		{
			return dictionary.FirstOrDefault(kvp => Equals(kvp.Value, value)).Key;
		}
	}
}
