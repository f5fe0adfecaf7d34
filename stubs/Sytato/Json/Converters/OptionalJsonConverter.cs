// Stand-in for the maker's JSON library: an Optional<T> is written as its value (a set null as null).
using System;
using Newtonsoft.Json;

namespace Sytato.Utility.Json.Converters
{
	/// <summary>
	/// Converts an <see cref="Optional{T}"/> to its value; a value read from JSON is set.
	/// </summary>
	public sealed class OptionalJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(Optional<>);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			serializer.Serialize(writer, value?.GetType().GetProperty("Value").GetValue(value));
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			Type valueType = objectType.GetGenericArguments()[0];
			return Activator.CreateInstance(objectType, serializer.Deserialize(reader, valueType));
		}
	}
}
