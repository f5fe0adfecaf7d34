// Stand-in for the desktop program that hosts the guide sections (Sytato.DigitalLibrary): the catalog of the user's
// resources, the resources that are open, key links and collections, as tests and examples fill them. Plain lists and
// lookups.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DataTypes;
using Sytato.DigitalLibrary.Documents.Clippings;
using Sytato.DigitalLibrary.Utility;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary
{
	/// <summary>
	/// What the catalog knows of a resource.
	/// </summary>
	public struct ResourceInfo
	{
		public string ResourceId { get; set; }

		public long RecordId { get; set; }

		public string Title { get; set; }

		public string AbbreviatedTitle { get; set; }

		public string ActualAbbreviatedTitle { get; set; }

		public string UserAbbreviatedTitle { get; set; }

		/// <summary>
		/// The resource type (for example "text.monograph.commentary.bible").
		/// </summary>
		public string Type { get; set; }

		public IList<string> Traits { get; set; }

		public IList<LanguageName> Languages { get; set; }

		public LanguageName MetadataLanguage { get; set; }

		public bool IsAvailable { get; set; }

		public bool IsHidden { get; set; }
	}

	/// <summary>
	/// The fields of ResourceInfo a caller asks the catalog for. The stand-in always fills every field.
	/// </summary>
	public enum ResourceField
	{
		Id,
		ResourceId,
		Title,
		AbbreviatedTitle,
		ActualAbbreviatedTitle,
		UserAbbreviatedTitle,
		Extensions,
		Index,
		IsAvailable,
		IsHidden,
		Languages,
		MetadataInfo,
		References,
		ResourceAttributes,
		ResourceInfo,
		ResourceType,
		TraitList,
	}

	/// <summary>
	/// A set of fields.
	/// </summary>
	public sealed class ResourceFieldSet
	{
		public static readonly ResourceFieldSet None = new ResourceFieldSet();
		public static readonly ResourceFieldSet ResourceId = new ResourceFieldSet(ResourceField.ResourceId);
		public static readonly ResourceFieldSet Title = new ResourceFieldSet(ResourceField.ResourceId, ResourceField.Title);
		public static readonly ResourceFieldSet AbbreviatedTitle = new ResourceFieldSet(ResourceField.ResourceId, ResourceField.AbbreviatedTitle);

		public ResourceFieldSet(params ResourceField[] fields)
		{
			Fields = fields.ToList().AsReadOnly();
		}

		public ReadOnlyCollection<ResourceField> Fields { get; }

		/// <summary>
		/// The fields of both sets.
		/// </summary>
		public static ResourceFieldSet operator |(ResourceFieldSet a, ResourceFieldSet b)
		{
			return new ResourceFieldSet(a.Fields.Union(b.Fields).ToArray());
		}
	}

	/// <summary>
	/// How relevant a resource is to a query.
	/// </summary>
	public enum ResourceRelevance
	{
		Primary,
		Secondary,
	}

	public partial class LibraryCatalog
	{
		/// <summary>
		/// Adds a resource, or replaces the one with its id.
		/// </summary>
		public void AddResource(ResourceInfo info)
		{
			m_infos.RemoveAll(x => x.ResourceId == info.ResourceId);
			m_infos.Add(info);
		}

		/// <summary>
		/// The passage that the library's guide searcher is set to, or null.
		/// </summary>
		public Sytato.DataTypes.Bible.BibleReference GuideSearcherReference { get; set; }

		public ResourceInfo? GetResourceInfo(string resourceId, ResourceFieldSet fields)
		{
			int index = m_infos.FindIndex(x => x.ResourceId == resourceId);
			return index < 0 ? (ResourceInfo?) null : m_infos[index];
		}

		public ReadOnlyCollection<ResourceInfo> GetResourceInfos(IEnumerable<string> resourceIds, ResourceFieldSet fields)
		{
			return resourceIds.Select(id => GetResourceInfo(id, fields)).Where(x => x.HasValue).Select(x => x.Value).ToList().AsReadOnly();
		}

		public ReadOnlyCollection<ResourceInfo> GetResourceInfos(IEnumerable<long> recordIds, ResourceFieldSet fields)
		{
			return recordIds.Select(id => m_infos.FindIndex(x => x.RecordId == id)).Where(i => i >= 0).Select(i => m_infos[i]).ToList().AsReadOnly();
		}

		public ReadOnlyCollection<ResourceInfo> GetResourcesByResourceType(string resourceType, ResourceFieldSet fields)
		{
			return m_infos.Where(x => x.Type == resourceType).ToList().AsReadOnly();
		}

		public ReadOnlyCollection<ResourceInfo> GetResourcesHavingTrait(string trait, ResourceFieldSet fields)
		{
			return m_infos.Where(x => x.Traits != null && x.Traits.Contains(trait)).ToList().AsReadOnly();
		}

		/// <summary>
		/// The types of the resources in the catalog.
		/// </summary>
		public IEnumerable<string> GetAvailableResourceTypes()
		{
			return m_infos.Select(x => x.Type).Where(x => x != null).Distinct().ToList();
		}

		/// <summary>
		/// The abbreviated title of the resource, else its title, else null.
		/// </summary>
		public string GetShortTitle(string resourceId)
		{
			ResourceInfo? info = GetResourceInfo(resourceId, ResourceFieldSet.AbbreviatedTitle);
			return info.HasValue ? (string.IsNullOrEmpty(info.Value.AbbreviatedTitle) ? info.Value.Title : info.Value.AbbreviatedTitle) : null;
		}

		/// <summary>
		/// The id under which the catalog knows the resource; the stand-in knows each resource under one id.
		/// </summary>
		public string NormalizeResourceId(string resourceId)
		{
			return resourceId;
		}

		/// <summary>
		/// The citation of a clipping: the one it was saved with.
		/// </summary>
		public IEnumerable<RichTextElement> GetClippingCitation(ResourceManager resourceManager, Clipping clipping)
		{
			return clipping.Citation;
		}

		readonly List<ResourceInfo> m_infos = new List<ResourceInfo>();
	}

	public partial class ResourceManager
	{
		/// <summary>
		/// Makes a resource available to OpenResource.
		/// </summary>
		public void AddResource(Resource resource)
		{
			m_resources[resource.ResourceId] = resource;
		}

		/// <summary>
		/// The resource, or null if there is none with the id.
		/// </summary>
		public Resource OpenResource(string resourceId)
		{
			Resource resource;
			return resourceId != null && m_resources.TryGetValue(resourceId, out resource) ? resource : null;
		}

		/// <summary>
		/// The resource if it is of the type, else null.
		/// </summary>
		public T OpenResource<T>(string resourceId) where T : Resource
		{
			return OpenResource(resourceId) as T;
		}

		public T OpenResource<T>(ResourceInfo info) where T : Resource
		{
			return OpenResource<T>(info.ResourceId);
		}

		public T OpenResource<T>(ResourceInfo? info) where T : Resource
		{
			return info.HasValue ? OpenResource<T>(info.Value.ResourceId) : null;
		}

		readonly Dictionary<string, Resource> m_resources = new Dictionary<string, Resource>();
	}

	/// <summary>
	/// A resource's place in a priority list.
	/// </summary>
	public sealed class KeyLinkResourcePriority
	{
		public KeyLinkResourcePriority(string resourceId, bool isUserPrioritized)
		{
			ResourceId = resourceId;
			IsUserPrioritized = isUserPrioritized;
		}

		public string ResourceId { get; }

		/// <summary>
		/// True if the user put the resource in the priority list.
		/// </summary>
		public bool IsUserPrioritized { get; }
	}

	/// <summary>
	/// A query of the key links: a reference, or a word in a language.
	/// </summary>
	public sealed class KeyLinkQuery
	{
		public KeyLinkQuery(DataTypeReference reference)
		{
			Reference = reference;
		}

		public KeyLinkQuery(string word, LanguageName language)
		{
			Word = word;
			Language = language;
		}

		public DataTypeReference Reference { get; }

		public string Word { get; }

		public LanguageName Language { get; }

		/// <summary>
		/// A reference that replaces the query's own when the destinations are looked up in the resources, or null.
		/// </summary>
		public DataTypeReference OverrideReference { get; set; }

		/// <summary>
		/// The resources to look in instead of the user's priority list, or null.
		/// </summary>
		public ReadOnlyCollection<string> OverrideResourceIds { get; set; }

		public ResourceFilter ResourceLimit { get; set; }

		public int? ResultLimit { get; set; }

		/// <summary>
		/// A list the destinations are also added to as they are found, or null.
		/// </summary>
		public ObservableCollection<ResourceMilestoneRange> ResultList { get; set; }
	}

	public partial class KeyLinkManager
	{
		/// <summary>
		/// The resources the user put first, in order.
		/// </summary>
		public List<string> PreferredResourceIds { get; } = new List<string>();

		/// <summary>
		/// Adds a key link from a reference to a place in a resource.
		/// </summary>
		public void AddKeyLink(DataTypeReference reference, ResourceMilestoneRange destination)
		{
			m_links.Add(new KeyLink { Reference = reference, Destination = destination });
		}

		/// <summary>
		/// Adds a key link from a word to a place in a resource.
		/// </summary>
		public void AddKeyLink(string word, LanguageName language, ResourceMilestoneRange destination)
		{
			m_links.Add(new KeyLink { Word = word, Language = language, Destination = destination });
		}

		/// <summary>
		/// The destinations of the query, the user's resources first; they are also added to the query's ResultList.
		/// </summary>
		public ReadOnlyCollection<ResourceMilestoneRange> GetKeyLinkDestinations(IWorkState workState, KeyLinkQuery query)
		{
			var list = m_links.Where(link => Matches(link, query)).Select(link => link.Destination);
			if (query.OverrideResourceIds != null)
				list = list.Where(d => query.OverrideResourceIds.Contains(d.Resource.ResourceId));
			var recordIds = query.ResourceLimit?.IncludeRules?.RecordIds?.ToList();
			if (recordIds != null)
				list = list.Where(d => recordIds.Contains(GetRecordId(d.Resource.ResourceId)));
			var collectionNames = query.ResourceLimit?.IncludeRules?.ResourceCollections?.ToList();
			if (collectionNames != null)
				list = list.Where(d => collectionNames.Any(name => ResourceCollections != null && ResourceCollections.GetResourceCollection(name, false) is ResourceCollectionInfo info && info.RecordIds.Contains(GetRecordId(d.Resource.ResourceId))));
			var result = list.OrderBy(d => Rank(d.Resource.ResourceId)).ToList();
			if (query.ResultLimit.HasValue)
				result = result.Take(query.ResultLimit.Value).ToList();
			if (query.ResultList != null)
			{
				foreach (ResourceMilestoneRange range in result)
					query.ResultList.Add(range);
			}
			return result.AsReadOnly();
		}

		/// <summary>
		/// The first destination of the query, or null.
		/// </summary>
		public ResourceMilestoneRange GetPrimaryKeyLinkDestination(IWorkState workState, KeyLinkQuery query)
		{
			return GetKeyLinkDestinations(workState, query).FirstOrDefault();
		}

		/// <summary>
		/// The resources the query is limited to, the user's resources first.
		/// </summary>
		public IEnumerable<KeyLinkResourcePriority> GetPreferredResourcesForDataType(IWorkState workState, KeyLinkPriorityQuery query)
		{
			return GetPreferredResources(query);
		}

		public IEnumerable<KeyLinkResourcePriority> GetPreferredResourcesForHeadwordLanguage(IWorkState workState, KeyLinkPriorityQuery query)
		{
			return GetPreferredResources(query);
		}

		/// <summary>
		/// The resources in priority order: the user's first, the others in the order given.
		/// </summary>
		public ReadOnlyCollection<ResourceInfo> PrioritizeResources(DataType dataType, IEnumerable<ResourceInfo> infos, IWorkState workState)
		{
			return infos.OrderBy(info => Rank(info.ResourceId)).ToList().AsReadOnly();
		}

		/// <summary>
		/// The collections that ResourceFilterRules.ResourceCollections names, or null.
		/// </summary>
		public ResourceCollectionManager ResourceCollections { get; set; }

		IEnumerable<KeyLinkResourcePriority> GetPreferredResources(KeyLinkPriorityQuery query)
		{
			var recordIds = query.ResourceLimit?.IncludeRules?.RecordIds;
			IEnumerable<string> ids = recordIds != null && Catalog != null
				? Catalog.GetResourceInfos(recordIds, ResourceFieldSet.ResourceId).Select(info => info.ResourceId)
				: PreferredResourceIds;
			return ids.OrderBy(Rank).Select(id => new KeyLinkResourcePriority(id, PreferredResourceIds.Contains(id))).ToList();
		}

		int Rank(string resourceId)
		{
			int index = PreferredResourceIds.IndexOf(resourceId);
			return index < 0 ? int.MaxValue : index;
		}

		long GetRecordId(string resourceId)
		{
			ResourceInfo? info = Catalog?.GetResourceInfo(resourceId, ResourceFieldSet.None);
			return info.HasValue ? info.Value.RecordId : -1;
		}

		static bool Matches(KeyLink link, KeyLinkQuery query)
		{
			DataTypeReference reference = query.OverrideReference ?? query.Reference;
			if (reference != null)
				return link.Reference != null && Resource.ReferencesIntersect(link.Reference, reference);
			return link.Word != null && string.Equals(link.Word, query.Word, StringComparison.CurrentCultureIgnoreCase) && link.Language == query.Language;
		}

		sealed class KeyLink
		{
			public DataTypeReference Reference;
			public string Word;
			public LanguageName Language;
			public ResourceMilestoneRange Destination;
		}

		readonly List<KeyLink> m_links = new List<KeyLink>();
	}

	/// <summary>
	/// A named collection of resources.
	/// </summary>
	public sealed class ResourceCollectionInfo
	{
		/// <summary>
		/// The collection of all resources.
		/// </summary>
		public static readonly ResourceCollectionInfo AllResources = new ResourceCollectionInfo("all", "All Resources", null);

		public ResourceCollectionInfo(string name, string title, IEnumerable<long> recordIds, string kind = null)
		{
			Name = name;
			Title = title;
			Kind = kind;
			RecordIds = (recordIds ?? Enumerable.Empty<long>()).ToList().AsReadOnly();
		}

		public string Name { get; }

		public string Title { get; }

		/// <summary>
		/// The kind the collection is grouped under, or null.
		/// </summary>
		public string Kind { get; }

		/// <summary>
		/// The id that tells this collection from others of the same name: its name.
		/// </summary>
		public string BestId => Name;

		public ReadOnlyCollection<long> RecordIds { get; }

		public IList<long> GetRecordIds(IWorkState workState)
		{
			return RecordIds;
		}

		/// <summary>
		/// The names of the collections the collection stands for: its own.
		/// </summary>
		public IEnumerable<string> Enumerate()
		{
			yield return Name;
		}
	}

	/// <summary>
	/// The user's collections of resources.
	/// </summary>
	public sealed class ResourceCollectionManager
	{
		public void AddResourceCollection(ResourceCollectionInfo info)
		{
			m_collections.Add(info);
		}

		/// <summary>
		/// The collection with the name, or null.
		/// </summary>
		public ResourceCollectionInfo GetResourceCollection(string name, bool createIfMissing)
		{
			return m_collections.FirstOrDefault(c => c.Name == name);
		}

		public IEnumerable<ResourceCollectionInfo> GetResourceCollections()
		{
			return m_collections.ToList();
		}

		readonly List<ResourceCollectionInfo> m_collections = new List<ResourceCollectionInfo>();
	}

	/// <summary>
	/// Writes the words of one script in another.
	/// </summary>
	public sealed class TransliterationManager
	{
		/// <summary>
		/// Transliterations the test or example gives, by language and word.
		/// </summary>
		public Dictionary<string, string> Transliterations { get; } = new Dictionary<string, string>();

		/// <summary>
		/// The transliteration of the text, or the text itself when none is known.
		/// </summary>
		public ReadOnlyCollection<RichTextElement> Transliterate(string text, LanguageName language)
		{
			string transliteration;
			if (!Transliterations.TryGetValue(language + ":" + text, out transliteration))
				transliteration = text;
			return new List<RichTextElement> { new RichTextRun { Text = transliteration } }.AsReadOnly();
		}
	}

	/// <summary>
	/// Data that a preference migration reads.
	/// </summary>
	public interface IMigrationData
	{
		void LoadFromXml(System.Xml.XmlReader reader);
	}

}
