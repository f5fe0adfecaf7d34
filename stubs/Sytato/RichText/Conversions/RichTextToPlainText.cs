// Stand-in for the maker's rich text library (Sytato.RichText.Conversions): rich text to plain text. Only what the
// guide sections (011) use.
using System;
using System.Collections.Generic;
using System.Text;
using Sytato.Utility.Threading;

namespace Sytato.RichText.Conversions
{
	/// <summary>
	/// How rich text is turned into plain text.
	/// </summary>
	public class RichTextToPlainTextSettings
	{
		/// <summary>
		/// Ends blocks with a space rather than a new line.
		/// </summary>
		public bool NewLinesAsSpaces { get; set; }
	}

	/// <summary>
	/// Turns rich text into plain text: the text of the runs, a tab for each tab and between table cells, and a new
	/// line after each block (paragraph, heading, block quote, table row).
	/// </summary>
	public static class RichTextToPlainText
	{
		/// <summary>
		/// The plain text of the rich text.
		/// </summary>
		public static string Convert(IEnumerable<RichTextElement> elements)
		{
			return Convert(elements, WorkState.None, new RichTextToPlainTextSettings());
		}

		/// <summary>
		/// The plain text of the rich text; stops early (with the text so far) when the work is cancelled.
		/// </summary>
		public static string Convert(IEnumerable<RichTextElement> elements, IWorkState state, RichTextToPlainTextSettings settings)
		{
			if (elements == null)
				throw new ArgumentNullException(nameof(elements));
			string strNewLine = settings != null && settings.NewLinesAsSpaces ? " " : "\r\n";
			var sb = new StringBuilder();
			var stackScopes = new Stack<RichTextElement>();
			bool bPendingNewLine = false;
			foreach (RichTextElement element in elements)
			{
				if (state != null && state.Canceled)
					break;

				if (element.IsEnd)
				{
					RichTextElement scope = stackScopes.Count == 0 ? null : stackScopes.Pop();
					if (scope is RichTextTableCell)
						sb.Append('\t');
					else if (scope is RichTextParagraph || scope is RichTextHeading || scope is RichTextBlockQuote || scope is RichTextTableRow)
						bPendingNewLine = sb.Length != 0;
					continue;
				}

				if (element.IsStart)
					stackScopes.Push(element);

				string strText = element is RichTextRun run ? run.Text : element is RichTextTab ? "\t" : null;
				if (string.IsNullOrEmpty(strText))
					continue;
				if (bPendingNewLine)
					sb.Append(strNewLine);
				bPendingNewLine = false;
				sb.Append(strText);
			}
			return sb.ToString();
		}
	}
}
