// Stand-in for the desktop program that hosts the guide sections (Sytato.DigitalLibrary): a resource as tests and
// examples fill it. Its text is a list of display articles (title, rich text, the references each covers); a position
// is an offset into the text of all articles one after another, as the library index counts it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.Utility;
using Sytato.RichText;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary
{
	/// <summary>
	/// An open resource.
	/// </summary>
	public partial class Resource : IDisposable
	{
		public Resource()
		{
		}

		public Resource(string resourceId)
		{
			ResourceId = resourceId;
		}

		/// <summary>
		/// The id of the resource.
		/// </summary>
		public string ResourceId { get; }

		/// <summary>
		/// The data type the resource is arranged by (a Bible's references, for example), or null.
		/// </summary>
		public DataType DataType { get; set; }

		/// <summary>
		/// The articles, in order.
		/// </summary>
		public ReadOnlyCollection<ResourceDisplayArticle> Articles => m_articles.AsReadOnly();

		/// <summary>
		/// The first article, or null.
		/// </summary>
		public ResourceDisplayArticle FirstDisplayArticle => m_articles.FirstOrDefault();

		/// <summary>
		/// The milestone indexes of the resource (headwords, topics, references).
		/// </summary>
		public List<ResourceMilestoneIndex> MilestoneIndexes { get; } = new List<ResourceMilestoneIndex>();

		/// <summary>
		/// Adds an article after the others.
		/// </summary>
		public ResourceDisplayArticle AddArticle(string articleId, string title, IEnumerable<RichTextElement> content, params DataTypeReference[] references)
		{
			int offset = m_articles.Count == 0 ? 0 : m_articles[m_articles.Count - 1].End;
			var article = new ResourceDisplayArticle(this, articleId, title, content, references, offset, m_articles.LastOrDefault());
			m_articles.Add(article);
			return article;
		}

		/// <summary>
		/// The article with the id, or null.
		/// </summary>
		public ResourceDisplayArticle GetDisplayArticle(string articleId)
		{
			return m_articles.FirstOrDefault(a => a.ArticleId == articleId);
		}

		public ResourcePosition CreatePositionFromIndexedOffset(int offset)
		{
			return new ResourcePosition(this, offset);
		}

		public ResourceTextRange CreateTextRangeFromIndexedOffset(int offset, int length)
		{
			return new ResourceTextRange(new ResourcePosition(this, offset), new ResourcePosition(this, offset + length));
		}

		/// <summary>
		/// The text of each article that covers the reference.
		/// </summary>
		public IEnumerable<ResourceTextRange> CreateTextRangesFromReference(DataTypeReference reference)
		{
			return m_articles.Where(a => a.References.Any(r => ReferencesIntersect(r, reference))).Select(a => a.TextRange).ToList();
		}

		/// <summary>
		/// Reads a position saved with ResourcePosition.SaveToString.
		/// </summary>
		public ResourcePosition LoadPosition(string savedPosition)
		{
			return new ResourcePosition(this, int.Parse(savedPosition, CultureInfo.InvariantCulture));
		}

		public virtual void Dispose()
		{
		}

		internal int Length => m_articles.Count == 0 ? 0 : m_articles[m_articles.Count - 1].End;

		internal ResourceDisplayArticle GetArticleAt(int offset)
		{
			return m_articles.LastOrDefault(a => a.Offset <= offset) ?? m_articles.FirstOrDefault();
		}

		internal string GetPlainText()
		{
			return string.Concat(m_articles.Select(a => a.PlainText));
		}

		protected internal static bool ReferencesIntersect(DataTypeReference a, DataTypeReference b)
		{
			if (a is BibleReference bibleA && b is BibleReference bibleB)
				return bibleA.Intersects(bibleB);
			return Equals(a, b);
		}

		readonly List<ResourceDisplayArticle> m_articles = new List<ResourceDisplayArticle>();
	}

	/// <summary>
	/// An article of a resource: what a reader shows as one unit.
	/// </summary>
	public sealed class ResourceDisplayArticle
	{
		internal ResourceDisplayArticle(Resource resource, string articleId, string title, IEnumerable<RichTextElement> content, IEnumerable<DataTypeReference> references, int offset, ResourceDisplayArticle previous)
		{
			Resource = resource;
			ArticleId = articleId;
			Title = title;
			Content = content.ToList().AsReadOnly();
			References = references.ToList().AsReadOnly();
			Offset = offset;
			PreviousArticle = previous;
			PlainText = string.Concat(Content.OfType<RichTextRun>().Select(r => r.Text));
		}

		public Resource Resource { get; }

		public string ArticleId { get; }

		public string Title { get; }

		/// <summary>
		/// The rich text of the article.
		/// </summary>
		public ReadOnlyCollection<RichTextElement> Content { get; }

		/// <summary>
		/// The references the article covers.
		/// </summary>
		public ReadOnlyCollection<DataTypeReference> References { get; }

		/// <summary>
		/// The article before this one, or null.
		/// </summary>
		public ResourceDisplayArticle PreviousArticle { get; }

		/// <summary>
		/// The start of the article.
		/// </summary>
		public ResourcePosition Position => new ResourcePosition(Resource, Offset);

		/// <summary>
		/// The whole article.
		/// </summary>
		public ResourceTextRange TextRange => new ResourceTextRange(Position, new ResourcePosition(Resource, End));

		internal int Offset { get; }

		internal int End => Offset + PlainText.Length;

		internal string PlainText { get; }
	}

	/// <summary>
	/// A place in a resource's text.
	/// </summary>
	public sealed class ResourcePosition : IEquatable<ResourcePosition>, IComparable<ResourcePosition>
	{
		public ResourcePosition(Resource resource, int offset)
		{
			Resource = resource;
			Offset = Math.Max(0, Math.Min(offset, resource.Length));
		}

		public Resource Resource { get; }

		/// <summary>
		/// The offset in the text of the resource.
		/// </summary>
		public int Offset { get; }

		/// <summary>
		/// The article the position is in.
		/// </summary>
		public ResourceDisplayArticle DisplayArticle => Resource.GetArticleAt(Offset);

		/// <summary>
		/// The table-of-contents entry the position is under: its article.
		/// </summary>
		public ResourceDisplayArticle ContentsEntry => DisplayArticle;

		/// <summary>
		/// The empty range at the position.
		/// </summary>
		public ResourceTextRange TextRange => new ResourceTextRange(this, this);

		/// <summary>
		/// The position the given number of units further on (back, if negative).
		/// </summary>
		public ResourcePosition Move(ResourceTextUnit unit, int count)
		{
			switch (unit)
			{
			case ResourceTextUnit.Character:
				return new ResourcePosition(Resource, Offset + count);
			case ResourceTextUnit.Word:
				{
					string text = Resource.GetPlainText();
					int offset = Offset;
					for (int i = 0; i < Math.Abs(count); i++)
						offset = count > 0 ? ResourceTextRange.NextWordStart(text, offset) : ResourceTextRange.PreviousWordStart(text, offset);
					return new ResourcePosition(Resource, offset);
				}
			default:
				{
					var articles = Resource.Articles;
					int index = articles.IndexOf(DisplayArticle) + count;
					if (index < 0)
						return new ResourcePosition(Resource, 0);
					return index >= articles.Count ? new ResourcePosition(Resource, Resource.Length) : articles[index].Position;
				}
			}
		}

		/// <summary>
		/// The range from the earlier of the two positions to the later.
		/// </summary>
		public ResourceTextRange Union(ResourcePosition other)
		{
			return this <= other ? new ResourceTextRange(this, other) : new ResourceTextRange(other, this);
		}

		/// <summary>
		/// The position as a string that Resource.LoadPosition reads.
		/// </summary>
		public string SaveToString()
		{
			return Offset.ToString(CultureInfo.InvariantCulture);
		}

		public bool Equals(ResourcePosition other)
		{
			return other != null && other.Resource.ResourceId == Resource.ResourceId && other.Offset == Offset;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as ResourcePosition);
		}

		public override int GetHashCode()
		{
			return Offset;
		}

		/// <summary>
		/// Orders positions by their offset, as the comparison operators do.
		/// </summary>
		public int CompareTo(ResourcePosition other)
		{
			return Offset.CompareTo(other.Offset);
		}

		public override string ToString()
		{
			return Resource.ResourceId + ":" + SaveToString();
		}

		public static bool operator <(ResourcePosition a, ResourcePosition b) => a.Offset < b.Offset;

		public static bool operator >(ResourcePosition a, ResourcePosition b) => a.Offset > b.Offset;

		public static bool operator <=(ResourcePosition a, ResourcePosition b) => a.Offset <= b.Offset;

		public static bool operator >=(ResourcePosition a, ResourcePosition b) => a.Offset >= b.Offset;
	}

	/// <summary>
	/// A stretch of a resource's text.
	/// </summary>
	public sealed class ResourceTextRange
	{
		public ResourceTextRange(ResourcePosition start, ResourcePosition end)
		{
			Start = start;
			End = end;
		}

		public ResourcePosition Start { get; }

		public ResourcePosition End { get; }

		public Resource Resource => Start.Resource;

		/// <summary>
		/// The start of the range.
		/// </summary>
		public ResourcePosition Position => Start;

		/// <summary>
		/// The start as the library index counts it.
		/// </summary>
		public int IndexedOffset => Start.Offset;

		/// <summary>
		/// The length as the library index counts it.
		/// </summary>
		public int IndexedLength => End.Offset - Start.Offset;

		/// <summary>
		/// The range that covers both ranges.
		/// </summary>
		public ResourceTextRange Union(ResourceTextRange other)
		{
			return new ResourceTextRange(Start <= other.Start ? Start : other.Start, End >= other.End ? End : other.End);
		}

		/// <summary>
		/// The range widened to whole units: words, or the articles it touches.
		/// </summary>
		public ResourceTextRange Expand(ResourceTextUnit unit)
		{
			if (unit == ResourceTextUnit.Character)
				return this;
			if (unit == ResourceTextUnit.Word)
			{
				string text = Resource.GetPlainText();
				int start = Start.Offset;
				while (start > 0 && char.IsLetterOrDigit(text[start - 1]))
					start--;
				int end = End.Offset;
				while (end < text.Length && char.IsLetterOrDigit(text[end]))
					end++;
				return new ResourceTextRange(new ResourcePosition(Resource, start), new ResourcePosition(Resource, end));
			}
			return new ResourceTextRange(Start.DisplayArticle.Position, new ResourcePosition(Resource, End.DisplayArticle.End));
		}

		public ReadOnlyCollection<RichTextElement> GetRichTextContent(IWorkState state)
		{
			return GetRichTextContent(null, state);
		}

		/// <summary>
		/// The rich text of the range: the elements of the articles it touches, with their text cut to the range.
		/// </summary>
		public ReadOnlyCollection<RichTextElement> GetRichTextContent(ResourceRichTextSettings settings, IWorkState state)
		{
			var list = new List<RichTextElement>();
			foreach (ResourceDisplayArticle article in Resource.Articles.Where(a => a.Offset <= End.Offset && a.End >= Start.Offset))
			{
				int offset = article.Offset;
				foreach (RichTextElement element in article.Content)
				{
					if (element is RichTextRun run)
					{
						int length = (run.Text ?? "").Length;
						int from = Math.Max(Start.Offset, offset) - offset;
						int to = Math.Min(End.Offset, offset + length) - offset;
						if (from == 0 && to == length)
							list.Add(run);
						else if (from < to)
							list.Add(new RichTextRun { Text = run.Text.Substring(from, to - from) });
						offset += length;
					}
					else
					{
						list.Add(element);
					}
				}
			}
			return list.AsReadOnly();
		}

		internal static int NextWordStart(string text, int offset)
		{
			while (offset < text.Length && char.IsLetterOrDigit(text[offset]))
				offset++;
			while (offset < text.Length && !char.IsLetterOrDigit(text[offset]))
				offset++;
			return offset;
		}

		internal static int PreviousWordStart(string text, int offset)
		{
			while (offset > 0 && !char.IsLetterOrDigit(text[offset - 1]))
				offset--;
			while (offset > 0 && char.IsLetterOrDigit(text[offset - 1]))
				offset--;
			return offset;
		}
	}

	/// <summary>
	/// A unit of text.
	/// </summary>
	public enum ResourceTextUnit
	{
		Character,
		Word,
		Block,
	}
}
