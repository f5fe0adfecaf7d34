// Stand-in for the maker's utility library (Sytato.Utility.With): does something with a value and passes the value
// on, so an expression can go on in a chain. Only what the guide sections (011) use.
using System;

namespace Sytato.Utility.With
{
	/// <summary>
	/// Does something with a value and passes it on.
	/// </summary>
	public static class WithExtensions
	{
		/// <summary>
		/// Calls the action with the value, then returns the value.
		/// </summary>
		public static T With<T>(this T value, Action<T> action)
		{
			action(value);
			return value;
		}
	}
}
