// Stand-in for the desktop program that hosts the guide sections (Sytato.DigitalLibrary.Searching,
// Sytato.SearchEngine): queries and the searches of the library indexes. Plain: an index searches the articles of the
// resources a test or example adds to it, by the references each article covers and by the words of its title and
// text; there is no ranking beyond the order the resources were added in.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary.Searching;
using Sytato.Globalization;
using Sytato.Utility;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Searching
{
	/// <summary>
	/// How a reference term matches the references of an article.
	/// </summary>
	public enum DataTypeReferenceMatch
	{
		ContainedOrOverlapping,
		IncludesCompletely,
		Similar,
	}

	/// <summary>
	/// Who wrote a phrase.
	/// </summary>
	public enum PhraseOrigin
	{
		UserGenerated,
	}

	/// <summary>
	/// Whether text is matched as typed or after folding.
	/// </summary>
	public enum TextMatch
	{
		None,
		Text,
	}

	/// <summary>
	/// A term of a query.
	/// </summary>
	public abstract class QueryTerm
	{
		/// <summary>
		/// A term that matches the articles covering the reference.
		/// </summary>
		public static QueryTerm CreateForConvertedReferences(BibleReference reference, DataTypeReferenceMatch match)
		{
			return new ReferenceQueryTerm(reference, match);
		}

		internal abstract bool Matches(ResourceDisplayArticle article, out int offset);
	}

	/// <summary>
	/// A term that matches articles by the references they cover.
	/// </summary>
	public sealed class ReferenceQueryTerm : QueryTerm
	{
		public ReferenceQueryTerm(DataTypeReference reference, DataTypeReferenceMatch match)
		{
			Reference = reference;
			Match = match;
		}

		public DataTypeReference Reference { get; }

		public DataTypeReferenceMatch Match { get; }

		internal override bool Matches(ResourceDisplayArticle article, out int offset)
		{
			offset = article.Offset;
			return article.References.Any(r => Resource.ReferencesIntersect(r, Reference));
		}
	}

	/// <summary>
	/// A word.
	/// </summary>
	public sealed class TextQueryTerm : QueryTerm
	{
		public TextQueryTerm(string text, IEnumerable<QueryTermFields> fields = null)
		{
			Text = text;
			Fields = (fields ?? Enumerable.Empty<QueryTermFields>()).ToList().AsReadOnly();
		}

		public string Text { get; }

		/// <summary>
		/// The fields the word is looked for in; none means the text of the article.
		/// </summary>
		public ReadOnlyCollection<QueryTermFields> Fields { get; }

		internal bool InHeading => Fields.Any(f => f.Fields.Contains("heading"));

		internal override bool Matches(ResourceDisplayArticle article, out int offset)
		{
			return SearchText.Find(article, Text, InHeading, out offset);
		}
	}

	/// <summary>
	/// Words one after another.
	/// </summary>
	public sealed class PhraseQueryTerm : QueryTerm
	{
		public PhraseQueryTerm(PhraseOrigin origin, IEnumerable<QueryTerm> terms)
		{
			Origin = origin;
			Terms = terms.ToList().AsReadOnly();
		}

		public PhraseOrigin Origin { get; }

		public ReadOnlyCollection<QueryTerm> Terms { get; }

		internal override bool Matches(ResourceDisplayArticle article, out int offset)
		{
			var words = Terms.OfType<TextQueryTerm>().ToList();
			return SearchText.Find(article, string.Join(" ", words.Select(w => w.Text)), words.Any(w => w.InHeading), out offset);
		}
	}

	/// <summary>
	/// The fields a term is looked for in.
	/// </summary>
	public sealed class QueryTermFields
	{
		public QueryTermFields(IEnumerable<string> fields, QueryTermFieldMatch match)
		{
			Fields = fields.ToList().AsReadOnly();
			Match = match;
		}

		public ReadOnlyCollection<string> Fields { get; }

		public QueryTermFieldMatch Match { get; }
	}

	/// <summary>
	/// How the fields of a term match.
	/// </summary>
	public enum QueryTermFieldMatch
	{
		Any,
	}

	/// <summary>
	/// A node of a query's tree.
	/// </summary>
	public abstract class QueryNode
	{
		internal abstract bool Matches(ResourceDisplayArticle article, out int offset);
	}

	/// <summary>
	/// The resources a query is limited to.
	/// </summary>
	public sealed class ResourceListResourceRange
	{
		public ResourceListResourceRange(IEnumerable<string> resourceIds)
		{
			ResourceIds = resourceIds.ToList().AsReadOnly();
		}

		public ReadOnlyCollection<string> ResourceIds { get; }
	}

	/// <summary>
	/// Where a query looks: every resource, or the resources of a list.
	/// </summary>
	public sealed class QueryRange
	{
		public QueryRange()
		{
		}

		public QueryRange(ResourceListResourceRange resources)
		{
			Resources = resources;
		}

		/// <summary>
		/// The resources, or null for every resource.
		/// </summary>
		public ResourceListResourceRange Resources { get; }
	}

	/// <summary>
	/// A query: its text, its tree, and where it looks.
	/// </summary>
	public sealed class Query
	{
		public Query(string text, QueryNode node, QueryRange range)
		{
			Text = text;
			Node = node;
			Range = range;
		}

		public string Text { get; }

		public QueryNode Node { get; }

		public QueryRange Range { get; }
	}

	/// <summary>
	/// The number of hits of a search.
	/// </summary>
	public sealed class SearchResultSummary
	{
		public SearchResultSummary(int hitCount)
		{
			HitCount = hitCount;
		}

		public int HitCount { get; }
	}

	/// <summary>
	/// One hit in a resource.
	/// </summary>
	public sealed class ResourceHitSearchResult
	{
		public ResourceHitSearchResult(int offset)
		{
			Offset = offset;
		}

		public int Offset { get; }
	}

	/// <summary>
	/// The hits in one resource.
	/// </summary>
	public sealed class ResourceHitsSearchResult
	{
		public ResourceHitsSearchResult(string resourceId, IEnumerable<ResourceHitSearchResult> hits)
		{
			ResourceId = resourceId;
			Hits = hits.ToList().AsReadOnly();
		}

		public string ResourceId { get; }

		public ReadOnlyCollection<ResourceHitSearchResult> Hits { get; }
	}

	/// <summary>
	/// The hits of a search, by resource.
	/// </summary>
	public sealed class HitsByResourceResults
	{
		public HitsByResourceResults(IEnumerable<ResourceHitsSearchResult> resources)
		{
			Resources = resources.ToList().AsReadOnly();
		}

		public ReadOnlyCollection<ResourceHitsSearchResult> Resources { get; }
	}

	/// <summary>
	/// A search whose hits come by resource.
	/// </summary>
	public interface IHitsByResourceSearcher
	{
		HitsByResourceResults GetResults(IWorkState workState, int resultIndex, int pageSize, out SearchResultSummary summaryResult);
	}

	/// <summary>
	/// Searches a library index and gives the hits by resource, the resources ordered by id with the comparer.
	/// </summary>
	public sealed class HitsByResourceLibrarySearcher : IHitsByResourceSearcher
	{
		public HitsByResourceLibrarySearcher(LibraryIndex libraryIndex, IComparer<string> resourceIdComparer, Query query)
		{
			m_libraryIndex = libraryIndex;
			m_comparer = resourceIdComparer;
			m_query = query;
		}

		public HitsByResourceResults GetResults(IWorkState workState, int resultIndex, int pageSize, out SearchResultSummary summaryResult)
		{
			var results = m_libraryIndex.Search(m_query.Node, m_query.Range?.Resources?.ResourceIds)
				.OrderBy(r => r.DocumentId, m_comparer)
				.Select(r => new ResourceHitsSearchResult(r.DocumentId, r.Hits.Select(h => new ResourceHitSearchResult(h.Offset))))
				.ToList();
			summaryResult = new SearchResultSummary(results.Sum(r => r.Hits.Count));
			return new HitsByResourceResults(results.Skip(resultIndex).Take(pageSize));
		}

		readonly LibraryIndex m_libraryIndex;
		readonly IComparer<string> m_comparer;
		readonly Query m_query;
	}

	/// <summary>
	/// Searches a library index for the resources most relevant to a query.
	/// </summary>
	public static class LibraryRelevanceSearcher
	{
		/// <summary>
		/// The results in the given resources (all if null), in the order of the resource ids given, at most the
		/// given number.
		/// </summary>
		public static ReadOnlyCollection<SearchResult> GetSearchResults(IWorkState workState, LibraryIndex libraryIndex, IEnumerable<string> resourceIds, QueryNode query, int maxResults)
		{
			var ids = resourceIds?.ToList();
			var results = libraryIndex.Search(query, ids);
			if (ids != null)
				results = results.OrderBy(r => ids.IndexOf(r.DocumentId)).ToList();
			return results.Take(maxResults).ToList().AsReadOnly();
		}
	}

	/// <summary>
	/// Builds a query of the words of a text.
	/// </summary>
	public sealed class BasicQueryBuilder
	{
		public Query BuildQuery(string text, QueryRange range, ViewModels.TextMatchSettings settings)
		{
			// A Bible reference in angle brackets looks for the articles on the reference.
			if (text.StartsWith("<") && text.EndsWith(">"))
				return new Query(text, new TermQueryNode(QueryTerm.CreateForConvertedReferences((BibleReference) CommonDataTypes.Bible.CurrentCultureFormatInfo.ParseReferences(text.Substring(1, text.Length - 2))[0].Reference, DataTypeReferenceMatch.Similar)), range);
			return new Query(text, Sytato.SearchEngine.Parser.QueryParser.ParseWords(text), range);
		}
	}

	static class SearchText
	{
		public static bool Find(ResourceDisplayArticle article, string text, bool inHeading, out int offset)
		{
			offset = article.Offset;
			if (string.IsNullOrEmpty(text))
				return false;
			if (inHeading)
				return article.Title != null && article.Title.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0;
			int index = article.PlainText.IndexOf(text, StringComparison.CurrentCultureIgnoreCase);
			if (index < 0)
				return false;
			offset = article.Offset + index;
			return true;
		}
	}
}

namespace Sytato.DigitalLibrary
{
	/// <summary>
	/// A node of one term.
	/// </summary>
	public sealed class TermQueryNode : QueryNode
	{
		public TermQueryNode(QueryTerm term)
		{
			Term = term;
		}

		/// <summary>
		/// A node of a term written as text: a Bible reference as it is written (matched against the references of
		/// the articles at the same depth), or else words of the text.
		/// </summary>
		public TermQueryNode(string text)
		{
			Text = text;
		}

		public QueryTerm Term { get; }

		public string Text { get; }

		internal override bool Matches(ResourceDisplayArticle article, out int offset)
		{
			if (Term != null)
				return Term.Matches(article, out offset);
			offset = article.Offset;
			if (article.References.OfType<BibleReference>().Any(r => r.ToString(BibleReferenceParts.Chapter) == Text))
				return true;
			return new TextQueryTerm(Text).Matches(article, out offset);
		}
	}

	/// <summary>
	/// Nodes that must all match.
	/// </summary>
	public sealed class AndQueryNode : QueryNode
	{
		public AndQueryNode(IEnumerable<QueryNode> nodes)
		{
			Nodes = nodes.ToList().AsReadOnly();
		}

		public ReadOnlyCollection<QueryNode> Nodes { get; }

		internal override bool Matches(ResourceDisplayArticle article, out int offset)
		{
			offset = article.Offset;
			int first = -1;
			foreach (QueryNode node in Nodes)
			{
				int nodeOffset;
				if (!node.Matches(article, out nodeOffset))
					return false;
				if (first < 0)
					first = nodeOffset;
			}
			offset = first < 0 ? article.Offset : first;
			return Nodes.Count != 0;
		}
	}

	/// <summary>
	/// A document a search found, with its hits.
	/// </summary>
	public sealed class SearchResult
	{
		public SearchResult(string documentId, IEnumerable<SearchResultHit> hits, bool isPersonal)
		{
			DocumentId = documentId;
			Hits = hits.ToList().AsReadOnly();
			IsPersonal = isPersonal;
		}

		public string DocumentId { get; }

		public ReadOnlyCollection<SearchResultHit> Hits { get; }

		/// <summary>
		/// True if the document is a personal book.
		/// </summary>
		public bool IsPersonal { get; }
	}

	/// <summary>
	/// One hit of a search.
	/// </summary>
	public sealed class SearchResultHit
	{
		public SearchResultHit(int offset)
		{
			Offset = offset;
		}

		public int Offset { get; }
	}

	/// <summary>
	/// A stretch of text a search found.
	/// </summary>
	public sealed class PreviewSegment
	{
		public PreviewSegment(int offset, int length)
		{
			Offset = offset;
			Length = length;
		}

		public int Offset { get; }

		public int Length { get; }
	}

	/// <summary>
	/// How the nodes of a query combine.
	/// </summary>
	public enum QueryMode
	{
		And,
		Or,
	}

	/// <summary>
	/// Options of a query.
	/// </summary>
	public sealed class QueryOptions
	{
		public QueryOptions(QueryMode mode)
		{
			Mode = mode;
		}

		public QueryMode Mode { get; }
	}

	/// <summary>
	/// A search of one index.
	/// </summary>
	public delegate IEnumerable<SearchResult> LibraryIndexSearchQuery(TermQueryNode query, QueryOptions options, IWorkState workState);

	public partial class LibraryIndex
	{
		/// <summary>
		/// The resources the index holds, in order.
		/// </summary>
		public List<Resource> IndexedResources { get; } = new List<Resource>();

		/// <summary>
		/// True if the index holds personal books.
		/// </summary>
		public bool IsPersonal { get; set; }

		/// <summary>
		/// The index's search, as SearchUtility runs it.
		/// </summary>
		public LibraryIndexSearchQuery SearchQuery => (query, options, workState) => Search(query, null);

		/// <summary>
		/// The resources (all, or those with the ids) that have articles the node matches, with a hit per article.
		/// </summary>
		public IList<SearchResult> Search(QueryNode node, IList<string> resourceIds)
		{
			var results = new List<SearchResult>();
			foreach (Resource resource in IndexedResources.Where(r => resourceIds == null || resourceIds.Contains(r.ResourceId)))
			{
				var hits = new List<SearchResultHit>();
				foreach (ResourceDisplayArticle article in resource.Articles)
				{
					int offset;
					if (node.Matches(article, out offset))
						hits.Add(new SearchResultHit(offset));
				}
				if (hits.Count != 0)
					results.Add(new SearchResult(resource.ResourceId, hits, IsPersonal));
			}
			return results;
		}
	}
}

namespace Sytato.SearchEngine
{
	using Sytato.DigitalLibrary;

	/// <summary>
	/// Runs a query on several indexes as one coroutine step.
	/// </summary>
	public static class SearchUtility
	{
		/// <summary>
		/// A step that searches each index and puts the results together into the variable that the expression names.
		/// </summary>
		public static AsyncAction CreateQueryAction(IWorkState workState, TermQueryNode query, QueryOptions options, Expression<Func<ReadOnlyCollection<SearchResult>>> result, params LibraryIndexSearchQuery[] searches)
		{
			return TaskUtility.CreateAction(() =>
			{
				var results = searches.SelectMany(search => search(query, options, workState)).ToList().AsReadOnly();
				Expression.Lambda<Action>(Expression.Assign(result.Body, Expression.Constant(results))).Compile()();
			});
		}
	}
}

namespace Sytato.SearchEngine.Parser
{
	using Sytato.DigitalLibrary;

	/// <summary>
	/// Settings of the query parser.
	/// </summary>
	public sealed class QueryParserSettings
	{
		public CaseSensitivity CaseSensitivity { get; set; }

		public TextMatch TextMatch { get; set; }
	}

	/// <summary>
	/// Parses the text of a query.
	/// </summary>
	public static class QueryParser
	{
		/// <summary>
		/// A query of the words of the text, all of which must match.
		/// </summary>
		public static QueryNode Parse(string text, QueryParserSettings settings)
		{
			return ParseWords(text);
		}

		internal static QueryNode ParseWords(string text)
		{
			return new AndQueryNode((text ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(w => new TermQueryNode(new TextQueryTerm(w))));
		}
	}

	/// <summary>
	/// Query helpers.
	/// </summary>
	public static class QueryUtility
	{
		public static QueryParserSettings GetDefaultSettings()
		{
			return new QueryParserSettings();
		}
	}
}
