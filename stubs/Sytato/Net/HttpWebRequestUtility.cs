// Stand-in for the maker's network library: HTTP request helpers.
using System;

namespace Sytato.Utility.Net
{
	/// <summary>
	/// Helpers for HTTP requests.
	/// </summary>
	public static partial class HttpWebRequestUtility
	{
		/// <summary>
		/// A user agent made of the product name and the version of the type's assembly ("Name/1.2.3.4").
		/// </summary>
		public static string CreateUserAgent(string productName, Type type)
		{
			return StringUtility.FormatInvariant("{0}/{1}", productName, type.Assembly.GetName().Version);
		}
	}
}
