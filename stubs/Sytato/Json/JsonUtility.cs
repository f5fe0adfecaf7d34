// Stand-in for the maker's JSON library: JSON to and from objects (Newtonsoft.Json underneath), camelCase names for
// members without a [JsonProperty] name, enums as camelCase names, date strings left to the converters, unknown members an error unless ignored.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Sytato.Utility.Json
{
	/// <summary>
	/// Converts objects to and from JSON.
	/// </summary>
	public static partial class JsonUtility
	{
		/// <summary>
		/// Compares JSON tokens by value.
		/// </summary>
		public static readonly IEqualityComparer<JToken> JTokenEqualityComparer = new JTokenEqualityComparer();

		/// <summary>
		/// Converts the value to JSON.
		/// </summary>
		public static string ToJson(object value)
		{
			return ToJson(value, null);
		}

		/// <summary>
		/// Converts the value to JSON with the specified settings.
		/// </summary>
		public static string ToJson(object value, JsonOutputSettings settings)
		{
			StringWriter stringWriter = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
			using (JsonTextWriter writer = new JsonTextWriter(stringWriter))
				CreateSerializer(settings).Serialize(writer, value);
			return stringWriter.ToString();
		}

		/// <summary>
		/// Reads a value from JSON.
		/// </summary>
		public static T FromJson<T>(string json)
		{
			return FromJson<T>(json, null);
		}

		/// <summary>
		/// Reads a value from JSON with the specified settings.
		/// </summary>
		public static T FromJson<T>(string json, JsonInputSettings settings)
		{
			return (T) FromJson(json, typeof(T), settings);
		}

		/// <summary>
		/// Reads a value of the specified type from JSON with the specified settings.
		/// </summary>
		public static object FromJson(string json, Type type, JsonInputSettings settings)
		{
			using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
			{
				JsonSerializer serializer = CreateSerializer(settings);
				object value = serializer.Deserialize(reader, type);
				if (value == null && type == typeof(JToken))
					value = JValue.CreateNull();
				if (reader.Read() && reader.TokenType != JsonToken.Comment)
					throw new JsonReaderException("Additional text after the JSON value.");
				return value;
			}
		}

		/// <summary>
		/// Converts the value to a JSON token.
		/// </summary>
		public static JToken ToJToken(object value)
		{
			return ToJToken(value, null);
		}

		/// <summary>
		/// Converts the value to a JSON token with the specified settings.
		/// </summary>
		public static JToken ToJToken(object value, JsonOutputSettings settings)
		{
			return value == null ? JValue.CreateNull() : JToken.FromObject(value, CreateSerializer(settings));
		}

		/// <summary>
		/// Reads a value from a JSON token with the specified settings.
		/// </summary>
		public static T FromJToken<T>(JToken token, JsonInputSettings settings)
		{
			using (JsonReader reader = token.CreateReader())
				return CreateSerializer(settings).Deserialize<T>(reader);
		}

		/// <summary>
		/// Converts the value to gzip-compressed UTF-8 JSON.
		/// </summary>
		public static byte[] ToCompressedJson(object value)
		{
			return ToCompressedJson(value, null);
		}

		/// <summary>
		/// Converts the value to gzip-compressed UTF-8 JSON with the specified settings.
		/// </summary>
		public static byte[] ToCompressedJson(object value, JsonOutputSettings settings)
		{
			return Compress(s_encoding.GetBytes(ToJson(value, settings)));
		}

		/// <summary>
		/// Reads a value from gzip-compressed UTF-8 JSON.
		/// </summary>
		public static T FromCompressedJson<T>(byte[] data)
		{
			return FromCompressedJson<T>(data, null);
		}

		/// <summary>
		/// Reads a value from gzip-compressed UTF-8 JSON with the specified settings.
		/// </summary>
		public static T FromCompressedJson<T>(byte[] data, JsonInputSettings settings)
		{
			return FromJson<T>(s_encoding.GetString(Decompress(data)), settings);
		}

		/// <summary>
		/// The number of UTF-8 bytes of the value's JSON.
		/// </summary>
		public static int ToJsonByteCount(this object value)
		{
			return s_encoding.GetByteCount(ToJson(value));
		}

		/// <summary>
		/// Compresses the bytes with gzip.
		/// </summary>
		public static byte[] Compress(byte[] data)
		{
			using (MemoryStream output = new MemoryStream())
			{
				using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
					gzip.Write(data, 0, data.Length);
				return output.ToArray();
			}
		}

		/// <summary>
		/// Decompresses gzip-compressed bytes.
		/// </summary>
		public static byte[] Decompress(byte[] data)
		{
			using (GZipStream gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
			using (MemoryStream output = new MemoryStream())
			{
				gzip.CopyTo(output);
				return output.ToArray();
			}
		}

		private static JsonSerializer CreateSerializer(JsonOutputSettings settings)
		{
			JsonSerializer serializer = CreateSerializer(settings?.Converters);
			serializer.Formatting = settings != null && settings.IsIndented ? Formatting.Indented : Formatting.None;
			return serializer;
		}

		private static JsonSerializer CreateSerializer(JsonInputSettings settings)
		{
			JsonSerializer serializer = CreateSerializer(settings?.Converters);
			serializer.MissingMemberHandling = settings != null && settings.IgnoresExtraProperties ? MissingMemberHandling.Ignore : MissingMemberHandling.Error;
			return serializer;
		}

		private static JsonSerializer CreateSerializer(IEnumerable<JsonConverter> converters)
		{
			JsonSerializer serializer = new JsonSerializer
			{
				ContractResolver = s_contractResolver,
				DateParseHandling = DateParseHandling.None,
				Culture = System.Globalization.CultureInfo.InvariantCulture,
			};
			if (converters != null)
			{
				foreach (JsonConverter converter in converters)
					serializer.Converters.Add(converter);
			}
			// enums are written as camelCase names (013's ResourceListJsonConverter reads "kind" as "byDataType", "all"...);
			// numbers are still read
			serializer.Converters.Add(s_enumConverter);
			return serializer;
		}

		static readonly IContractResolver s_contractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy { OverrideSpecifiedNames = false } };
		static readonly JsonConverter s_enumConverter = new Newtonsoft.Json.Converters.StringEnumConverter(new CamelCaseNamingStrategy());
		static readonly Encoding s_encoding = new UTF8Encoding(false);
	}
}
