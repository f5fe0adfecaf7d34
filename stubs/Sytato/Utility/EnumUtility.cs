// Stand-in for the maker's utility library: parsing enum values from their names.
using System;

namespace Sytato.Utility
{
	/// <summary>
	/// Helpers for enums.
	/// </summary>
	public static partial class EnumUtility
	{
		/// <summary>
		/// Parses the name of a value (or names joined by commas, for flags), heeding case.
		/// </summary>
		/// <exception cref="ArgumentException">The text is not a value of the enum.</exception>
		public static T Parse<T>(string value)
			where T : struct
		{
			return Parse<T>(value, CaseSensitivity.CaseSensitive);
		}

		/// <summary>
		/// Parses the name of a value (or names joined by commas, for flags).
		/// </summary>
		/// <exception cref="ArgumentException">The text is not a value of the enum.</exception>
		public static T Parse<T>(string value, CaseSensitivity caseSensitivity)
			where T : struct
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));
			return (T) Enum.Parse(typeof(T), value, caseSensitivity == CaseSensitivity.IgnoreCase);
		}

		/// <summary>
		/// Parses the name of a value, heeding case; null when the text is not a value of the enum.
		/// </summary>
		public static T? TryParse<T>(this string value)
			where T : struct
		{
			return value != null && Enum.TryParse(value, false, out T result) ? result : default(T?);
		}
	}
}
