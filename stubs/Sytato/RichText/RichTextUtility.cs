// Stand-in for the maker's rich text library (Sytato.RichText): helpers that keep scope elements and their end
// elements together. Only what the guide sections (011) use.
using System;
using System.Collections.Generic;
using Sytato.Utility;

namespace Sytato.RichText
{
	/// <summary>
	/// Helpers for lists of rich text elements.
	/// </summary>
	public static class RichTextUtility
	{
		/// <summary>
		/// Adds the scope element; the end element that closes it is added when the returned object is disposed.
		/// </summary>
		public static IDisposable AddScopedElement(this ICollection<RichTextElement> elements, RichTextElement element)
		{
			if (elements == null)
				throw new ArgumentNullException(nameof(elements));
			if (element == null)
				throw new ArgumentNullException(nameof(element));
			elements.Add(element);
			return Scope.Create(() => elements.Add(new RichTextEndElement()));
		}

		/// <summary>
		/// Adds the scope element and, at once, the end element that closes it.
		/// </summary>
		public static void AddEmptyElement(this ICollection<RichTextElement> elements, RichTextElement element)
		{
			using (AddScopedElement(elements, element))
			{
			}
		}
	}
}
