// Stand-in for the maker's utility library: string helpers.
using System.Collections.Generic;
using System.Globalization;

namespace Sytato.Utility
{
	/// <summary>
	/// Helpers for strings.
	/// </summary>
	public static partial class StringUtility
	{
		/// <summary>
		/// Formats with the invariant culture.
		/// </summary>
		public static string FormatInvariant(this string format, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}

		/// <summary>
		/// Joins the strings with the separator.
		/// </summary>
		public static string Join(this IEnumerable<string> strings, string separator)
		{
			return string.Join(separator, strings);
		}

		public static bool IsNullOrEmpty(this string value)
		{
			return string.IsNullOrEmpty(value);
		}

		public static bool IsNullOrWhiteSpace(this string value)
		{
			return string.IsNullOrWhiteSpace(value);
		}

		/// <summary>
		/// Null for an empty string, else the string.
		/// </summary>
		public static string NullIfEmpty(this string value)
		{
			return string.IsNullOrEmpty(value) ? null : value;
		}

		/// <summary>
		/// The string cut to at most the specified length.
		/// </summary>
		public static string Truncate(this string value, int maxLength)
		{
			return value == null || value.Length <= maxLength ? value : value.Substring(0, maxLength);
		}
	}
}
