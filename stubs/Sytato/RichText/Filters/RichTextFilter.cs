// Stand-in for the maker's rich text library (Sytato.RichText.Filters): filters that turn one list of rich text
// elements into another, and the chain that runs several in order. Only what the guide sections (011) use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sytato.RichText.Filters
{
	/// <summary>
	/// Turns rich text into other rich text; the input is left unchanged.
	/// </summary>
	public abstract class RichTextFilter
	{
		/// <summary>
		/// The filtered rich text.
		/// </summary>
		public abstract IEnumerable<RichTextElement> Execute(IEnumerable<RichTextElement> elements);

		/// <summary>
		/// Walks the elements and pairs each end element with the scope element it closes; the callback returns
		/// whether the element is kept, and an end element is kept exactly when its scope element was.
		/// </summary>
		protected static IEnumerable<RichTextElement> KeepScopes(IEnumerable<RichTextElement> elements, Func<RichTextElement, bool> keep)
		{
			if (elements == null)
				throw new ArgumentNullException(nameof(elements));
			var stackKept = new Stack<bool>();
			foreach (RichTextElement element in elements)
			{
				if (element.IsEnd)
				{
					if (stackKept.Count == 0 || stackKept.Pop())
						yield return element;
					continue;
				}

				bool bKeep = keep(element);
				if (element.IsStart)
					stackKept.Push(bKeep);
				if (bKeep)
					yield return element;
			}
		}
	}

	/// <summary>
	/// Runs its filters in order, each on the output of the one before.
	/// </summary>
	public class RichTextFilterChain : RichTextFilter
	{
		/// <summary>
		/// The filters, in the order they run.
		/// </summary>
		public List<RichTextFilter> Filters { get; } = new List<RichTextFilter>();

		public override IEnumerable<RichTextElement> Execute(IEnumerable<RichTextElement> elements)
		{
			return Filters.Aggregate(elements, (current, filter) => filter.Execute(current));
		}
	}

	/// <summary>
	/// Removes the elements for which the callback returns true; removing a scope element removes its end element, and
	/// keeps what it holds.
	/// </summary>
	public class RichTextRemoveElementsFilter : RichTextFilter
	{
		/// <summary>
		/// Returns true for an element to remove. It is not called for end elements.
		/// </summary>
		public Func<RichTextElement, bool> RemoveElementCallback { get; set; }

		public override IEnumerable<RichTextElement> Execute(IEnumerable<RichTextElement> elements)
		{
			Func<RichTextElement, bool> callback = RemoveElementCallback;
			return KeepScopes(elements, element => callback == null || !callback(element));
		}
	}

	/// <summary>
	/// Removes the scope elements of type T and their end elements; what they hold is kept.
	/// </summary>
	public class RichTextStripStartAndMatchingEndFilter<T> : RichTextFilter
		where T : RichTextElement
	{
		public override IEnumerable<RichTextElement> Execute(IEnumerable<RichTextElement> elements)
		{
			return KeepScopes(elements, element => !(element is T));
		}
	}
}
