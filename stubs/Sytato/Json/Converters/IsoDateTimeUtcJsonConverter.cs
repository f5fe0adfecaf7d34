// Stand-in for the maker's JSON library: writes a DateTime as ISO 8601 in UTC ("2014-05-06T07:08:09Z").
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Sytato.Utility.Json.Converters
{
	/// <summary>
	/// Converts a DateTime (or DateTime?) to ISO 8601 in UTC.
	/// </summary>
	public sealed class IsoDateTimeUtcJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(DateTime) || objectType == typeof(DateTime?);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value == null)
				writer.WriteNull();
			else
				writer.WriteValue(ToUniversal((DateTime) value).ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'", CultureInfo.InvariantCulture));
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return objectType == typeof(DateTime) ? throw new JsonSerializationException("A null DateTime.") : (object) null;
			if (reader.Value is DateTime dateTime)
				return ToUniversal(dateTime);
			if (reader.Value is DateTimeOffset dateTimeOffset)
				return dateTimeOffset.UtcDateTime;
			return DateTime.Parse(reader.Value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}

		private static DateTime ToUniversal(DateTime value)
		{
			return value.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(value, DateTimeKind.Utc) : value.ToUniversalTime();
		}
	}
}
