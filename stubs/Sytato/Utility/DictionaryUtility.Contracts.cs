// Stand-in for the maker's utility library: dictionary helpers used by the documents contracts.
using System.Collections.Generic;
using System.Linq;

namespace Sytato.Utility
{
	/// <summary>
	/// Helpers for dictionaries.
	/// </summary>
	public static partial class DictionaryUtility
	{
		/// <summary>
		/// The value of the key, or default(TValue) when the key is not there.
		/// </summary>
		public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
		{
			return dictionary.TryGetValue(key, out TValue value) ? value : default(TValue);
		}

		/// <summary>
		/// A read-only view of the dictionary.
		/// </summary>
		public static ReadOnlyDictionary<TKey, TValue> AsReadOnly<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
		{
			return new ReadOnlyDictionary<TKey, TValue>(dictionary);
		}

		/// <summary>
		/// A dictionary of the pairs.
		/// </summary>
		public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs)
		{
			return pairs.ToDictionary(x => x.Key, x => x.Value);
		}
	}
}
