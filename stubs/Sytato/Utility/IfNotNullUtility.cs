// Stand-in for the maker's utility library: calls that happen only on a non-null value.
using System;

namespace Sytato.Utility
{
	/// <summary>
	/// Calls that happen only when the value is not null.
	/// </summary>
	public static class IfNotNullUtility
	{
		/// <summary>
		/// The function of the value, or default(TResult) when the value is null.
		/// </summary>
		public static TResult IfNotNull<T, TResult>(this T value, Func<T, TResult> func)
			where T : class
		{
			return value == null ? default(TResult) : func(value);
		}

		/// <summary>
		/// The function of the value, or the default when the value is null.
		/// </summary>
		public static TResult IfNotNull<T, TResult>(this T value, Func<T, TResult> func, TResult defaultValue)
			where T : class
		{
			return value == null ? defaultValue : func(value);
		}

		/// <summary>
		/// Calls the action with the value when it is not null.
		/// </summary>
		public static void IfNotNull<T>(this T value, Action<T> action)
			where T : class
		{
			if (value != null)
				action(value);
		}
	}
}
