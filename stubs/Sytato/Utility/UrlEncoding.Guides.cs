// Stand-in for the maker's utility library: URL encoding that the guide sections (011) use for query values.
namespace Sytato.Utility
{
	public static partial class UrlEncoding
	{
		/// <summary>
		/// The text encoded for a URL: bytes of UTF-8 as %XX except letters, digits and "-_.!*()", spaces as "+".
		/// </summary>
		public static string Encode(string text)
		{
			return Encode(text, UrlEncodingSettings.HttpUtilitySettings);
		}
	}
}
