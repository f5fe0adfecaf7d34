namespace Lorvinix.Documents.Contracts.Highlighting
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	using Sytato.Utility;

	/// <summary>
	/// Contains utilities for creating and parsing style paths for highlighting.
	/// </summary>
	public static class HighlightingUtility
	{

		/// <summary>
		/// Joins the specified palette and style titles to achieve a style path.
		/// </summary>
		/// <param name="paletteTitle">The title of the palette.</param>
		/// <param name="styleTitle">The title of the style.</param>
		/// <returns>A string combining the palette and style titles in the style
		/// path format.</returns>
		/// <exception cref="ArgumentException">Thrown if either of the arguments are <c>null</c> or empty.</exception>
		public static string JoinStylePath(string paletteTitle, string styleTitle)
		{
			// Empty titles are rejected because an empty part cannot be told apart from the "/"
			// form.
			if (string.IsNullOrEmpty(paletteTitle))
			{
				throw new ArgumentException("paletteTitle cannot be null or empty.", "paletteTitle");
			}

			if (string.IsNullOrEmpty(styleTitle))
			{
				throw new ArgumentException("styleTitle cannot be null or empty.", "styleTitle");
			}

			return EncodePart(paletteTitle) + "/" + EncodePart(styleTitle);
		}

		/// <summary>
		/// Splits a style path into palette and style titles.
		/// </summary>
		/// <param name="stylePath">The style path to split.</param>
		/// <param name="paletteTitle">An out param that will be set to the palette title.</param>
		/// <param name="styleTitle">An out param that will be set to the syle title.</param>
		/// <exception cref="ArgumentException">Thrown if the <paramref name="stylePath"/> is <c>null</c> or empty</exception>
		/// <exception cref="FormatException">Thrown if the <paramref name="stylePath"/> is in an incorrect format.</exception>
		/// <remarks>The format of a stylePath is &lt;palette_title&gt;/&lt;style_title&gt;
		/// or / if the item is a palette. If Either palette_title or style_title contain
		/// either of the characters {/ or \}, those characters will be escaped using the
		/// backslash character. For example: escaping / would look like this: \/. backslash
		/// characters would have to be doubled to escape them. For example \ would be 
		/// escaped like this \\.
		/// </remarks>
		public static void SplitStylePath(string stylePath, out string paletteTitle, out string styleTitle)
		{
			if (string.IsNullOrEmpty(stylePath))
			{
				throw new ArgumentException("stylePath cannot be null or empty.", "stylePath");
			}

			// ToList runs the lazy decoder here, so its FormatException for a trailing backslash
			// is thrown from this method.
			List<string> parts = DecodeParts(stylePath).ToList();

			// An unescaped slash must appear exactly once. "/" passes and gives two empty titles.
			// For example, Pal\/1/Yellow gives "Pal/1" and "Yellow".
			if (parts.Count != 2)
			{
				throw new FormatException(StringUtility.FormatInvariant(
						"stylePath, '{0}', is not in the correct format.", stylePath));
			}

			paletteTitle = parts[0];
			styleTitle = parts[1];
		}

		/// <summary>
		/// Tests whether a string is a valid style path.
		/// </summary>
		/// <param name="value">the string to test</param>
		/// <returns><c>true</c> if <paramref name="value"/> is a valid style path, otherwise <c>false</c>.</returns>
		public static bool IsStylePath(string value)
		{
			// Null or empty input raises ArgumentException, and a bad format raises
			// FormatException. Both are turned into false.
			try
			{
				string p, s;
				SplitStylePath(value, out p, out s);
				return true;
			}
			catch (FormatException)
			{
				return false;
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

		static string EncodePart(string part)
		{
			// Backslashes must be escaped before slashes. Otherwise the backslashes added for
			// slashes would be doubled. For example, a/b becomes a\/b, and a\b becomes a\\b.
			return part.Replace(@"\", @"\\").Replace("/", @"\/");
		}

		/// <summary>
		/// An escaped character is kept literally. Each unescaped slash ends a part, and the text
		/// after the last slash is always yielded as the final part.
		/// </summary>
		static IEnumerable<string> DecodeParts(string parts)
		{
			StringBuilder current = new StringBuilder();
			bool escaping = false;
			foreach (char c in parts)
			{
				if (escaping)
				{
					current.Append(c);
					escaping = false;
				}
				else if (c == '\\')
				{
					escaping = true;
				}
				else if (c == '/')
				{
					yield return current.ToString();
					current.Length = 0;
				}
				else
				{
					current.Append(c);
				}
			}

			if (escaping)
			{
				throw new FormatException("Style path ended with a backslash.");
			}

			yield return current.ToString();
		}
	}
}
