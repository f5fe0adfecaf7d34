// Stand-in for the maker's utility library: ISO 8601 text for DateTimeOffset values, keeping the offset.
using System;
using System.Globalization;

namespace Sytato.Utility
{
	/// <summary>
	/// Helpers for DateTimeOffset.
	/// </summary>
	public static partial class DateTimeOffsetUtility
	{
		/// <summary>
		/// The time as ISO 8601 with its offset ("2014-05-06T07:08:09-05:00").
		/// </summary>
		public static string ToIso8601(this DateTimeOffset value)
		{
			return value.ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Parses ISO 8601 text, keeping its offset; text without a zone is taken as UTC.
		/// </summary>
		/// <exception cref="FormatException">The text is not ISO 8601.</exception>
		public static DateTimeOffset ParseIso8601(string text)
		{
			if (text == null)
				throw new ArgumentNullException(nameof(text));
			return DateTimeOffset.ParseExact(text, DateTimeUtility.s_iso8601Formats, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
		}
	}
}
