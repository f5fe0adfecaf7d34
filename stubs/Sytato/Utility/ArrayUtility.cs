// Stand-in for the maker's utility library: array helpers.
using System;
using System.Collections.Generic;

namespace Sytato.Utility
{
	/// <summary>
	/// Helpers for arrays.
	/// </summary>
	public static partial class ArrayUtility
	{
		/// <summary>
		/// True if both arrays are null, or have equal items in the same order.
		/// </summary>
		public static bool AreEqual<T>(T[] left, T[] right)
		{
			if (left == null || right == null)
				return left == right;
			if (left.Length != right.Length)
				return false;
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			for (int nIndex = 0; nIndex < left.Length; nIndex++)
			{
				if (!comparer.Equals(left[nIndex], right[nIndex]))
					return false;
			}
			return true;
		}

		/// <summary>
		/// A new array with the items of the first array followed by those of the second.
		/// </summary>
		public static T[] Concatenate<T>(T[] first, T[] second)
		{
			T[] result = new T[first.Length + second.Length];
			Array.Copy(first, result, first.Length);
			Array.Copy(second, 0, result, first.Length, second.Length);
			return result;
		}
	}
}
