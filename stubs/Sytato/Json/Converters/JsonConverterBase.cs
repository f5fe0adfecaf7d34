// Stand-in for the maker's JSON library: a typed base for Json.NET converters of T and Nullable<T>, with null handling.
using System;
using Newtonsoft.Json;

namespace Sytato.Utility.Json.Converters
{
	/// <summary>
	/// A converter for T (and T? when T is a value type); null is written and read here, the rest by the subclass.
	/// </summary>
	public abstract class JsonConverterBase<T> : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(T) || Nullable.GetUnderlyingType(objectType) == typeof(T);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value == null)
				writer.WriteNull();
			else
				WriteCore(writer, (T) value, serializer);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
			{
				if (objectType.IsValueType && Nullable.GetUnderlyingType(objectType) == null)
					throw new JsonSerializationException("Null can't be converted to " + objectType.Name + ".");
				return null;
			}
			return ReadCore(reader, serializer);
		}

		/// <summary>
		/// Writes a non-null value.
		/// </summary>
		protected abstract void WriteCore(JsonWriter writer, T value, JsonSerializer serializer);

		/// <summary>
		/// Reads a non-null value.
		/// </summary>
		protected abstract T ReadCore(JsonReader reader, JsonSerializer serializer);
	}
}
