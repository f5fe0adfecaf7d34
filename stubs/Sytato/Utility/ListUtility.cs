// Stand-in for the maker's utility library: list helpers.
using System;
using System.Collections.Generic;

namespace Sytato.Utility
{
	/// <summary>
	/// Helpers for lists.
	/// </summary>
	public static partial class ListUtility
	{
		/// <summary>
		/// Removes the items that match; returns how many were removed.
		/// </summary>
		public static int RemoveWhere<T>(this IList<T> list, Func<T, bool> predicate)
		{
			int nRemoved = 0;
			for (int nIndex = list.Count - 1; nIndex >= 0; nIndex--)
			{
				if (predicate(list[nIndex]))
				{
					list.RemoveAt(nIndex);
					nRemoved++;
				}
			}
			return nRemoved;
		}
	}
}
