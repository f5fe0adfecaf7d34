// Stand-in for the desktop program that hosts the guide sections (Sytato.DigitalLibrary.Documents.*): the user's
// documents (handouts, clippings, word finds) as tests fill them, and their search. Plain: a document is found by the
// references it is tagged with and by the words of its text.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary.Documents.Handout;
using Sytato.DigitalLibrary.Documents.Searching;
using Sytato.DigitalLibrary.Searching;
using Sytato.Globalization;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Documents
{
	/// <summary>
	/// A kind of document.
	/// </summary>
	public sealed class DocumentKind
	{
		public DocumentKind(string name, string commerceId)
		{
			Name = name;
			CommerceId = commerceId;
		}

		public string Name { get; }

		/// <summary>
		/// The id under which the kind is sold, or null.
		/// </summary>
		public string CommerceId { get; }
	}

	/// <summary>
	/// A user's document.
	/// </summary>
	public abstract class Document : IDisposable
	{
		protected Document(string documentId)
		{
			DocumentId = documentId;
		}

		public string DocumentId { get; }

		public abstract DocumentKind Kind { get; }

		/// <summary>
		/// The references the document is tagged with.
		/// </summary>
		public List<DataTypeReference> References { get; } = new List<DataTypeReference>();

		/// <summary>
		/// The text the search looks in.
		/// </summary>
		public abstract string GetText();

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// What the document list knows of a document.
	/// </summary>
	public sealed class DocumentInfo
	{
		internal DocumentInfo(Document document)
		{
			m_document = document;
		}

		public string DocumentId => m_document.DocumentId;

		public DocumentKind Kind => m_document.Kind;

		public Document Open()
		{
			return m_document;
		}

		readonly Document m_document;
	}

	/// <summary>
	/// The results of a document search.
	/// </summary>
	public sealed class DocumentSearchResults
	{
		public DocumentSearchResults(IEnumerable<string> documents)
		{
			Documents = documents.ToList().AsReadOnly();
		}

		public ReadOnlyCollection<string> Documents { get; }
	}

	/// <summary>
	/// A search of the user's documents.
	/// </summary>
	public sealed class DocumentSearcher : IDisposable
	{
		internal DocumentSearcher(DocumentManager manager)
		{
			Manager = manager;
		}

		internal DocumentManager Manager { get; }

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// The user's documents.
	/// </summary>
	public sealed class DocumentManager
	{
		public void AddDocument(Document document)
		{
			m_documents.Add(document);
		}

		public DocumentInfo GetDocumentInfo(string documentId)
		{
			Document document = m_documents.FirstOrDefault(d => d.DocumentId == documentId);
			return document == null ? null : new DocumentInfo(document);
		}

		/// <summary>
		/// The documents of the kind tagged with a reference that touches the given one.
		/// </summary>
		public ReadOnlyCollection<DocumentInfo> GetDocuments(DocumentKind kind, DataTypeReference reference)
		{
			return m_documents.Where(d => d.Kind == kind && d.References.Any(r => Resource.ReferencesIntersect(r, reference))).Select(d => new DocumentInfo(d)).ToList().AsReadOnly();
		}

		/// <summary>
		/// The ids of the documents tagged with a reference that touches the given one (a page of them, counting
		/// pages from one), with their number.
		/// </summary>
		public TupleStruct<DocumentSearchResults, int> SearchForDocumentsWithReference(DataTypeReference reference, int page, int pageSize, IWorkState workState)
		{
			var ids = m_documents.Where(d => d.References.Any(r => Resource.ReferencesIntersect(r, reference))).Select(d => d.DocumentId).ToList();
			return TupleStruct.Create(new DocumentSearchResults(ids.Skip((page - 1) * pageSize).Take(pageSize)), ids.Count);
		}

		public DocumentSearcher CreateSearcher()
		{
			return new DocumentSearcher(this);
		}

		internal IEnumerable<Document> Documents => m_documents;

		readonly List<Document> m_documents = new List<Document>();
	}
}

namespace Sytato.DigitalLibrary.Documents.Searching
{
	/// <summary>
	/// Finds the documents whose text has every word of a query.
	/// </summary>
	public sealed class DocumentsByRelevanceSearcher
	{
		public DocumentsByRelevanceSearcher(DocumentSearcher searcher, Query query)
		{
			m_searcher = searcher;
			m_query = query;
		}

		public DocumentSearchResults GetResults(IWorkState workState, int resultIndex, int pageSize, out SearchResultSummary summary)
		{
			var words = (m_query.Text ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			var ids = m_searcher.Manager.Documents
				.Where(d => words.Length != 0 && words.All(w => d.GetText().IndexOf(w, StringComparison.CurrentCultureIgnoreCase) >= 0))
				.Select(d => d.DocumentId).ToList();
			summary = new SearchResultSummary(ids.Count);
			return new DocumentSearchResults(ids.Skip(resultIndex).Take(pageSize));
		}

		readonly DocumentSearcher m_searcher;
		readonly Query m_query;
	}
}

namespace Sytato.DigitalLibrary.Documents.Clippings
{
	/// <summary>
	/// A clipping: text the user kept, with its citation.
	/// </summary>
	public sealed class Clipping
	{
		public Clipping(IEnumerable<RichTextElement> title, IEnumerable<RichTextElement> content, IEnumerable<RichTextElement> citation, IEnumerable<DataTypeReference> references)
		{
			Title = title.ToList().AsReadOnly();
			Content = content.ToList().AsReadOnly();
			Citation = citation.ToList().AsReadOnly();
			References = references.ToList().AsReadOnly();
		}

		public ReadOnlyCollection<RichTextElement> Title { get; }

		public ReadOnlyCollection<RichTextElement> Content { get; }

		public ReadOnlyCollection<RichTextElement> Citation { get; }

		public ReadOnlyCollection<DataTypeReference> References { get; }

		internal string Text => string.Concat(Title.Concat(Content).OfType<RichTextRun>().Select(r => r.Text));
	}

	/// <summary>
	/// A document of clippings.
	/// </summary>
	public sealed class ClippingsDocument : Document
	{
		public static DocumentKind DocumentKind { get; } = new DocumentKind("clippings", null);

		public ClippingsDocument(string documentId)
			: base(documentId)
		{
		}

		public override DocumentKind Kind => DocumentKind;

		public List<Clipping> Clippings { get; } = new List<Clipping>();

		public override string GetText() => string.Join(" ", Clippings.Select(c => c.Text));

		public IEnumerable<Clipping> GetClippingsWithReference(DataTypeReference reference)
		{
			return Clippings.Where(c => c.References.Any(r => Resource.ReferencesIntersect(r, reference))).ToList();
		}

		public IEnumerable<Clipping> GetClippingsMatchingText(string text)
		{
			return Clippings.Where(c => !string.IsNullOrEmpty(text) && c.Text.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0).ToList();
		}
	}
}

namespace Sytato.DigitalLibrary.Documents.Handout
{
	/// <summary>
	/// How a handout prints.
	/// </summary>
	public sealed class HandoutPrintSettings
	{
		public static HandoutPrintSettings Default { get; } = new HandoutPrintSettings();
	}

	/// <summary>
	/// What a handout is searched for: a passage and/or a text.
	/// </summary>
	public sealed class HandoutItemSearchData
	{
		public HandoutItemSearchData(BibleReference reference)
		{
			Reference = reference;
		}

		public BibleReference Reference { get; }

		public string Text { get; set; }
	}

	/// <summary>
	/// An item of a handout.
	/// </summary>
	public abstract class HandoutItem
	{
	}

	/// <summary>
	/// Text taken from a resource or a clipping.
	/// </summary>
	public sealed class TextExcerptHandoutItem : HandoutItem
	{
		public TextExcerptHandoutItem(IEnumerable<RichTextElement> title, IEnumerable<RichTextElement> content, IEnumerable<RichTextElement> citation)
		{
			Title = title.ToList().AsReadOnly();
			Content = content.ToList().AsReadOnly();
			Citation = citation.ToList().AsReadOnly();
		}

		public ReadOnlyCollection<RichTextElement> Title { get; }

		public ReadOnlyCollection<RichTextElement> Content { get; }

		public ReadOnlyCollection<RichTextElement> Citation { get; }
	}

	/// <summary>
	/// Where an image item's image comes from.
	/// </summary>
	public abstract class HandoutImageData
	{
	}

	public sealed class PeopleImageData : HandoutImageData
	{
		public PeopleImageData(string diagramId)
		{
			DiagramId = diagramId;
		}

		public string DiagramId { get; }
	}

	public sealed class MapImageData : HandoutImageData
	{
		public MapImageData(string mapId)
		{
			MapId = mapId;
		}

		public string MapId { get; }
	}

	public sealed class ResourceImageData : HandoutImageData
	{
		public ResourceImageData(string resourceId, string mediaName)
		{
			ResourceId = resourceId;
			MediaName = mediaName;
		}

		public string ResourceId { get; }

		public string MediaName { get; }
	}

	/// <summary>
	/// An image with its title, description, credits and copyright.
	/// </summary>
	public abstract class ImageHandoutItem : HandoutItem
	{
		protected ImageHandoutItem(IEnumerable<RichTextElement> title, IEnumerable<RichTextElement> description, IEnumerable<RichTextElement> credits, IEnumerable<RichTextElement> copyright, HandoutImageData imageData)
		{
			Title = (title ?? Enumerable.Empty<RichTextElement>()).ToList().AsReadOnly();
			Description = (description ?? Enumerable.Empty<RichTextElement>()).ToList().AsReadOnly();
			Credits = (credits ?? Enumerable.Empty<RichTextElement>()).ToList().AsReadOnly();
			Copyright = (copyright ?? Enumerable.Empty<RichTextElement>()).ToList().AsReadOnly();
			ImageData = imageData;
		}

		public ReadOnlyCollection<RichTextElement> Title { get; }

		public ReadOnlyCollection<RichTextElement> Description { get; }

		public ReadOnlyCollection<RichTextElement> Credits { get; }

		public ReadOnlyCollection<RichTextElement> Copyright { get; }

		public HandoutImageData ImageData { get; }
	}

	public sealed class PeopleHandoutItem : ImageHandoutItem
	{
		public PeopleHandoutItem(IEnumerable<RichTextElement> title, IEnumerable<RichTextElement> description, IEnumerable<RichTextElement> credits, IEnumerable<RichTextElement> copyright, PeopleImageData imageData)
			: base(title, description, credits, copyright, imageData)
		{
		}
	}

	public sealed class MapHandoutItem : ImageHandoutItem
	{
		public MapHandoutItem(IEnumerable<RichTextElement> title, IEnumerable<RichTextElement> description, IEnumerable<RichTextElement> credits, IEnumerable<RichTextElement> copyright, MapImageData imageData)
			: base(title, description, credits, copyright, imageData)
		{
		}
	}

	public sealed class MediaHandoutItem : ImageHandoutItem
	{
		public MediaHandoutItem(IEnumerable<RichTextElement> title, IEnumerable<RichTextElement> description, IEnumerable<RichTextElement> credits, IEnumerable<RichTextElement> copyright, ResourceImageData imageData)
			: base(title, description, credits, copyright, imageData)
		{
		}
	}

	public sealed class WordFindHandoutItem : ImageHandoutItem
	{
		public WordFindHandoutItem(IEnumerable<RichTextElement> title, IEnumerable<RichTextElement> description, IEnumerable<RichTextElement> credits, IEnumerable<RichTextElement> copyright, WordFind.WordFindImageData imageData)
			: base(title, description, credits, copyright, imageData)
		{
		}
	}

	/// <summary>
	/// The content of a handout.
	/// </summary>
	public sealed class HandoutData
	{
		public HandoutData(string documentId, string title, string subtitle, string author, DateTime date, ReadOnlyCollection<HandoutItem> items, HandoutPrintSettings printSettings, BibleReference[] references)
		{
			DocumentId = documentId;
			Title = title;
			Subtitle = subtitle;
			Author = author;
			Date = date;
			Items = items;
			PrintSettings = printSettings;
			References = references.ToList().AsReadOnly();
		}

		public string DocumentId { get; }

		public string Title { get; }

		public string Subtitle { get; }

		public string Author { get; }

		public DateTime Date { get; }

		public ReadOnlyCollection<HandoutItem> Items { get; }

		public HandoutPrintSettings PrintSettings { get; }

		public ReadOnlyCollection<BibleReference> References { get; }
	}

	/// <summary>
	/// A saved handout.
	/// </summary>
	public sealed class HandoutDocument : Document
	{
		public static DocumentKind DocumentKind { get; } = new DocumentKind("handout", null);

		public HandoutDocument(string documentId, HandoutData data)
			: base(documentId)
		{
			m_data = data;
			References.AddRange(data.References);
		}

		public override DocumentKind Kind => DocumentKind;

		public HandoutData GetData() => m_data;

		public override string GetText() => m_data.Title;

		readonly HandoutData m_data;
	}
}

namespace Sytato.DigitalLibrary.Documents.WordFind
{
	public enum WordFindSize
	{
		Default,
	}

	public enum WordListDisplay
	{
		SplitLists,
	}

	/// <summary>
	/// A word-find puzzle: its title, passages, culture and the words to find.
	/// </summary>
	public sealed class WordFindData
	{
		public WordFindData(string title, ReadOnlyCollection<DataTypeReference> references, Culture culture, object words, object grid, object instructions, object fontFamily, object fontSize, object answerKey,
			WordFindSize size, WordListDisplay wordListDisplay, bool allowBackwards, bool allowDiagonal, bool allowVertical, bool allowHorizontal)
		{
			Title = title;
			References = references;
			Culture = culture;
			Size = size;
			WordListDisplay = wordListDisplay;
			AllowBackwards = allowBackwards;
			AllowDiagonal = allowDiagonal;
			AllowVertical = allowVertical;
			AllowHorizontal = allowHorizontal;
			Words = ((words as IEnumerable<string>) ?? Enumerable.Empty<string>()).ToList().AsReadOnly();
		}

		public string Title { get; }

		public ReadOnlyCollection<DataTypeReference> References { get; }

		public Culture Culture { get; }

		public WordFindSize Size { get; }

		public WordListDisplay WordListDisplay { get; }

		public bool AllowBackwards { get; }

		public bool AllowDiagonal { get; }

		public bool AllowVertical { get; }

		public bool AllowHorizontal { get; }

		public ReadOnlyCollection<string> Words { get; }

		/// <summary>
		/// The puzzle with the words of the passages in the Bible: the distinct words of four letters or more, in
		/// order.
		/// </summary>
		public WordFindData UpdateWordsFromReferences(Resource bible, IWorkState workState)
		{
			var words = References.SelectMany(r => WordBreaker.GetWords(Utility.BibleUtility.GetBibleTextForReference(bible, r, workState), Culture))
				.Select(w => w.ToString().ToUpper(Culture.ResourceCultureInfo)).Where(w => w.Length >= 4).Distinct().ToList();
			return new WordFindData(Title, References, Culture, words, null, null, null, null, null, Size, WordListDisplay, AllowBackwards, AllowDiagonal, AllowVertical, AllowHorizontal);
		}
	}

	public sealed class WordFindImageData : Handout.HandoutImageData
	{
		public WordFindImageData(WordFindData data, bool showAnswers)
		{
			Data = data;
			ShowAnswers = showAnswers;
		}

		public WordFindData Data { get; }

		public bool ShowAnswers { get; }
	}

	/// <summary>
	/// A saved word find.
	/// </summary>
	public static class WordFindDocument
	{
		public static DocumentKind DocumentKind { get; } = new DocumentKind("wordfind", "wordfind");
	}
}
