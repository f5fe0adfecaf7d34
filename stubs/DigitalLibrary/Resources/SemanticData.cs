// Stand-in for the desktop program that hosts the guide sections (Sytato.DigitalLibrary.Resources.*): the resources of
// people, places, things and concepts of the Bible, as tests fill them. Each object has an id, a label and the
// references where it stands; a query finds the objects that stand in a passage.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DataTypes;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary.Resources.SemanticDataResources;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Resources.SemanticDataResources
{
	/// <summary>
	/// A person, place, thing or concept of the Bible.
	/// </summary>
	public abstract class SemanticDataObject
	{
		protected SemanticDataObject(string id, string primaryLabel, IEnumerable<DataTypeReference> references)
		{
			Id = id;
			PrimaryLabel = primaryLabel;
			References = references.ToList().AsReadOnly();
		}

		public string Id { get; }

		public string PrimaryLabel { get; }

		/// <summary>
		/// How prominent the object is (higher first when entity counts tie).
		/// </summary>
		public double Rank { get; set; }

		/// <summary>
		/// The references where the object stands.
		/// </summary>
		public ReadOnlyCollection<DataTypeReference> References { get; }

		/// <summary>
		/// The names by which the object is known, with the references of each.
		/// </summary>
		public List<NamedBy> NamedBys { get; } = new List<NamedBy>();

		/// <summary>
		/// The ids of the concepts related to the object.
		/// </summary>
		public List<string> RelatedConcepts { get; } = new List<string>();

		/// <summary>
		/// The object's reference in the Bible knowledgebase.
		/// </summary>
		public BibleKnowledgebaseReference BkReference => CreateReference();

		public BibleKnowledgebaseReference CreateReference()
		{
			return CommonDataTypes.BibleKnowledgebase.CreateReference(Id);
		}

		/// <summary>
		/// The entity frequency of the object in a passage (its count there against all objects' count) times the
		/// inverse of how widely it stands in the Bible (the log of one plus the inverse of its reference count).
		/// </summary>
		public double GetEfIpf(int entityCount, int totalEntityCount)
		{
			if (totalEntityCount == 0)
				return 0;
			return ((double) entityCount / totalEntityCount) * Math.Log(1.0 + 1.0 / Math.Max(1, References.Count));
		}

		internal int CountIn(DataTypeReference reference)
		{
			return References.Count(r => Resource.ReferencesIntersect(r, reference));
		}
	}

	/// <summary>
	/// A name of an object and the references where it is so named.
	/// </summary>
	public sealed class NamedBy
	{
		public NamedBy(string name, IEnumerable<DataTypeReference> references)
		{
			Name = name;
			References = references.ToList().AsReadOnly();
		}

		public string Name { get; }

		public ReadOnlyCollection<DataTypeReference> References { get; }
	}

	/// <summary>
	/// A resource of semantic objects.
	/// </summary>
	public abstract class SemanticDataResource<T> : Resource where T : SemanticDataObject
	{
		protected SemanticDataResource(string resourceId)
			: base(resourceId)
		{
		}

		public List<T> Objects { get; } = new List<T>();

		internal IEnumerable<T> Find(DataTypeReference reference, int? maxResults)
		{
			var found = Objects.Where(o => reference == null || o.CountIn(reference) > 0);
			return maxResults.HasValue ? found.Take(maxResults.Value).ToList() : found.ToList();
		}

		internal int Count(string id, DataTypeReference reference)
		{
			T found = Objects.FirstOrDefault(o => o.Id == id);
			return found == null ? 0 : found.CountIn(reference);
		}
	}
}

namespace Sytato.DigitalLibrary.Resources.People
{
	public sealed class Person : SemanticDataObject
	{
		public Person(string id, string primaryLabel, IEnumerable<DataTypeReference> references)
			: base(id, primaryLabel, references)
		{
		}
	}

	public sealed class PersonQuery
	{
		public DataTypeReference Reference { get; set; }

		public int? MaxResults { get; set; }
	}

	public sealed class PersonResult
	{
		internal PersonResult(Person person)
		{
			Person = person;
		}

		public Person Person { get; }

		public string PersonId => Person.Id;
	}

	public sealed class PeopleResource : SemanticDataResource<Person>
	{
		public PeopleResource(string resourceId)
			: base(resourceId)
		{
		}

		public IEnumerable<PersonResult> FindPeople(PersonQuery query, IWorkState workState)
		{
			return Find(query.Reference, query.MaxResults).Select(p => new PersonResult(p)).ToList();
		}

		public int GetPersonCountInReference(string personId, DataTypeReference reference)
		{
			return Count(personId, reference);
		}
	}

}

namespace Sytato.DigitalLibrary.Resources.Places
{
	public sealed class Place : SemanticDataObject
	{
		public Place(string id, string primaryLabel, IEnumerable<DataTypeReference> references)
			: base(id, primaryLabel, references)
		{
		}
	}

	public sealed class PlaceQuery
	{
		public DataTypeReference Reference { get; set; }

		/// <summary>
		/// True if the caller reads only the ids of the results.
		/// </summary>
		public bool WantOnlyIds { get; set; }
	}

	public sealed class PlaceResult
	{
		internal PlaceResult(Place place)
		{
			Place = place;
		}

		public Place Place { get; }

		public string PlaceId => Place.Id;
	}

	public sealed class PlacesResource : SemanticDataResource<Place>
	{
		public PlacesResource(string resourceId)
			: base(resourceId)
		{
		}

		public IEnumerable<PlaceResult> FindPlaces(PlaceQuery query, IWorkState workState)
		{
			return Find(query.Reference, null).Select(p => new PlaceResult(p)).ToList();
		}

		public int GetPlaceCount(string placeId, DataTypeReference reference)
		{
			return Count(placeId, reference);
		}
	}
}

namespace Sytato.DigitalLibrary.Resources.Things
{
	/// <summary>
	/// A thing of the Bible.
	/// </summary>
	public class Realia : SemanticDataObject
	{
		public Realia(string id, string primaryLabel, IEnumerable<DataTypeReference> references)
			: base(id, primaryLabel, references)
		{
		}

		/// <summary>
		/// The lemmas the thing is named by, with the references of each.
		/// </summary>
		public List<NamedBy> Lemmas { get; } = new List<NamedBy>();
	}

	/// <summary>
	/// A made thing.
	/// </summary>
	public sealed class Artifact : Realia
	{
		public Artifact(string id, string primaryLabel, IEnumerable<DataTypeReference> references)
			: base(id, primaryLabel, references)
		{
		}
	}

	public sealed class RealiaQuery
	{
		public DataTypeReference Reference { get; set; }
	}

	public sealed class RealiaResult
	{
		internal RealiaResult(Realia realia)
		{
			Realia = realia;
		}

		public Realia Realia { get; }

		public string RealiaId => Realia.Id;
	}

	public sealed class ThingsResource : SemanticDataResource<Realia>
	{
		public ThingsResource(string resourceId)
			: base(resourceId)
		{
		}

		public IEnumerable<RealiaResult> FindRealia(RealiaQuery query, IWorkState workState)
		{
			return Find(query.Reference, null).Select(r => new RealiaResult(r)).ToList();
		}

		public int GetRealiaCount(string realiaId, DataTypeReference reference)
		{
			return Count(realiaId, reference);
		}
	}
}

namespace Sytato.DigitalLibrary.Resources.LorvinixControlledVocabulary
{
	/// <summary>
	/// A concept (topic) of the controlled vocabulary.
	/// </summary>
	public sealed class Concept : SemanticDataObject
	{
		public Concept(string id, string primaryLabel, IEnumerable<DataTypeReference> keyReferences)
			: base(id, primaryLabel, keyReferences)
		{
		}

		/// <summary>
		/// The references the concept's key passages are.
		/// </summary>
		public ReadOnlyCollection<DataTypeReference> KeyReferences => References;

		/// <summary>
		/// Further references the concept includes.
		/// </summary>
		public List<DataTypeReference> IncludedReferences { get; } = new List<DataTypeReference>();

		/// <summary>
		/// References found for the concept automatically, or null.
		/// </summary>
		public ConceptAutoReferences AutoReferences { get; set; }

		/// <summary>
		/// The terms of the concept.
		/// </summary>
		public List<ConceptTerm> Terms { get; } = new List<ConceptTerm>();

		/// <summary>
		/// The dictionary articles on the concept.
		/// </summary>
		public List<DictionaryReference> Resources { get; } = new List<DictionaryReference>();
	}

	public sealed class ConceptTerm
	{
		public ConceptTerm(string text)
		{
			Text = text;
		}

		public string Text { get; }
	}

	public sealed class ConceptAutoReferences
	{
		public ConceptAutoReferences(IEnumerable<DataTypeReference> references)
		{
			References = references.Select(r => new ConceptAutoReference(r)).ToList().AsReadOnly();
		}

		public ReadOnlyCollection<ConceptAutoReference> References { get; }
	}

	public sealed class ConceptAutoReference
	{
		public ConceptAutoReference(DataTypeReference reference)
		{
			Reference = reference;
		}

		public DataTypeReference Reference { get; }
	}

	public sealed class ConceptQuery
	{
		public DataTypeReference Reference { get; set; }

		public int? MaxResults { get; set; }
	}

	public sealed class ConceptResult
	{
		internal ConceptResult(Concept concept)
		{
			Concept = concept;
		}

		public Concept Concept { get; }

		public string ConceptId => Concept.Id;
	}

	public sealed class LorvinixControlledVocabularyResource : SemanticDataResource<Concept>
	{
		public LorvinixControlledVocabularyResource(string resourceId)
			: base(resourceId)
		{
		}

		/// <summary>
		/// The concepts whose key or included references touch the query's reference.
		/// </summary>
		public IEnumerable<ConceptResult> FindConcepts(ConceptQuery query, IWorkState workState)
		{
			var found = Objects.Where(c => query.Reference == null || c.CountIn(query.Reference) > 0 || c.IncludedReferences.Any(r => Resource.ReferencesIntersect(r, query.Reference)));
			if (query.MaxResults.HasValue)
				found = found.Take(query.MaxResults.Value);
			return found.Select(c => new ConceptResult(c)).ToList();
		}
	}
}
