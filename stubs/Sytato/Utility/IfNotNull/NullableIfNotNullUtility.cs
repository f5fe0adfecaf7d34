// Stand-in for the maker's utility library: calls that happen only on a nullable value that has a value.
using System;

namespace Sytato.Utility.IfNotNull
{
	/// <summary>
	/// Calls that happen only when a nullable value has a value.
	/// </summary>
	public static class NullableIfNotNullUtility
	{
		/// <summary>
		/// The function of the value, or default(TResult) when there is none.
		/// </summary>
		public static TResult IfNotNull<T, TResult>(this T? value, Func<T, TResult> func)
			where T : struct
		{
			return value.HasValue ? func(value.Value) : default(TResult);
		}
	}
}
