// Stand-in for the maker's utility library: Guid helpers.
using System;

namespace Sytato.Utility
{
	/// <summary>
	/// Helpers for Guids.
	/// </summary>
	public static partial class GuidUtility
	{
		/// <summary>
		/// The Guid as 32 lower-case hex digits.
		/// </summary>
		public static string ToLowerNoDashString(this Guid guid)
		{
			return guid.ToString("N");
		}

		/// <summary>
		/// Parses 32 hex digits.
		/// </summary>
		public static Guid FromLowerNoDashString(this string text)
		{
			return Guid.ParseExact(text, "N");
		}

		/// <summary>
		/// Parses 32 hex digits; null when the text is not such a Guid.
		/// </summary>
		public static Guid? TryFromLowerNoDashString(string text)
		{
			return Guid.TryParseExact(text, "N", out Guid guid) ? guid : default(Guid?);
		}

		/// <summary>
		/// Parses a Guid in any of its forms.
		/// </summary>
		public static bool TryParse(string text, out Guid guid)
		{
			return Guid.TryParse(text, out guid);
		}
	}
}
