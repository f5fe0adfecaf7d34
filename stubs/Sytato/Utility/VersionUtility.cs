// Stand-in for the maker's utility library: version helpers.
using System;

namespace Sytato.Utility
{
	/// <summary>
	/// Helpers for versions.
	/// </summary>
	public static partial class VersionUtility
	{
		/// <summary>
		/// The version as a culture-invariant string ("1.2.3.4").
		/// </summary>
		public static string ToInvariantString(Version version)
		{
			return version.ToString();
		}

		/// <summary>
		/// Parses a version; on failure returns false and sets the version to null.
		/// </summary>
		public static bool TryParse(string value, out Version version)
		{
			if (!Version.TryParse(value, out version))
			{
				version = null;
				return false;
			}
			return true;
		}
	}
}
