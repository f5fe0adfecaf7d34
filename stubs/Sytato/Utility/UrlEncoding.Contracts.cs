// Stand-in for the maker's utility library: decoding of URL-style encoded text.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Sytato.Utility
{
	public static partial class UrlEncoding
	{
		/// <summary>
		/// Decodes text encoded with the default settings ('%' prefix).
		/// </summary>
		public static string Decode(string text)
		{
			return Decode(text, new UrlEncodingSettings());
		}

		/// <summary>
		/// Decodes text encoded with the settings: prefixed hex bytes are read as UTF-8, the space character as a
		/// space; a prefix not followed by two hex digits stays as it is.
		/// </summary>
		public static string Decode(string text, UrlEncodingSettings settings)
		{
			if (text == null)
				return null;

			var builder = new StringBuilder(text.Length);
			var bytes = new List<byte>();
			for (int index = 0; index < text.Length; index++)
			{
				char ch = text[index];
				if (ch == settings.EncodedBytePrefixChar && index + 2 < text.Length &&
					byte.TryParse(text.Substring(index + 1, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out byte b))
				{
					bytes.Add(b);
					index += 2;
					continue;
				}
				FlushBytes(builder, bytes);
				builder.Append(settings.EncodedSpaceChar.HasValue && ch == settings.EncodedSpaceChar.Value ? ' ' : ch);
			}
			FlushBytes(builder, bytes);
			return builder.ToString();
		}

		static void FlushBytes(StringBuilder builder, List<byte> bytes)
		{
			if (bytes.Count == 0)
				return;
			builder.Append(Encoding.UTF8.GetString(bytes.ToArray()));
			bytes.Clear();
		}
	}
}
