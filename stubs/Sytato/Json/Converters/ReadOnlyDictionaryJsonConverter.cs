// Stand-in for the maker's JSON library: a JSON object to and from Sytato.Utility.ReadOnlyDictionary<string, T>.
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sytato.Utility.Json.Converters
{
	/// <summary>
	/// Converts a read-only dictionary with string keys to a JSON object.
	/// </summary>
	public sealed class ReadOnlyDictionaryJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(ReadOnlyDictionary<,>);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value == null)
			{
				writer.WriteNull();
				return;
			}
			writer.WriteStartObject();
			foreach (DictionaryEntry entry in (IDictionary) value)
			{
				writer.WritePropertyName(entry.Key.ToString());
				serializer.Serialize(writer, entry.Value);
			}
			writer.WriteEndObject();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;
			Type[] types = objectType.GetGenericArguments();
			Type dictionaryType = typeof(Dictionary<,>).MakeGenericType(types);
			object dictionary = serializer.Deserialize(reader, dictionaryType);
			return Activator.CreateInstance(objectType, dictionary);
		}
	}
}
