// Stand-in for the maker's utility library: a 32-bit ARGB colour, written to JSON as "#AARRGGBB".
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Sytato.Utility
{
	/// <summary>
	/// A colour of 8-bit alpha, red, green and blue; written to JSON as "#AARRGGBB".
	/// </summary>
	[JsonConverter(typeof(Color32JsonConverter))]
	public struct Color32 : IEquatable<Color32>
	{
		public Color32(byte a, byte r, byte g, byte b)
		{
			m_a = a;
			m_r = r;
			m_g = g;
			m_b = b;
		}

		/// <summary>
		/// The color of the four channels (each 0 to 255).
		/// </summary>
		public static Color32 FromArgb(int a, int r, int g, int b)
		{
			return new Color32(checked((byte) a), checked((byte) r), checked((byte) g), checked((byte) b));
		}

		/// <summary>
		/// The opaque color of the three channels (each 0 to 255).
		/// </summary>
		public static Color32 FromRgb(int r, int g, int b)
		{
			return FromArgb(255, r, g, b);
		}

		public byte A => m_a;
		public byte R => m_r;
		public byte G => m_g;
		public byte B => m_b;

		public bool Equals(Color32 other)
		{
			return m_a == other.m_a && m_r == other.m_r && m_g == other.m_g && m_b == other.m_b;
		}

		public override bool Equals(object obj)
		{
			return obj is Color32 other && Equals(other);
		}

		public override int GetHashCode()
		{
			return (m_a << 24) | (m_r << 16) | (m_g << 8) | m_b;
		}

		/// <summary>
		/// "#AARRGGBB".
		/// </summary>
		public override string ToString()
		{
			return "#{0:X2}{1:X2}{2:X2}{3:X2}".FormatInvariant(m_a, m_r, m_g, m_b);
		}

		/// <summary>
		/// Parses "#AARRGGBB" or "#RRGGBB" (opaque).
		/// </summary>
		/// <exception cref="FormatException">The text is not such a colour.</exception>
		public static Color32 Parse(string text)
		{
			if (text == null || text.Length < 1 || text[0] != '#' || (text.Length != 9 && text.Length != 7) ||
				!uint.TryParse(text.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint nArgb))
				throw new FormatException("Not a colour: " + text);
			if (text.Length == 7)
				nArgb |= 0xFF000000;
			return new Color32((byte) (nArgb >> 24), (byte) (nArgb >> 16), (byte) (nArgb >> 8), (byte) nArgb);
		}

		public static bool operator ==(Color32 left, Color32 right) => left.Equals(right);
		public static bool operator !=(Color32 left, Color32 right) => !left.Equals(right);

		readonly byte m_a;
		readonly byte m_r;
		readonly byte m_g;
		readonly byte m_b;

		private sealed class Color32JsonConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType) => objectType == typeof(Color32) || objectType == typeof(Color32?);

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				if (value == null)
					writer.WriteNull();
				else
					writer.WriteValue(value.ToString());
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				return reader.TokenType == JsonToken.Null ? (object) null : Parse((string) reader.Value);
			}
		}
	}
}
