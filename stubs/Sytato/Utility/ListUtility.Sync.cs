// Stand-in for the maker's utility library: list helpers used by the sync framework.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Sytato.Utility
{
	public static partial class ListUtility
	{
		/// <summary>
		/// A read-only collection of the items.
		/// </summary>
		public static ReadOnlyCollection<T> CreateReadOnlyCollection<T>(params T[] items)
		{
			return new ReadOnlyCollection<T>((T[]) items.Clone());
		}

		/// <summary>
		/// A read-only collection of the list's items, each converted.
		/// </summary>
		public static ReadOnlyCollection<TResult> AsReadOnly<T, TResult>(this IList<T> list, Func<T, TResult> convert)
		{
			return list.Select(convert).ToList().AsReadOnly();
		}
	}
}
