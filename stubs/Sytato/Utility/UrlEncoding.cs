// Stand-in for the maker's utility library: URL-style encoding with a chosen escape character.
using System;
using System.Globalization;
using System.Text;

namespace Sytato.Utility
{
	/// <summary>
	/// How <see cref="UrlEncoding.Encode"/> encodes text.
	/// </summary>
	public sealed class UrlEncodingSettings
	{
		/// <summary>
		/// Written before the two hex digits of each encoded UTF-8 byte ('%' by default).
		/// </summary>
		public char EncodedBytePrefixChar { get; set; } = '%';

		/// <summary>
		/// Written for a space, if set; otherwise a space is encoded like other characters.
		/// </summary>
		public char? EncodedSpaceChar { get; set; }

		/// <summary>
		/// True for the characters to encode (by default everything but ASCII letters, digits and "-_.~").
		/// </summary>
		public Func<char, bool> ShouldEncodeChar { get; set; }

		/// <summary>
		/// The encoding of System.Web.HttpUtility.UrlEncode: '%' prefix, '+' for a space, ASCII letters, digits and
		/// "-_.!*()" left as they are.
		/// </summary>
		public static UrlEncodingSettings HttpUtilitySettings => new UrlEncodingSettings
		{
			EncodedSpaceChar = '+',
			ShouldEncodeChar = ch => !((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9') || "-_.!*()".IndexOf(ch) >= 0),
		};
	}

	/// <summary>
	/// URL-style encoding.
	/// </summary>
	public static partial class UrlEncoding
	{
		/// <summary>
		/// Encodes the characters the settings choose as prefixed hex UTF-8 bytes, and spaces as the space character.
		/// </summary>
		public static string Encode(string text, UrlEncodingSettings settings)
		{
			if (text == null)
				return null;

			Func<char, bool> shouldEncode = settings.ShouldEncodeChar ?? IsUnreservedChar;
			var builder = new StringBuilder(text.Length);
			for (int index = 0; index < text.Length; index++)
			{
				char ch = text[index];
				if (ch == ' ' && settings.EncodedSpaceChar.HasValue)
				{
					builder.Append(settings.EncodedSpaceChar.Value);
				}
				else if (!shouldEncode(ch))
				{
					builder.Append(ch);
				}
				else
				{
					int length = char.IsHighSurrogate(ch) && index + 1 < text.Length && char.IsLowSurrogate(text[index + 1]) ? 2 : 1;
					foreach (byte b in Encoding.UTF8.GetBytes(text.Substring(index, length)))
						builder.Append(settings.EncodedBytePrefixChar).Append(b.ToString("X2", CultureInfo.InvariantCulture));
					index += length - 1;
				}
			}
			return builder.ToString();
		}

		static bool IsUnreservedChar(char ch)
		{
			return !((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9') || "-_.~".IndexOf(ch) >= 0);
		}
	}
}
