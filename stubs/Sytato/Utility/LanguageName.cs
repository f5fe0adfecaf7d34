// Stand-in for the maker's utility library: the name of a language, an IETF tag such as "en-US"; compared without case.
using System;
using System.ComponentModel;
using System.Globalization;
using Newtonsoft.Json;

namespace Sytato.Utility
{
	/// <summary>
	/// The name of a language (an IETF language tag); written to JSON as its tag.
	/// </summary>
	[JsonConverter(typeof(LanguageNameJsonConverter))]
	[TypeConverter(typeof(LanguageNameTypeConverter))]
	public struct LanguageName : IEquatable<LanguageName>
	{
		public LanguageName(string name)
		{
			m_name = name ?? throw new ArgumentNullException(nameof(name));
		}

		/// <summary>
		/// The language part of the tag ("en" of "en-US").
		/// </summary>
		public string Language => (m_name ?? "").Split('-')[0];

		public bool Equals(LanguageName other)
		{
			return string.Equals(m_name ?? "", other.m_name ?? "", StringComparison.OrdinalIgnoreCase);
		}

		public override bool Equals(object obj)
		{
			return obj is LanguageName other && Equals(other);
		}

		public override int GetHashCode()
		{
			return StringComparer.OrdinalIgnoreCase.GetHashCode(m_name ?? "");
		}

		public override string ToString()
		{
			return m_name ?? "";
		}

		public static bool operator ==(LanguageName left, LanguageName right) => left.Equals(right);
		public static bool operator !=(LanguageName left, LanguageName right) => !left.Equals(right);

		readonly string m_name;

		private sealed class LanguageNameJsonConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType) => objectType == typeof(LanguageName) || objectType == typeof(LanguageName?);

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				if (value == null)
					writer.WriteNull();
				else
					writer.WriteValue(value.ToString());
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				return reader.TokenType == JsonToken.Null ? (object) null : new LanguageName((string) reader.Value);
			}
		}

		private sealed class LanguageNameTypeConverter : TypeConverter
		{
			public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

			public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) => new LanguageName((string) value);
		}
	}
}
