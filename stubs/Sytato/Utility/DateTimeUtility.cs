// Stand-in for the maker's utility library: ISO 8601 text for DateTime values.
using System;
using System.Globalization;

namespace Sytato.Utility
{
	/// <summary>
	/// Helpers for DateTime.
	/// </summary>
	public static partial class DateTimeUtility
	{
		/// <summary>
		/// The time as ISO 8601 in UTC ("2014-05-06T07:08:09Z"); an unspecified time is taken as UTC.
		/// </summary>
		public static string ToIso8601(DateTime value)
		{
			DateTime utc = value.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(value, DateTimeKind.Utc) : value.ToUniversalTime();
			return utc.ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Parses ISO 8601 text (a date, or a date and time with an optional zone) to a UTC time.
		/// </summary>
		public static bool TryParseIso8601(string text, out DateTime value)
		{
			if (text != null && DateTimeOffset.TryParseExact(text, s_iso8601Formats, CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeUniversal, out DateTimeOffset parsed))
			{
				value = parsed.UtcDateTime;
				return true;
			}
			value = default(DateTime);
			return false;
		}

		internal static readonly string[] s_iso8601Formats =
		{
			"yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK",
			"yyyy-MM-dd'T'HH:mmK",
			"yyyy-MM-dd",
		};
	}
}
