// Stand-in for the maker's JSON library: the JSON members used by the sync framework (a hash that is the same in every process).
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Sytato.Utility.Json
{
	public static partial class JsonUtility
	{
		/// <summary>
		/// A hash code of the token's value that is the same in every process and on every platform (FNV-1a over a
		/// canonical form with object properties sorted by name).
		/// </summary>
		public static int GetPersistentHashCode(JToken token)
		{
			uint hash = 2166136261;
			AddToHash(ref hash, token);
			return unchecked((int) hash);
		}

		private static void AddToHash(ref uint hash, JToken token)
		{
			if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
			{
				AddToHash(ref hash, "n");
			}
			else if (token is JObject jObject)
			{
				AddToHash(ref hash, "{");
				foreach (JProperty property in jObject.Properties().OrderBy(x => x.Name, System.StringComparer.Ordinal))
				{
					AddToHash(ref hash, property.Name);
					AddToHash(ref hash, ":");
					AddToHash(ref hash, property.Value);
				}
				AddToHash(ref hash, "}");
			}
			else if (token is JArray jArray)
			{
				AddToHash(ref hash, "[");
				foreach (JToken item in jArray)
				{
					AddToHash(ref hash, item);
					AddToHash(ref hash, ",");
				}
				AddToHash(ref hash, "]");
			}
			else
			{
				AddToHash(ref hash, token.ToString(Formatting.None));
			}
		}

		private static void AddToHash(ref uint hash, string text)
		{
			foreach (char ch in text)
			{
				hash = unchecked((hash ^ (byte) ch) * 16777619);
				hash = unchecked((hash ^ (byte) (ch >> 8)) * 16777619);
			}
		}
	}
}
