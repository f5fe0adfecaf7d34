// Stand-in for the maker's JSON library: writes a Guid as 32 lower-case hex digits, and reads any Guid form.
using System;
using Newtonsoft.Json;

namespace Sytato.Utility.Json.Converters
{
	/// <summary>
	/// Converts a Guid (or Guid?) to 32 lower-case hex digits.
	/// </summary>
	public sealed class GuidLowerNoDashJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(Guid) || objectType == typeof(Guid?);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value == null)
				writer.WriteNull();
			else
				writer.WriteValue(((Guid) value).ToString("N"));
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
			{
				if (objectType == typeof(Guid))
					throw new JsonSerializationException("A null Guid.");
				return null;
			}
			return Guid.Parse(reader.Value.ToString());
		}
	}
}
