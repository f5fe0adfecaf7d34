// Stand-in for the maker's utility library: sequence helpers used by the documents contracts.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Sytato.Utility
{
	public static partial class EnumerableUtility
	{
		/// <summary>
		/// True if both sequences are null, or have equal items in the same order.
		/// </summary>
		public static bool AreEqual<T>(this IEnumerable<T> left, IEnumerable<T> right)
		{
			return AreEqual(left, right, EqualityComparer<T>.Default);
		}

		/// <summary>
		/// True if both sequences are null, or have items in the same order that the comparer finds equal.
		/// </summary>
		public static bool AreEqual<T>(this IEnumerable<T> left, IEnumerable<T> right, IEqualityComparer<T> comparer)
		{
			if (left == null || right == null)
				return left == null && right == null;
			return left.SequenceEqual(right, comparer ?? EqualityComparer<T>.Default);
		}

		/// <summary>
		/// The items in ascending order of the default comparer.
		/// </summary>
		public static IEnumerable<T> Order<T>(this IEnumerable<T> sequence)
		{
			return sequence.OrderBy(x => x);
		}

		/// <summary>
		/// Null for a null or empty collection, else the collection.
		/// </summary>
		public static ReadOnlyCollection<T> NullIfEmpty<T>(this ReadOnlyCollection<T> collection)
		{
			return collection == null || collection.Count == 0 ? null : collection;
		}
	}
}
