// Stand-in for the maker's utility library: null-safe equivalence checks over IHasEquivalence<T>.
using System.Collections.Generic;
using System.Linq;

namespace Sytato.Utility
{
	/// <summary>
	/// Null-safe equivalence checks.
	/// </summary>
	public static partial class Equivalence
	{
		/// <summary>
		/// True if both are null, or both are non-null and equivalent.
		/// </summary>
		public static bool AreEquivalent<T>(this T left, T right) where T : IHasEquivalence<T>
		{
			if (left == null || right == null)
				return left == null && right == null;
			return left.IsEquivalentTo(right);
		}

		/// <summary>
		/// True if both sequences are null, or have equivalent items in the same order.
		/// </summary>
		public static bool SequenceEquivalent<T>(IEnumerable<T> left, IEnumerable<T> right) where T : IHasEquivalence<T>
		{
			if (left == null || right == null)
				return left == null && right == null;
			return left.SequenceEqual(right, GetEqualityComparer<T>());
		}

		/// <summary>
		/// An equality comparer that uses equivalence.
		/// </summary>
		public static IEqualityComparer<T> GetEqualityComparer<T>() where T : IHasEquivalence<T>
		{
			return EquivalenceComparer<T>.Instance;
		}

		sealed class EquivalenceComparer<T> : IEqualityComparer<T> where T : IHasEquivalence<T>
		{
			public static readonly EquivalenceComparer<T> Instance = new EquivalenceComparer<T>();

			public bool Equals(T x, T y)
			{
				return AreEquivalent(x, y);
			}

			// equivalent values may differ in every field, so all of them share one bucket
			public int GetHashCode(T obj)
			{
				return 0;
			}
		}
	}
}
