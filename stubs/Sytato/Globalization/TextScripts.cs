// Stand-in for the maker's globalization library: the script of text, its direction and the languages written in it,
// and string folding. Only what the guide sections (011) use: the scripts of the Bible's languages and their
// neighbours, decided from the Unicode block of the first letter.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Sytato.Utility;

namespace Sytato.Globalization
{
	/// <summary>
	/// A writing system.
	/// </summary>
	public enum TextScript
	{
		Unknown,
		Latin,
		Greek,
		Cyrillic,
		Hebrew,
		Arabic,
		Syriac,
		Coptic,
	}

	/// <summary>
	/// Facts about Unicode text.
	/// </summary>
	public static class UnicodeUtility
	{
		/// <summary>
		/// The script of the first letter of the text; Unknown for text without letters.
		/// </summary>
		public static TextScript GetTextScriptCode(this string text)
		{
			foreach (char ch in text ?? "")
			{
				if (!char.IsLetter(ch))
					continue;
				if (ch < 0x0250 || (ch >= 0x1E00 && ch < 0x1F00))
					return TextScript.Latin;
				if ((ch >= 0x0370 && ch < 0x0400 && ch != 0x03E2) || (ch >= 0x1F00 && ch < 0x2000))
					return (ch >= 0x03E2 && ch <= 0x03EF) ? TextScript.Coptic : TextScript.Greek;
				if (ch >= 0x0400 && ch < 0x0530)
					return TextScript.Cyrillic;
				if ((ch >= 0x0590 && ch < 0x0600) || (ch >= 0xFB1D && ch < 0xFB50))
					return TextScript.Hebrew;
				if ((ch >= 0x0600 && ch < 0x0700) || (ch >= 0xFB50 && ch < 0xFE00) || (ch >= 0xFE70 && ch < 0xFF00))
					return TextScript.Arabic;
				if (ch >= 0x0700 && ch < 0x0750)
					return TextScript.Syriac;
				if (ch >= 0x2C80 && ch < 0x2D00)
					return TextScript.Coptic;
				return TextScript.Unknown;
			}
			return TextScript.Unknown;
		}

		/// <summary>
		/// True for scripts written right to left.
		/// </summary>
		public static bool IsRightToLeft(TextScript textScript)
		{
			return textScript == TextScript.Hebrew || textScript == TextScript.Arabic || textScript == TextScript.Syriac;
		}

		/// <summary>
		/// True for languages written right to left.
		/// </summary>
		public static bool IsRightToLeft(LanguageName language)
		{
			return s_dictLanguages.Where(x => x.Value.Contains(language.Language, StringComparer.OrdinalIgnoreCase)).Any(x => IsRightToLeft(x.Key));
		}

		/// <summary>
		/// The languages written in the script, the most likely first (in a Bible library); empty when none is known.
		/// </summary>
		public static IEnumerable<LanguageName> GetLanguages(TextScript textScript)
		{
			return s_dictLanguages.TryGetValue(textScript, out string[] astrLanguages) ? astrLanguages.Select(x => new LanguageName(x)) : Enumerable.Empty<LanguageName>();
		}

		static readonly Dictionary<TextScript, string[]> s_dictLanguages = new Dictionary<TextScript, string[]>
		{
			{ TextScript.Latin, new[] { "en", "la" } },
			{ TextScript.Greek, new[] { "grc", "el" } },
			{ TextScript.Cyrillic, new[] { "ru" } },
			{ TextScript.Hebrew, new[] { "he", "hbo", "arc" } },
			{ TextScript.Arabic, new[] { "ar" } },
			{ TextScript.Syriac, new[] { "syc", "syr" } },
			{ TextScript.Coptic, new[] { "cop" } },
		};
	}

	/// <summary>
	/// The folding of the scripts.
	/// </summary>
	public static class StringFoldings
	{
		/// <summary>
		/// The folding of text of the script.
		/// </summary>
		public static StringFolding GetFolding(TextScript textScript)
		{
			return new StringFolding(textScript);
		}
	}

	/// <summary>
	/// Folds text so that forms that differ only in marks (accents, vowel points, cantillation) or, when case is
	/// ignored, in case, become the same.
	/// </summary>
	public sealed class StringFolding
	{
		internal StringFolding(TextScript textScript)
		{
			TextScript = textScript;
		}

		public TextScript TextScript { get; }

		/// <summary>
		/// The folded text; <paramref name="folded"/> gets its UTF-8 bytes (a key that sorts like the text).
		/// </summary>
		public string Fold(string text, CaseSensitivity caseSensitivity, out byte[] folded)
		{
			var sb = new StringBuilder();
			foreach (char ch in (text ?? "").Normalize(NormalizationForm.FormD))
			{
				UnicodeCategory category = CharUnicodeInfo.GetUnicodeCategory(ch);
				if (category == UnicodeCategory.NonSpacingMark || category == UnicodeCategory.EnclosingMark || category == UnicodeCategory.Format)
					continue;
				sb.Append(caseSensitivity == CaseSensitivity.IgnoreCase ? char.ToLowerInvariant(ch) : ch);
			}
			string strFolded = sb.ToString().Normalize(NormalizationForm.FormC);
			folded = Encoding.UTF8.GetBytes(strFolded);
			return strFolded;
		}
	}
}
