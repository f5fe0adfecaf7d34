// Stand-in for the maker's rich text library (Sytato.RichText.Filters): filters that select, merge and simplify rich
// text. Only what the guide sections (011) use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sytato.RichText.Filters
{
	/// <summary>
	/// Keeps only the content of the named fields (<see cref="RichTextField"/>); the field elements themselves and
	/// everything outside them are dropped.
	/// </summary>
	public class RichTextIncludeFieldsFilter : RichTextFilter
	{
		/// <summary>
		/// The names of the fields whose content is kept.
		/// </summary>
		public HashSet<string> Fields { get; } = new HashSet<string>();

		public override IEnumerable<RichTextElement> Execute(IEnumerable<RichTextElement> elements)
		{
			if (elements == null)
				throw new ArgumentNullException(nameof(elements));
			// For each open scope: whether it is an included field.
			var stackIncluded = new Stack<bool>();
			int nIncludedDepth = 0;
			foreach (RichTextElement element in elements)
			{
				if (element.IsEnd)
				{
					bool bIncludedField = stackIncluded.Count != 0 && stackIncluded.Pop();
					if (bIncludedField)
						nIncludedDepth--;
					else if (nIncludedDepth > 0)
						yield return element;
					continue;
				}

				var field = element as RichTextField;
				bool bIncluded = field != null && Fields.Contains(field.Name);
				if (element.IsStart)
					stackIncluded.Push(bIncluded);
				if (bIncluded)
					nIncludedDepth++;
				else if (nIncludedDepth > 0)
					yield return element;
			}
		}
	}

	/// <summary>
	/// Replaces each interlinear run with the content of its top (first) interlinear line, so the line is shown as
	/// the text; a run without lines keeps its own content.
	/// </summary>
	public class RichTextInterlinearTopLineFilter : RichTextFilter
	{
		public override IEnumerable<RichTextElement> Execute(IEnumerable<RichTextElement> elements)
		{
			if (elements == null)
				throw new ArgumentNullException(nameof(elements));
			var result = new List<RichTextElement>();
			var source = elements.ToList();
			int nIndex = 0;
			while (nIndex < source.Count)
			{
				RichTextElement element = source[nIndex];
				if (!(element is RichTextInterlinearRun))
				{
					result.Add(element);
					nIndex++;
					continue;
				}

				int nEnd = FindEnd(source, nIndex);
				List<RichTextElement> listOwn = new List<RichTextElement>();
				List<RichTextElement> listTopLine = null;
				int nChild = nIndex + 1;
				while (nChild < nEnd)
				{
					RichTextElement child = source[nChild];
					if (child is RichTextInterlinearLine)
					{
						int nChildEnd = FindEnd(source, nChild);
						if (listTopLine == null)
							listTopLine = Execute(source.Skip(nChild + 1).Take(nChildEnd - nChild - 1)).ToList();
						nChild = nChildEnd + 1;
						continue;
					}

					int nNext = child.IsStart ? FindEnd(source, nChild) + 1 : nChild + 1;
					listOwn.AddRange(source.Skip(nChild).Take(nNext - nChild));
					nChild = nNext;
				}

				result.AddRange(listTopLine ?? Execute(listOwn));
				nIndex = nEnd + 1;
			}
			return result;
		}

		// The index of the end element that closes the scope element at nStart (or the end of the list).
		private static int FindEnd(List<RichTextElement> elements, int nStart)
		{
			int nDepth = 0;
			for (int nIndex = nStart; nIndex < elements.Count; nIndex++)
			{
				if (elements[nIndex].IsStart)
					nDepth++;
				else if (elements[nIndex].IsEnd && --nDepth == 0)
					return nIndex;
			}
			return elements.Count;
		}
	}

	/// <summary>
	/// Joins adjacent runs of the same formatting into one run.
	/// </summary>
	public class RichTextMergeRunsFilter : RichTextFilter
	{
		public override IEnumerable<RichTextElement> Execute(IEnumerable<RichTextElement> elements)
		{
			if (elements == null)
				throw new ArgumentNullException(nameof(elements));
			RichTextRun runPending = null;
			foreach (RichTextElement element in elements)
			{
				var run = element as RichTextRun;
				if (run != null && runPending != null && HasSameFormatting(run, runPending))
				{
					runPending.Text = (runPending.Text ?? "") + (run.Text ?? "");
					continue;
				}

				if (runPending != null)
					yield return runPending;
				runPending = null;

				if (run != null)
					runPending = (RichTextRun) run.Clone();
				else
					yield return element;
			}
			if (runPending != null)
				yield return runPending;
		}

		private static bool HasSameFormatting(RichTextRun left, RichTextRun right)
		{
			return left.GetType() == right.GetType() && left.FontBold == right.FontBold && left.FontItalic == right.FontItalic &&
				Equals(left.FontColor, right.FontColor) && Equals(left.BackgroundColor, right.BackgroundColor) &&
				Equals(left.Language, right.Language) && left.Tag == right.Tag;
		}
	}

	/// <summary>
	/// Removes the kinds of formatting that are not allowed (all are allowed until set otherwise).
	/// </summary>
	public class RichTextFormattingFilter : RichTextFilter
	{
		public bool AllowFontBold { get; set; } = true;

		public bool AllowFontItalic { get; set; } = true;

		public bool AllowMargin { get; set; } = true;

		public bool AllowTextIndent { get; set; } = true;

		public override IEnumerable<RichTextElement> Execute(IEnumerable<RichTextElement> elements)
		{
			if (elements == null)
				throw new ArgumentNullException(nameof(elements));
			foreach (RichTextElement element in elements)
			{
				switch (element)
				{
				case RichTextRun run when (!AllowFontBold && run.FontBold) || (!AllowFontItalic && run.FontItalic):
					var runCopy = (RichTextRun) run.Clone();
					runCopy.FontBold = runCopy.FontBold && AllowFontBold;
					runCopy.FontItalic = runCopy.FontItalic && AllowFontItalic;
					yield return runCopy;
					break;
				case RichTextSpan span when !AllowFontBold && span.FontBold:
					var spanCopy = (RichTextSpan) span.Clone();
					spanCopy.FontBold = false;
					yield return spanCopy;
					break;
				case RichTextHeading heading when (!AllowFontBold && heading.FontBold.HasValue) || (!AllowMargin && heading.Margin.HasValue):
					var headingCopy = (RichTextHeading) heading.Clone();
					if (!AllowFontBold)
						headingCopy.FontBold = null;
					if (!AllowMargin)
						headingCopy.Margin = null;
					yield return headingCopy;
					break;
				case RichTextParagraph paragraph when (!AllowMargin && paragraph.Margin.HasValue) || (!AllowTextIndent && paragraph.TextIndent.HasValue):
					var paragraphCopy = (RichTextParagraph) paragraph.Clone();
					if (!AllowMargin)
						paragraphCopy.Margin = null;
					if (!AllowTextIndent)
						paragraphCopy.TextIndent = null;
					yield return paragraphCopy;
					break;
				default:
					yield return element;
					break;
				}
			}
		}
	}
}
