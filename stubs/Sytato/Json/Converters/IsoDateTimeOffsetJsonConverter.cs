// Stand-in for the maker's JSON library: writes a DateTimeOffset as ISO 8601 with its offset ("2014-05-06T07:08:09-05:00").
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Sytato.Utility.Json.Converters
{
	/// <summary>
	/// Converts a DateTimeOffset (or DateTimeOffset?) to ISO 8601 with its offset.
	/// </summary>
	public sealed class IsoDateTimeOffsetJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(DateTimeOffset) || objectType == typeof(DateTimeOffset?);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value == null)
				writer.WriteNull();
			else
				writer.WriteValue(((DateTimeOffset) value).ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture));
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return objectType == typeof(DateTimeOffset) ? throw new JsonSerializationException("A null DateTimeOffset.") : (object) null;
			if (reader.Value is DateTimeOffset dateTimeOffset)
				return dateTimeOffset;
			if (reader.Value is DateTime dateTime)
				return new DateTimeOffset(dateTime);
			return DateTimeOffset.Parse(reader.Value.ToString(), CultureInfo.InvariantCulture);
		}
	}
}
