// Stand-in for the maker's rich text library (Sytato.RichText): rich text is a flat list of elements in which an
// element that opens a scope (paragraph, table, link...) is closed by a later RichTextEndElement. Only what the guide
// sections (011) use.
namespace Sytato.RichText
{
	/// <summary>
	/// An element of rich text.
	/// </summary>
	public abstract class RichTextElement
	{
		/// <summary>
		/// True for an element that opens a scope, closed by a matching <see cref="RichTextEndElement"/>; most elements
		/// do. Leaf elements (runs, tabs, media) override this to return false.
		/// </summary>
		public virtual bool IsStart => true;

		/// <summary>
		/// True for the element that closes the innermost open scope.
		/// </summary>
		public virtual bool IsEnd => false;

		/// <summary>
		/// A shallow copy of the element, for filters that change formatting without touching their input.
		/// </summary>
		internal RichTextElement Clone()
		{
			return (RichTextElement) MemberwiseClone();
		}
	}

	/// <summary>
	/// Closes the innermost open scope.
	/// </summary>
	public sealed class RichTextEndElement : RichTextElement
	{
		public override bool IsStart => false;

		public override bool IsEnd => true;
	}
}
