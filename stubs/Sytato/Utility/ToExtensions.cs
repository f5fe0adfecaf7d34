// Stand-in for the maker's utility library (Sytato.Utility.To): passes a value on to a function, so an expression
// can go on in a chain. Only what the guide sections (011) use.
using System;

namespace Sytato.Utility.To
{
	/// <summary>
	/// Passes a value on to a function.
	/// </summary>
	public static class ToExtensions
	{
		/// <summary>
		/// The function of the value.
		/// </summary>
		public static TResult To<T, TResult>(this T value, Func<T, TResult> func)
		{
			return func(value);
		}
	}
}
