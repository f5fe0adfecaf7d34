// Stand-in for the maker's utility library: list helpers that the guide sections (011) use.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Sytato.Utility
{
	public static partial class ListUtility
	{
		/// <summary>
		/// A read-only view of the list.
		/// </summary>
		public static ReadOnlyCollection<T> AsReadOnly<T>(this IList<T> list)
		{
			return new ReadOnlyCollection<T>(list);
		}

		/// <summary>
		/// The list, or an empty list for null.
		/// </summary>
		public static IList<T> EmptyIfNull<T>(IList<T> list)
		{
			return list ?? new T[0];
		}

		/// <summary>
		/// Searches the list, sorted by the comparison, for the items that compare equal to the key (the comparison
		/// gives the item's order relative to the key). Returns how many items match; <paramref name="index"/> gets the
		/// first match, or where the key would be inserted when none does.
		/// </summary>
		public static int BinarySearchForKey<TItem, TKey>(this IList<TItem> list, TKey key, Func<TItem, TKey, int> compare, out int index)
		{
			int nLow = 0;
			int nHigh = list.Count;
			while (nLow < nHigh)
			{
				int nMiddle = nLow + (nHigh - nLow) / 2;
				if (compare(list[nMiddle], key) < 0)
					nLow = nMiddle + 1;
				else
					nHigh = nMiddle;
			}
			index = nLow;
			int nEnd = nLow;
			while (nEnd < list.Count && compare(list[nEnd], key) == 0)
				nEnd++;
			return nEnd - nLow;
		}
	}
}
