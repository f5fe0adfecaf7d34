// Stand-in for the maker's utility library: an equality comparer made from a function.
using System;
using System.Collections.Generic;

namespace Sytato.Utility
{
	/// <summary>
	/// Compares with a function; all hash codes are equal, so it suits comparisons more than hashing.
	/// </summary>
	public sealed class GenericEqualityComparer<T> : IEqualityComparer<T>
	{
		public GenericEqualityComparer(Func<T, T, bool> equals)
		{
			m_equals = equals ?? throw new ArgumentNullException(nameof(equals));
		}

		/// <summary>
		/// Two nulls are equal, a null and a value are not; else the function decides.
		/// </summary>
		public bool Equals(T x, T y)
		{
			if (x == null || y == null)
				return x == null && y == null;
			return m_equals(x, y);
		}

		public int GetHashCode(T obj)
		{
			return 0;
		}

		readonly Func<T, T, bool> m_equals;
	}
}
