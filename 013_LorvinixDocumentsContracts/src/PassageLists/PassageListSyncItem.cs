/*
 * Models a titled passage list as a sync item that holds a resource list and an ordered collection
 * of items, identified by a GUID in one canonical string form. MergeChanges performs a three-way
 * merge starting from the newer version, wrapping items in PassageListItemWithIndex so that
 * entries without a distinct key can still be matched. ValidateCore requires the title, resource
 * list and items to be present and each item to be valid, and the private copy constructor backs
 * Clone.
 */
using System.Linq;

using Sytato.Utility;
using Lorvinix.Documents.Contracts.ResourceLists;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.PassageLists
{
	public sealed class PassageListSyncItem : SyncItem, IHasTitle
	{
		public const string ServiceName = "PassageLists";

		public static readonly long DefaultRankGap = 1000000000L;

		public PassageListSyncItem()
		{
		}

		/// <summary>
		/// The title of the passage list.
		/// </summary>
		[JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
		public string Title { get; set; }

		/// <summary>
		/// The resource list used by this passage list.
		/// </summary>
		[JsonProperty("resourceList", NullValueHandling = NullValueHandling.Ignore)]
		public ResourceList ResourceList { get; set; }

		/// <summary>
		/// The collection of items contained by the passage list.
		/// </summary>
		[JsonProperty("items", NullValueHandling = NullValueHandling.Ignore)]
		public System.Collections.ObjectModel.ReadOnlyCollection<PassageListItem> Items { get; set; }

		public static string ConvertGuidToId(System.Guid guid)
		{
			return guid.ToLowerNoDashString();
		}

		public static System.Guid ConvertIdToGuid(string id)
		{
			var guid = TryConvertIdToGuid(id);

			if (!guid.HasValue)
			{
				throw new SyncItemException("ID must be a GUID in the default format.");
			}

			return guid.Value;
		}

		public static System.Guid? TryConvertIdToGuid(string id)
		{
			System.Guid guid;

			// Rejects ids that parse but differ from the ConvertGuidToId form, returning null
			// instead of throwing.
			if (!GuidUtility.TryParse(id, out guid) || id != ConvertGuidToId(guid))
			{
				return null;
			}

			return guid;
		}

		public PassageListSyncItem Clone()
		{
			return (PassageListSyncItem)CloneCore();
		}

		/// <summary>
		/// Merges the changes made in the two provided object versions. The provided triple must have a common ancestor.
		/// </summary>
		public static PassageListSyncItem MergeChanges(MergeTriple<PassageListSyncItem> mergeTriple)
		{
			var result = mergeTriple.Newer.Clone();

			result.Title = mergeTriple.MergeProperty(x => x.Title);
			result.ResourceList = mergeTriple.MergeProperty(x => x.ResourceList);

			// Items are keyed by PassageListItemWithIndex.Id, the third lambda yields only the
			// Newer entry of whatever triple it receives, and the merged items are stripped of
			// their indexes.
			result.Items = mergeTriple.MergeCollection(
				x => PassageListItemWithIndex.CreateIndexes(x.Items),
				x => x.Id,
				x => new[] { x.Newer }
			).Select(x => x.ToPassageListItem()).ToReadOnlyCollection();

			return result;
		}

		protected override bool IsEquivalentToCore(SyncItem other)
		{
			var typedOther = other as PassageListSyncItem;

			return
				typedOther != null &&
				Title == typedOther.Title &&
				ResourceList.IsEquivalentTo(typedOther.ResourceList) &&
				Equivalence.SequenceEquivalent(Items, typedOther.Items);
		}

		protected override SyncItem CloneCore()
		{
			return new PassageListSyncItem(this);
		}

		protected override void ValidateCore()
		{
			// Only null is rejected, so an empty title passes.
			if (Title == null)
			{
				throw new SyncItemException("Passage List must have a title");
			}

			// This check comes before Validate is called on the resource list.
			if (ResourceList == null)
			{
				throw new SyncItemException("Passage List must have a resource list");
			}

			ResourceList.Validate();

			// An empty collection passes; only a missing one fails.
			if (Items == null)
			{
				throw new SyncItemException("Passage list must have an items element");
			}

			if (Items.Any(passageItem => !passageItem.IsValid()))
			{
				throw new SyncItemException("Passage list item must have only exclusively a reference or a head");
			}
		}

		private PassageListSyncItem(PassageListSyncItem source) :
			base(source)
		{
			Title = source.Title;
			// The resource list is cloned, but Items becomes a new read-only wrapper over the same
			// list, so the item instances are shared with the source; both must be non-null here.
			ResourceList = source.ResourceList.Clone();
			Items = new System.Collections.ObjectModel.ReadOnlyCollection<PassageListItem>(source.Items);
		}

		/// <summary>
		/// A helper class to make it possible to uniquely identify otherwise non-unique items within a passage list.
		/// </summary>
		private class PassageListItemWithIndex : PassageListItem, IHasEquivalence<PassageListItemWithIndex>
		{
			public string Id
			{
				// An item with a Reference uses it as its key; otherwise Head and position are
				// combined, so Head "Intro" at index 3 gives "Intro-3".
				get { return Reference ?? StringUtility.FormatInvariant("{0}-{1}", Head, m_index); }
			}

			public PassageListItem ToPassageListItem()
			{
				return new PassageListItem { Head = Head, Reference = Reference };
			}

			public bool IsEquivalentTo(PassageListItemWithIndex other)
			{
				// Including the index makes equal items at different positions non-equivalent.
				return base.IsEquivalentTo(other) && m_index == other.m_index;
			}

			public static System.Collections.Generic.IEnumerable<PassageListItemWithIndex> CreateIndexes(System.Collections.Generic.IEnumerable<PassageListItem> items)
			{
				var index = 0;
				// The captured counter numbers the items 0, 1, 2 in enumeration order, and a null
				// input yields an empty sequence.
				return EnumerableUtility.EmptyIfNull(items).Select(item => new PassageListItemWithIndex { Head = item.Head, Reference = item.Reference, m_index = index++ }).ToReadOnlyCollection();
			}

			int m_index;
		}
	}
}
