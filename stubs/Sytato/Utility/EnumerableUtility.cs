// Stand-in for the maker's utility library: sequence helpers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Sytato.Utility
{
	/// <summary>
	/// Helpers for sequences.
	/// </summary>
	public static partial class EnumerableUtility
	{
		public static IEnumerable<T> Enumerate<T>(params T[] items)
		{
			return items;
		}

		public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> sequence)
		{
			return sequence ?? Enumerable.Empty<T>();
		}

		/// <summary>
		/// Null for a null or empty sequence, else the sequence.
		/// </summary>
		public static IEnumerable<T> NullIfEmpty<T>(this IEnumerable<T> sequence)
		{
			return sequence == null || !sequence.Any() ? null : sequence;
		}

		public static bool IsNullOrEmpty<T>(this IEnumerable<T> sequence)
		{
			return sequence == null || !sequence.Any();
		}

		public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> sequence)
			where T : class
		{
			return sequence.Where(x => x != null);
		}

		public static ReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> sequence)
		{
			return new ReadOnlyCollection<T>(sequence.ToList());
		}

		public static HashSet<T> ToSet<T>(this IEnumerable<T> sequence)
		{
			return new HashSet<T>(sequence);
		}

		public static IEnumerable<string> ToStrings<T>(this IEnumerable<T> sequence)
		{
			return sequence.Select(x => x == null ? "" : x.ToString());
		}

		/// <summary>
		/// The items with distinct keys, keeping the first of each key.
		/// </summary>
		public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> sequence, Func<T, TKey> keySelector)
		{
			HashSet<TKey> keys = new HashSet<TKey>();
			foreach (T item in sequence)
			{
				if (keys.Add(keySelector(item)))
					yield return item;
			}
		}

		public static void ForEach<T>(this IEnumerable<T> sequence, Action<T> action)
		{
			foreach (T item in sequence)
				action(item);
		}
	}
}
