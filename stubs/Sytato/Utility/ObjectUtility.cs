// Stand-in for the maker's utility library: object helpers.
using System;
using System.Collections.Generic;

namespace Sytato.Utility
{
	/// <summary>
	/// Helpers for objects.
	/// </summary>
	public static partial class ObjectUtility
	{
		/// <summary>
		/// An equality comparer that compares with the function.
		/// </summary>
		public static IEqualityComparer<T> CreateEqualityComparer<T>(Func<T, T, bool> equals)
		{
			return new GenericEqualityComparer<T>(equals);
		}
	}
}
