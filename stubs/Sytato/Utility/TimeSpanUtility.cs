// Stand-in for the maker's utility library: time spans written for log output.
using System;
using System.Globalization;

namespace Sytato.Utility
{
	/// <summary>
	/// Time span helpers.
	/// </summary>
	public static partial class TimeSpanUtility
	{
		/// <summary>
		/// Short text for logs, e.g. "250 ms", "12.5 s", "3.2 min".
		/// </summary>
		public static string FormatForLogging(TimeSpan timeSpan)
		{
			if (timeSpan == TimeSpan.MaxValue)
				return "infinite";
			if (timeSpan.TotalSeconds < 1)
				return ((int) timeSpan.TotalMilliseconds).ToString(CultureInfo.InvariantCulture) + " ms";
			if (timeSpan.TotalMinutes < 1)
				return timeSpan.TotalSeconds.ToString("0.#", CultureInfo.InvariantCulture) + " s";
			return timeSpan.TotalMinutes.ToString("0.#", CultureInfo.InvariantCulture) + " min";
		}
	}
}
