/*
 * Defines a synced visual filter that pairs a required resource list with search options, an
 * optional range, a selection and queries. JSON leaves out null members. Equivalence compares
 * nested objects through AreEquivalent and an equivalence comparer rather than by reference.
 * Cloning deep-copies every nested object. Validation checks the resource list and then each
 * optional part that is present.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.Utility;
using Sytato.Utility.IfNotNull;
using Lorvinix.Documents.Contracts.ResourceLists;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.VisualFilters
{
	public sealed class VisualFilterSyncItem : SyncItem, IHasTitle
	{
		public static string ServiceName = "VisualFilters";

		public VisualFilterSyncItem()
		{
		}

		[JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
		public string Title { get; set; }

		[JsonProperty("searchKind", NullValueHandling = NullValueHandling.Ignore)]
		public VisualFilterSearchKind SearchKind { get; set; }

		[JsonProperty("matchCase", NullValueHandling = NullValueHandling.Ignore)]
		public bool? MatchCase { get; set; }

		[JsonProperty("matchForms", NullValueHandling = NullValueHandling.Ignore)]
		public bool? MatchForms { get; set; }

		[JsonProperty("range", NullValueHandling = NullValueHandling.Ignore)]
		public VisualFilterRange Range { get; set; }

		[JsonProperty("resourceList", NullValueHandling = NullValueHandling.Ignore)]
		public ResourceList ResourceList { get; set; }

		[JsonProperty("morph", NullValueHandling = NullValueHandling.Ignore)]
		public string Morph { get; set; }

		[JsonProperty("selection", NullValueHandling = NullValueHandling.Ignore)]
		public VisualFilterSelection Selection { get; set; }

		[JsonProperty("queries", NullValueHandling = NullValueHandling.Ignore)]
		public ReadOnlyCollection<VisualFilterQuery> Queries { get; set; }

		public static string ConvertGuidToId(Guid guid)
		{
			return guid.ToLowerNoDashString();
		}

		public static Guid ConvertIdToGuid(string id)
		{
			Guid guid;
			// Rejects any text that parses but differs from the form ConvertGuidToId would
			// produce, so IDs stay in one canonical spelling.
			if (!GuidUtility.TryParse(id, out guid) || id != ConvertGuidToId(guid))
			{
				throw new SyncItemException("ID must be a GUID lower no-dash format.");
			}

			return guid;
		}

		public VisualFilterSyncItem Clone()
		{
			return (VisualFilterSyncItem)CloneCore();
		}

		protected override bool IsEquivalentToCore(SyncItem other)
		{
			var that = other as VisualFilterSyncItem;
			// Scalars compare with ==. Range, ResourceList and Selection use AreEquivalent.
			// Queries compare element by element with the equivalence comparer for
			// VisualFilterQuery, so two separately built but matching queries count as equal.
			return that != null

			       && that.Title == Title
			       && that.SearchKind == SearchKind
			       && that.MatchCase == MatchCase
			       && that.MatchForms == MatchForms
			       && that.Range.AreEquivalent(Range)
			       && that.ResourceList.AreEquivalent(ResourceList)
			       && that.Morph == Morph
			       && that.Selection.AreEquivalent(Selection)
			       && that.Queries.AreEqual(Queries, Equivalence.GetEqualityComparer<VisualFilterQuery>());
		}

		protected override SyncItem CloneCore()
		{
			return new VisualFilterSyncItem(this);
		}

		/// <summary>
		/// The resource list is required and is validated before anything else. Range, Selection
		/// and each query are validated only when present, and the first failure throws and stops
		/// the rest.
		/// </summary>
		protected override void ValidateCore()
		{
			if (ResourceList == null)
			{
				throw new SyncItemException("Visual filter missing resource list.");
			}

			ResourceList.Validate();

			Range.IfNotNull(x => { x.Validate(); });

			Selection.IfNotNull(x => { x.Validate(); });

			Queries.IfNotNull(x => { x.ForEach(r => { r.Validate(); }); });
		}

		/// <summary>
		/// Nested objects are cloned rather than shared. Queries become a new read-only collection
		/// of cloned elements, so editing the clone's filter parts leaves the source untouched.
		/// </summary>
		private VisualFilterSyncItem(VisualFilterSyncItem source)
			: base(source)
		{
			Title = source.Title;
			SearchKind = source.SearchKind;
			MatchCase = source.MatchCase;
			MatchForms = source.MatchForms;
			Range = source.Range.IfNotNull(x => x.Clone());
			ResourceList = source.ResourceList.IfNotNull(x => x.Clone());
			Morph = source.Morph;
			Selection = source.Selection.IfNotNull(x => x.Clone());
			Queries = source.Queries.IfNotNull(x => x.Select(r => r.Clone()).ToReadOnlyCollection());
		}
	}
}
