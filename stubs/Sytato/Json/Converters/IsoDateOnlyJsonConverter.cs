// Stand-in for the maker's JSON library: writes a DateTime as an ISO 8601 date only ("2014-05-06").
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Sytato.Utility.Json.Converters
{
	/// <summary>
	/// Converts a DateTime (or DateTime?) to an ISO 8601 date without time; reads back a date of kind Unspecified.
	/// </summary>
	public sealed class IsoDateOnlyJsonConverter : JsonConverter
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
				writer.WriteValue(((DateTime) value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return objectType == typeof(DateTime) ? throw new JsonSerializationException("A null date.") : (object) null;
			if (reader.Value is DateTime dateTime)
				return dateTime.Date;
			if (reader.Value is DateTimeOffset dateTimeOffset)
				return dateTimeOffset.Date;
			return DateTime.ParseExact(reader.Value.ToString().Substring(0, Math.Min(10, reader.Value.ToString().Length)), "yyyy-MM-dd", CultureInfo.InvariantCulture);
		}
	}
}
