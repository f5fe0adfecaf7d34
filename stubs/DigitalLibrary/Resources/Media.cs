// Stand-in for the desktop program that hosts the guide sections (Sytato.DigitalLibrary.Resources.Media, .People,
// .Places): the media of resources (images with their metadata), people diagrams and maps, as tests fill them, and the
// ranking of media by the people, places and things of a passage. Images themselves are art the stand-in doesn't
// have: a thumbnail is a blank placeholder of the asked size.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary.Searching;
using Sytato.Globalization;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Preferences;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows;

namespace Sytato.DigitalLibrary.Resources
{
	/// <summary>
	/// A piece of media (an image, a diagram, a map).
	/// </summary>
	public abstract class MediaReference : IEquatable<MediaReference>
	{
		protected abstract string Key { get; }

		public bool Equals(MediaReference other)
		{
			return !ReferenceEquals(other, null) && other.GetType() == GetType() && other.Key == Key;
		}

		/// <summary>
		/// True if both are null or refer to the same media.
		/// </summary>
		public static bool operator ==(MediaReference a, MediaReference b) => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));

		public static bool operator !=(MediaReference a, MediaReference b) => !(a == b);

		public override bool Equals(object obj)
		{
			return Equals(obj as MediaReference);
		}

		public override int GetHashCode()
		{
			return Key.GetHashCode();
		}
	}

	/// <summary>
	/// How rich text is read from a resource.
	/// </summary>
	public sealed class ResourceRichTextSettings
	{
		public bool ExcludeAlternateText { get; set; }

		public bool ExcludeLinks { get; set; }

		public bool ExcludeMilestones { get; set; }

		public ResourceRichTextInterlinearSetting InterlinearSetting { get; set; }

		public ReadOnlyCollection<RichTextElement> LineBreak { get; set; }
	}

	public enum ResourceRichTextInterlinearSetting
	{
		Default,
		NoWordDetail,
	}

	/// <summary>
	/// Ranks the people, places and things of a passage or a text.
	/// </summary>
	public static class BkRankingUtility
	{
		/// <summary>
		/// The people, places and things that stand in the passage, those standing there most often first.
		/// </summary>
		public static IEnumerable<SemanticDataResources.SemanticDataObject> GetRankedBkForReference(DataTypeReference reference, People.PeopleResource people, Places.PlacesResource places, Things.ThingsResource things, IWorkState workState)
		{
			var objects = new List<SemanticDataResources.SemanticDataObject>();
			if (people != null)
				objects.AddRange(people.Objects);
			if (places != null)
				objects.AddRange(places.Objects);
			if (things != null)
				objects.AddRange(things.Objects);
			return objects.Select(o => new { Object = o, Count = o.CountIn(reference) }).Where(x => x.Count > 0)
				.OrderByDescending(x => x.Count).Select(x => x.Object).ToList();
		}

		/// <summary>
		/// The people, places and things whose label the text names (and that stand in the passage, if one is given).
		/// </summary>
		public static IEnumerable<SemanticDataResources.SemanticDataObject> GetRankedBkForText(string text, DataTypeReference reference, People.PeopleResource people, Places.PlacesResource places, Things.ThingsResource things, IWorkState workState)
		{
			var objects = new List<SemanticDataResources.SemanticDataObject>();
			if (people != null)
				objects.AddRange(people.Objects);
			if (places != null)
				objects.AddRange(places.Objects);
			if (things != null)
				objects.AddRange(things.Objects);
			return objects.Where(o => text.IndexOf(o.PrimaryLabel, StringComparison.CurrentCultureIgnoreCase) >= 0 && (reference == null || o.CountIn(reference) > 0)).ToList();
		}
	}
}

namespace Sytato.DigitalLibrary.Resources.Media
{
	/// <summary>
	/// An image of a resource.
	/// </summary>
	public sealed class ResourceMediaReference : MediaReference
	{
		public ResourceMediaReference(string resourceId, string mediaPath, int offset)
		{
			ResourceId = resourceId;
			MediaPath = mediaPath;
			Offset = offset;
		}

		public string ResourceId { get; }

		public string MediaPath { get; }

		public int Offset { get; }

		protected override string Key => ResourceId + "/" + MediaPath;
	}

	/// <summary>
	/// Text of a media item in several languages.
	/// </summary>
	public sealed class LocalizedRichText
	{
		public LocalizedRichText(LanguageName language, IEnumerable<RichTextElement> text)
		{
			Language = language;
			Text = text.ToList().AsReadOnly();
		}

		public LanguageName Language { get; }

		public ReadOnlyCollection<RichTextElement> Text { get; }
	}

	/// <summary>
	/// A media item found, with its metadata and rank.
	/// </summary>
	public sealed class MediaReferenceInfo
	{
		public MediaReferenceInfo(MediaReference reference, MediaMetadata metadata, double rank)
		{
			Reference = reference;
			Metadata = metadata;
			Rank = rank;
		}

		public MediaReference Reference { get; }

		public MediaMetadata Metadata { get; }

		public double Rank { get; }
	}

	public static class MediaRankingUtility
	{
		/// <summary>
		/// How many of the passage's people, places and things the image shows, plus one if its references touch
		/// the passage; -1 (not an image) for the items of a music resource.
		/// </summary>
		public static int GetResourceImageRank(this MediaMetadata metadata, string resourceType, IList<string> peopleIds, IList<string> placeIds, IList<string> thingIds, Func<IEnumerable<DataTypeReference>, bool> fnIntersectsPassage, IWorkState workState)
		{
			if (resourceType == "media.music")
				return -1;
			return metadata.BkIds.Count(id => peopleIds.Contains(id) || placeIds.Contains(id) || thingIds.Contains(id)) + (fnIntersectsPassage(metadata.References) ? 1 : 0);
		}

		/// <summary>
		/// How many of the passage's people the diagram shows (significant ones counting twice), plus one if its
		/// references touch the passage.
		/// </summary>
		public static int GetDiagramRank(IList<string> peopleIds, IList<string> nodeIds, int nodeCount, IList<string> significantIds, IEnumerable<DataTypeReference> references, DataTypeReference reference)
		{
			return nodeIds.Count(peopleIds.Contains) + significantIds.Count(peopleIds.Contains) + (references.HasIntersectingReference(reference) ? 1 : 0);
		}

		/// <summary>
		/// How many of the passage's places the map shows, plus one if its references touch the passage.
		/// </summary>
		public static int GetMapRank(IList<string> placeIds, IEnumerable<string> mapPlaceIds, IEnumerable<DataTypeReference> mapReferences, DataTypeReference reference, IEnumerable<RichTextElement> title, IList<string> peopleIds)
		{
			return mapPlaceIds.Count(placeIds.Contains) + (mapReferences.HasIntersectingReference(reference) ? 1 : 0);
		}
	}

	public static class MediaSearchingUtility
	{
		/// <summary>
		/// A query of the media tagged with the reference.
		/// </summary>
		public static Query GetMediaQuery(this DataTypeReference reference)
		{
			return GetMediaQuery(new[] { reference });
		}

		/// <summary>
		/// A query of the media tagged with any of the references.
		/// </summary>
		public static Query GetMediaQuery(IEnumerable<DataTypeReference> references)
		{
			return new Query("", new MediaQueryNode(references), new QueryRange());
		}

		/// <summary>
		/// The media of the index's resources tagged with the query's references, ranked by the function, at most the
		/// given number, highest first; a negative rank marks an item not of the kind asked for, which is left out.
		/// </summary>
		public static ReadOnlyCollection<MediaReferenceInfo> GetMedia(Query query, ResourceManager resourceManager, LibraryCatalog libraryCatalog, LibraryIndex libraryIndex, Func<MediaMetadata, string, int> fnRank, int maxResults, IWorkState workState)
		{
			var references = ((MediaQueryNode) query.Node).References;
			return (from resource in libraryIndex.IndexedResources.OfType<MediaResource>()
				let info = libraryCatalog.GetResourceInfo(resource.ResourceId, ResourceFieldSet.None)
				from metadata in resource.Media
				where metadata.References.Any(r => references.Any(q => Resource.ReferencesIntersect(r, q)))
				select new MediaReferenceInfo(new ResourceMediaReference(resource.ResourceId, metadata.Name, 0), metadata, fnRank(metadata, info.HasValue ? info.Value.Type : null)))
				.Where(x => x.Rank >= 0).OrderByDescending(x => x.Rank).Take(maxResults).ToList().AsReadOnly();
		}

		sealed class MediaQueryNode : QueryNode
		{
			public MediaQueryNode(IEnumerable<DataTypeReference> references)
			{
				References = references.ToList().AsReadOnly();
			}

			public ReadOnlyCollection<DataTypeReference> References { get; }

			internal override bool Matches(ResourceDisplayArticle article, out int offset)
			{
				offset = article.Offset;
				return article.References.Any(r => References.Any(q => Resource.ReferencesIntersect(r, q)));
			}
		}
	}

	public static class MediaResourceUtility
	{
		/// <summary>
		/// The text in the current culture's language, else the first.
		/// </summary>
		public static IEnumerable<RichTextElement> GetBestMatchingForCurrentLanguage(IEnumerable<LocalizedRichText> texts)
		{
			var list = (texts ?? Enumerable.Empty<LocalizedRichText>()).ToList();
			return (list.FirstOrDefault(t => t.Language == Culture.Current.LanguageName) ?? list.FirstOrDefault())?.Text ?? Enumerable.Empty<RichTextElement>();
		}

		/// <summary>
		/// The title of the media item: its metadata's title, else its name.
		/// </summary>
		public static IList<RichTextElement> GetBestTitle(Resource resource, ResourceMediaReference reference, MediaMetadata metadata)
		{
			string title = metadata?.Title ?? reference.MediaPath;
			return title == null ? null : new List<RichTextElement> { new RichTextRun { Text = title } };
		}

		public static IList<RichTextElement> GetBestTitle(Func<Resource> fnOpenResource, ResourceMediaReference reference, MediaMetadata metadata)
		{
			return GetBestTitle((Resource) null, reference, metadata);
		}

		/// <summary>
		/// The metadata of the named media item of the resource, or null.
		/// </summary>
		public static MediaMetadata GetMediaMetadataForName(Resource resource, string name, IWorkState workState)
		{
			return (resource as MediaResource)?.Media.FirstOrDefault(m => m.Name == name);
		}

		/// <summary>
		/// The thumbnail of the media item: the stand-in has no images, so a blank one of the size the constraint asks.
		/// </summary>
		public static BitmapSource GetBestThumbnail(Dispatcher dispatcher, Resource resource, string thumbnailName, string mediaPath, System.Windows.Size? sizeSource, BitmapSizeConstraint constraint, IWorkState workState)
		{
			int width = Math.Max(1, (int) constraint.Width);
			int height = Math.Max(1, (int) constraint.Height);
			return BitmapSource.Create(width, height, 96, 96, PixelFormats.Gray8, null, new byte[width * height], width);
		}
	}

	/// <summary>
	/// A resource whose media the index searches.
	/// </summary>
	public sealed class MediaResource : Resource
	{
		public MediaResource(string resourceId)
			: base(resourceId)
		{
		}

		public List<MediaMetadata> Media { get; } = new List<MediaMetadata>();
	}
}

namespace Sytato.DigitalLibrary
{
	using Sytato.DigitalLibrary.Resources.Media;

	public sealed partial class MediaMetadata
	{
		public MediaMetadata(string name, string title, IEnumerable<DataTypeReference> references, IEnumerable<string> bkIds)
		{
			Name = name;
			Title = title;
			References = references.ToList().AsReadOnly();
			BkIds = bkIds.ToList().AsReadOnly();
		}

		/// <summary>
		/// The name of the item in its resource.
		/// </summary>
		public string Name { get; }

		public string Title { get; }

		/// <summary>
		/// The references the item is tagged with.
		/// </summary>
		public ReadOnlyCollection<DataTypeReference> References { get; }

		/// <summary>
		/// The ids of the people, places and things the item shows.
		/// </summary>
		public ReadOnlyCollection<string> BkIds { get; }

		public string ThumbnailName { get; set; }

		public System.Windows.Size? Size { get; set; }

		public List<LocalizedRichText> Descriptions { get; } = new List<LocalizedRichText>();

		public List<LocalizedRichText> Credits { get; } = new List<LocalizedRichText>();

		public List<LocalizedRichText> Copyrights { get; } = new List<LocalizedRichText>();

		public System.Windows.Size? GetSizeOrDefault()
		{
			return Size;
		}
	}
}

namespace Sytato.DigitalLibrary.Resources.People
{
	/// <summary>
	/// A node of a diagram.
	/// </summary>
	public class DiagramNodeModel
	{
	}

	/// <summary>
	/// A person in a diagram.
	/// </summary>
	public sealed class BiblicalDiagramNodeModel : DiagramNodeModel
	{
		public BiblicalDiagramNodeModel(string id, bool isSignificant)
		{
			Id = id;
			IsSignificant = isSignificant;
		}

		/// <summary>
		/// The id of the person (several ids separated by spaces where a node stands for several).
		/// </summary>
		public string Id { get; }

		public bool IsSignificant { get; }
	}

	public class DiagramModel
	{
		public DiagramModel(IEnumerable<DiagramNodeModel> nodes)
		{
			Nodes = nodes.ToList().AsReadOnly();
		}

		public ReadOnlyCollection<DiagramNodeModel> Nodes { get; }
	}

	/// <summary>
	/// A diagram of people (a family tree).
	/// </summary>
	public sealed class BiblicalDiagramModel : DiagramModel
	{
		public BiblicalDiagramModel(string name, string title, IEnumerable<BiblicalDiagramNodeModel> nodes, IEnumerable<DataTypeReference> references)
			: base(nodes)
		{
			Name = name;
			Title = title;
			References = references.ToList().AsReadOnly();
		}

		public string Name { get; }

		public string Title { get; }

		public ReadOnlyCollection<DataTypeReference> References { get; }
	}

	/// <summary>
	/// What the handout needs of a diagram.
	/// </summary>
	public sealed class BiblicalPeopleDiagramInfo
	{
		internal BiblicalPeopleDiagramInfo(BiblicalDiagramModel diagram)
		{
			DiagramTitle = diagram.Title;
			PeopleIds = diagram.Nodes.OfType<BiblicalDiagramNodeModel>().SelectMany(n => n.Id.Split()).ToList().AsReadOnly();
			PeopleNodeCount = diagram.Nodes.Count;
			SignificantPeopleIds = diagram.Nodes.OfType<BiblicalDiagramNodeModel>().Where(n => n.IsSignificant).Select(n => n.Id).ToList().AsReadOnly();
			References = diagram.References;
		}

		public string DiagramTitle { get; }

		public ReadOnlyCollection<string> PeopleIds { get; }

		public int PeopleNodeCount { get; }

		public ReadOnlyCollection<string> SignificantPeopleIds { get; }

		public ReadOnlyCollection<DataTypeReference> References { get; }
	}

	/// <summary>
	/// A diagram as a piece of media.
	/// </summary>
	public sealed class BiblicalPeopleDiagramReference : MediaReference
	{
		public BiblicalPeopleDiagramReference(string diagramName)
		{
			DiagramName = diagramName;
		}

		public string DiagramName { get; }

		protected override string Key => DiagramName;
	}

	/// <summary>
	/// A resource of people diagrams.
	/// </summary>
	public sealed class PeopleDiagramsResource : Resource
	{
		public PeopleDiagramsResource(string resourceId)
			: base(resourceId)
		{
		}

		public List<BiblicalDiagramModel> Diagrams { get; } = new List<BiblicalDiagramModel>();

		public BiblicalDiagramModel GetDiagram(string name, Culture culture, Func<string, object> fnGetPersonData, IWorkState workState, string focusPersonId)
		{
			return Diagrams.FirstOrDefault(d => d.Name == name);
		}

		public BiblicalPeopleDiagramInfo GetDiagramInfo(string name, Culture culture, IWorkState workState)
		{
			BiblicalDiagramModel diagram = GetDiagram(name, culture, null, workState, null);
			return diagram == null ? null : new BiblicalPeopleDiagramInfo(diagram);
		}
	}

	public static class PeopleDiagramsResourceUtility
	{
		/// <summary>
		/// The names of the diagrams the person is in.
		/// </summary>
		public static ReadOnlyCollection<string> GetDiagramNames(ResourceManager resourceManager, PreferencesSource preferences, PeopleDiagramsResource resource, string personId)
		{
			return resource.Diagrams.Where(d => d.Nodes.OfType<BiblicalDiagramNodeModel>().Any(n => n.Id.Split().Contains(personId))).Select(d => d.Name).ToList().AsReadOnly();
		}
	}
}

namespace Sytato.DigitalLibrary.Resources.Places
{
	/// <summary>
	/// A map.
	/// </summary>
	public sealed class Map
	{
		public Map(string mapId, string title, IEnumerable<string> placeIds, IEnumerable<DataTypeReference> references)
		{
			MapId = mapId;
			Title = new List<RichTextElement> { new RichTextRun { Text = title } };
			PlaceIds = placeIds.ToList().AsReadOnly();
			References = references.ToList().AsReadOnly();
		}

		public string MapId { get; }

		public List<RichTextElement> Title { get; }

		public ReadOnlyCollection<string> PlaceIds { get; }

		public ReadOnlyCollection<DataTypeReference> References { get; }

		/// <summary>
		/// The thumbnail image; the stand-in has no images, so an empty stream.
		/// </summary>
		public Stream GetThumbnailStream()
		{
			return new MemoryStream();
		}
	}

	/// <summary>
	/// A map as a piece of media.
	/// </summary>
	public sealed class BiblicalPlacesMapReference : MediaReference
	{
		public BiblicalPlacesMapReference(string mapId)
		{
			MapId = mapId;
		}

		public string MapId { get; }

		protected override string Key => MapId;
	}

	/// <summary>
	/// A resource of maps.
	/// </summary>
	public sealed class MapsResource : Resource
	{
		public MapsResource(string resourceId)
			: base(resourceId)
		{
		}

		public List<Map> Maps { get; } = new List<Map>();

		public Map GetMap(string mapId) => Maps.FirstOrDefault(m => m.MapId == mapId);

		public IEnumerable<string> GetMapIds(string placeId) => Maps.Where(m => m.PlaceIds.Contains(placeId)).Select(m => m.MapId).ToList();

		public ReadOnlyCollection<string> GetMapPlaces(string mapId) => GetMap(mapId)?.PlaceIds;

		public ReadOnlyCollection<DataTypeReference> GetMapReferences(string mapId) => GetMap(mapId)?.References;

		public List<RichTextElement> GetMapTitle(string mapId) => GetMap(mapId)?.Title;
	}

	/// <summary>
	/// A map id with the resource it is in.
	/// </summary>
	public sealed class MapIdWithResource
	{
		public string MapId { get; set; }

		public MapsResource MapsResource { get; set; }
	}

	/// <summary>
	/// What a section ranks a map by, with the resource it is in.
	/// </summary>
	public sealed class MapDataWithResource
	{
		public ReadOnlyCollection<string> PlaceIds { get; set; }

		public ReadOnlyCollection<DataTypeReference> References { get; set; }

		public MapsResource MapsResource { get; set; }
	}
}
