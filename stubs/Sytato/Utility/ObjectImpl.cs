// Stand-in for the maker's utility library: the bodies of == and != for classes that implement IEquatable.
using System;

namespace Sytato.Utility
{
	/// <summary>
	/// Implements operators of classes.
	/// </summary>
	public static partial class ObjectImpl
	{
		/// <summary>
		/// The body of operator ==: two nulls are equal, else Equals decides.
		/// </summary>
		public static bool OperatorEquality<T>(T left, T right)
			where T : class, IEquatable<T>
		{
			if (ReferenceEquals(left, right))
				return true;
			if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
				return false;
			return left.Equals(right);
		}

		/// <summary>
		/// The body of operator !=.
		/// </summary>
		public static bool OperatorInequality<T>(T left, T right)
			where T : class, IEquatable<T>
		{
			return !OperatorEquality(left, right);
		}
	}
}
