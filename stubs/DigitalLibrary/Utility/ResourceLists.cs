// Stand-in for the desktop program that hosts the guide sections (Sytato.DigitalLibrary.Utility): the lists of the
// user's resources by what they are for, and the special resources (people, places, pericope sets...) the sections
// open. Plain: the test or example sets each list and resource; nothing is looked up elsewhere.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary.Resources.Excerpts;
using Sytato.DigitalLibrary.Resources.LorvinixControlledVocabulary;
using Sytato.DigitalLibrary.Resources.People;
using Sytato.DigitalLibrary.Resources.Places;
using Sytato.DigitalLibrary.Resources.PreachingThemes;
using Sytato.DigitalLibrary.Resources.ReverseInterlinear;
using Sytato.DigitalLibrary.Resources.Things;
using Sytato.Utility;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Utility
{
	public sealed class ResourceLists
	{
		public ResourceLists(LibraryCatalog libraryCatalog)
		{
			Catalog = libraryCatalog;
		}

		public LibraryCatalog Catalog { get; }

		public List<ResourceInfo> BibleLectionaries { get; } = new List<ResourceInfo>();

		public List<ResourceInfo> MorphResources { get; } = new List<ResourceInfo>();

		public List<ResourceInfo> LemmaLists { get; } = new List<ResourceInfo>();

		public List<ResourceInfo> ReverseInterlinears { get; } = new List<ResourceInfo>();

		public List<ResourceInfo> SermonFileIllustrations { get; } = new List<ResourceInfo>();

		public List<ResourceInfo> SermonFileSermons { get; } = new List<ResourceInfo>();

		public List<ResourceInfo> SermonIllustrations { get; } = new List<ResourceInfo>();

		public List<ResourceInfo> TopicalBibles { get; } = new List<ResourceInfo>();

		/// <summary>
		/// Grammatical-relationships resources by analysis ("analysis:language").
		/// </summary>
		public Dictionary<string, ResourceInfo> GrammaticalRelationships { get; } = new Dictionary<string, ResourceInfo>();

		/// <summary>
		/// The preferred grammatical-relationships resource of each language.
		/// </summary>
		public Dictionary<LanguageName, ResourceInfo> PreferredGrammaticalRelationships { get; } = new Dictionary<LanguageName, ResourceInfo>();

		/// <summary>
		/// The preferred reverse interlinear of each original language.
		/// </summary>
		public Dictionary<LanguageName, ReverseInterlinearResource> PreferredReverseInterlinears { get; } = new Dictionary<LanguageName, ReverseInterlinearResource>();

		/// <summary>
		/// The glosses of lemmas, by lemma text.
		/// </summary>
		public Dictionary<string, IList<string>> Glosses { get; } = new Dictionary<string, IList<string>>();

		/// <summary>
		/// The Bible that references open in first.
		/// </summary>
		public Resource PrimaryBible { get; set; }

		public PeopleResource BiblicalPeople { get; set; }

		public PeopleDiagramsResource BiblicalPeopleDiagrams { get; set; }

		public PlacesResource BiblicalPlaces { get; set; }

		public List<MapsResource> BiblicalPlacesMaps { get; } = new List<MapsResource>();

		public ThingsResource BiblicalThings { get; set; }

		public LorvinixControlledVocabularyResource ControlledVocabulary { get; set; }

		public PericopeSetsResource PericopeSets { get; set; }

		public PreachingThemesResource PreachingThemes { get; set; }

		public ExcerptsResource Excerpts { get; set; }

		public IEnumerable<ResourceInfo> GetBibleLectionaries(ResourceFieldSet fields, IWorkState workState)
		{
			return BibleLectionaries.ToList();
		}

		public ReadOnlyCollection<ResourceInfo> GetMorphResources(ResourceFieldSet fields)
		{
			return MorphResources.AsReadOnly();
		}

		public IEnumerable<ResourceInfo> GetLemmaLists(ResourceFieldSet fields)
		{
			return LemmaLists.ToList();
		}

		public IEnumerable<ResourceInfo> GetReverseInterlinearsForReference(BibleReference reference, ResourceFieldSet fields, IWorkState workState)
		{
			return ReverseInterlinears.ToList();
		}

		public IEnumerable<ResourceInfo> GetSermonFileIllustrations(ResourceFieldSet fields)
		{
			return SermonFileIllustrations.ToList();
		}

		public ReadOnlyCollection<ResourceInfo> GetSermonFileSermons(ResourceFieldSet fields)
		{
			return SermonFileSermons.AsReadOnly();
		}

		public IEnumerable<ResourceInfo> GetSermonIllustrations(ResourceFieldSet fields)
		{
			return SermonIllustrations.ToList();
		}

		public IEnumerable<ResourceInfo> GetTopicalBibles(ResourceFieldSet fields)
		{
			return TopicalBibles.ToList();
		}

		public ResourceInfo? GetGrammaticalRelationships(string analysis, LanguageName language, ResourceFieldSet fields, IWorkState workState)
		{
			ResourceInfo info;
			return GrammaticalRelationships.TryGetValue(analysis + ":" + language, out info) ? info : (ResourceInfo?) null;
		}

		public ResourceInfo? GetPreferredGrammaticalRelationships(LanguageName language, ResourceFieldSet fields, IWorkState workState)
		{
			ResourceInfo info;
			return PreferredGrammaticalRelationships.TryGetValue(language, out info) ? info : (ResourceInfo?) null;
		}

		public ReverseInterlinearResource OpenPreferredReverseInterlinear(LanguageName language, IWorkState workState)
		{
			ReverseInterlinearResource resource;
			return PreferredReverseInterlinears.TryGetValue(language, out resource) ? resource : null;
		}

		/// <summary>
		/// The text of the primary Bible for the reference, or null if it has none.
		/// </summary>
		public ResourceMilestoneRange GetPrimaryBibleDestination(DataTypeReference reference, IWorkState workState)
		{
			var ranges = PrimaryBible?.CreateTextRangesFromReference(reference).ToList();
			if (ranges == null || ranges.Count == 0)
				return null;
			var first = new ResourceMilestone(ranges[0]);
			return new ResourceMilestoneRange(first, ranges.Count == 1 ? first : new ResourceMilestone(ranges[ranges.Count - 1]));
		}

		/// <summary>
		/// A filter that lets through the catalog's resources of the types or with the traits.
		/// </summary>
		public ResourceFilter GetFilterForResourceTypesAndTraits(ReadOnlyCollection<string> resourceTypes, ReadOnlyCollection<string> traits)
		{
			var recordIds = resourceTypes.SelectMany(type => Catalog.GetResourcesByResourceType(type, ResourceFieldSet.None))
				.Concat(traits.SelectMany(trait => Catalog.GetResourcesHavingTrait(trait, ResourceFieldSet.None)))
				.Select(info => info.RecordId).Distinct().ToList();
			return new ResourceFilter { IncludeRules = new ResourceFilterRules { RecordIds = recordIds } };
		}

		public PeopleResource OpenBiblicalPeople() => BiblicalPeople;

		public PeopleDiagramsResource OpenBiblicalPeopleDiagrams() => BiblicalPeopleDiagrams;

		public PlacesResource OpenBiblicalPlaces() => BiblicalPlaces;

		public ReadOnlyCollection<MapsResource> OpenAllBiblicalPlacesMaps() => BiblicalPlacesMaps.AsReadOnly();

		public ThingsResource OpenBiblicalThings() => BiblicalThings;

		public LorvinixControlledVocabularyResource OpenControlledVocabulary() => ControlledVocabulary;

		public PericopeSetsResource OpenPericopeSets() => PericopeSets;

		public PreachingThemesResource OpenPreachingThemes() => PreachingThemes;

		public ExcerptsResource OpenExcerpts() => Excerpts;
	}

	/// <summary>
	/// Opens resources of a given type.
	/// </summary>
	public static class ResourceManagerUtility
	{
		public static T OpenResource<T>(ResourceManager resourceManager, string resourceId) where T : Resource
		{
			return resourceManager.OpenResource<T>(resourceId);
		}

		public static T OpenResource<T>(ResourceManager resourceManager, ResourceInfo? info) where T : Resource
		{
			return resourceManager.OpenResource<T>(info);
		}
	}

	/// <summary>
	/// Lemmas in other analyses, and their glosses.
	/// </summary>
	public static class LemmaUtility
	{
		/// <summary>
		/// The lemma under the given analysis (the same text and language); the word number is not needed here.
		/// </summary>
		public static LemmaReference ConvertTo(this LemmaReference lemma, DataTypeReference wordNumber, string analysis, ResourceLists resourceLists, IWorkState workState)
		{
			if (lemma == null || analysis == null || lemma.Analysis == analysis)
				return lemma;
			return new LemmaReference((LemmaDataType) lemma.DataType, lemma.Language, lemma.Text, analysis);
		}

		/// <summary>
		/// The glosses of the lemma that the resource lists hold.
		/// </summary>
		public static ReadOnlyCollection<string> GetGlosses(LemmaReference lemma, ResourceLists resourceLists, IWorkState workState)
		{
			IList<string> glosses;
			return (resourceLists.Glosses.TryGetValue(lemma.Text, out glosses) ? glosses : new string[0]).ToList().AsReadOnly();
		}
	}
}
