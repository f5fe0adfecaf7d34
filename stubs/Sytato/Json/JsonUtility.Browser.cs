// Stand-in for the maker's JSON library: the extension form of ToJson.

namespace Sytato.Utility.Json
{
	public static partial class JsonUtility
	{
		/// <summary>
		/// Converts the value to JSON.
		/// </summary>
		public static string ToJson<T>(this T value)
		{
			return ToJson((object) value);
		}
	}
}
