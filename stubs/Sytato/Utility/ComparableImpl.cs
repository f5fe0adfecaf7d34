// Stand-in for the maker's utility library: implements IComparable.CompareTo(object) through IComparable<T>.
using System;

namespace Sytato.Utility
{
	/// <summary>
	/// Helpers that implement comparison members.
	/// </summary>
	public static partial class ComparableImpl
	{
		/// <summary>
		/// Compares with an object: null sorts first, an object of another type throws.
		/// </summary>
		public static int CompareToObject<T>(T @this, object obj) where T : IComparable<T>
		{
			if (obj == null)
				return 1;
			if (!(obj is T))
				throw new ArgumentException("Object must be of type " + typeof(T).Name + ".", "obj");
			return @this.CompareTo((T) obj);
		}
	}
}
