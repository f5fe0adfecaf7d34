// Stand-in for the maker's utility library: string helpers that the guide sections (011) use.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Sytato.Utility
{
	public static partial class StringUtility
	{
		/// <summary>
		/// The positions of the character in the text.
		/// </summary>
		public static ReadOnlyCollection<int> GetIndexesOf(this string text, char ch)
		{
			var list = new List<int>();
			for (int nIndex = text.IndexOf(ch); nIndex >= 0; nIndex = text.IndexOf(ch, nIndex + 1))
				list.Add(nIndex);
			return list.AsReadOnly();
		}

		/// <summary>
		/// The strings joined pairwise by the format, whose {0} is what came before and {1} the next string (e.g.
		/// "{0}, {1}"); empty for no strings.
		/// </summary>
		public static string JoinFormat(this IEnumerable<string> strings, string format)
		{
			return strings.DefaultIfEmpty("").Aggregate((joined, next) => string.Format(format, joined, next));
		}

		/// <summary>
		/// The text, or the default for a null or empty text.
		/// </summary>
		public static string DefaultIfEmpty(this string text, string defaultText)
		{
			return string.IsNullOrEmpty(text) ? defaultText : text;
		}
	}
}
