// Stand-in for the maker's utility library: dictionary helpers that the guide sections (011) use.
using System;
using System.Collections.Generic;

namespace Sytato.Utility
{
	public static partial class DictionaryUtility
	{
		/// <summary>
		/// The value of the key, added from the function first when the key is missing.
		/// </summary>
		public static TValue GetOrAddValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> createValue)
		{
			if (!dictionary.TryGetValue(key, out TValue value))
			{
				value = createValue();
				dictionary.Add(key, value);
			}
			return value;
		}
	
		/// <summary>
		/// The value of the key, added from the function of the key first when the key is missing.
		/// </summary>
		public static TValue GetOrAddValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> createValue)
		{
			if (!dictionary.TryGetValue(key, out TValue value))
			{
				value = createValue(key);
				dictionary.Add(key, value);
			}
			return value;
		}

		/// <summary>
		/// The value of the key, or the default value when the key is missing.
		/// </summary>
		public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
		{
			return dictionary.TryGetValue(key, out TValue value) ? value : defaultValue;
		}

		/// <summary>
		/// The value of the key, or the function's value when the key is missing (nothing is added).
		/// </summary>
		public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> getDefaultValue)
		{
			return dictionary.TryGetValue(key, out TValue value) ? value : getDefaultValue();
		}
	}
}
