/*
 * Sync contract for a titled prayer list that belongs to a group and holds prayers keyed by Guid.
 * The Core overrides give the SyncItem base its validation, cloning and equivalence. MergeChanges
 * does a three-way merge: it takes the title and group through MergeProperty and merges the prayer
 * dictionary entry by entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.PrayerLists
{
	public sealed class PrayerListSyncItem : SyncItem, IHasTitle, IHasGroup
	{
		/// <summary>
		/// Pairs a prayer with its dictionary key, so the collection merge can match entries across
		/// versions by Id and compare them.
		/// </summary>
		private class PrayerWithId : IHasEquivalence<PrayerWithId>
		{
			public Guid Id;
			public Prayer Prayer;

			public bool IsEquivalentTo(PrayerWithId other)
			{
				return other != null && Id == other.Id && Prayer.IsEquivalentTo(other.Prayer);
			}
		}

		public PrayerListSyncItem()
		{
		}

		[JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
		public string Title { get; set; }

		[JsonProperty("groupId", NullValueHandling = NullValueHandling.Ignore)]
		public string GroupId { get; set; }

		[JsonProperty("prayers", NullValueHandling = NullValueHandling.Ignore)]
		public ReadOnlyDictionary<Guid, Prayer> Prayers { get; set; }

		public static string ServiceName = "PrayerLists";

		public readonly static int MaximumTitleLength = 1000;

		public PrayerListSyncItem Clone()
		{
			return (PrayerListSyncItem) CloneCore();
		}

		public static string ConvertGuidToId(Guid guid)
		{
			return guid.ToString("N");
		}

		/// <summary>
		/// Accepts any text the Guid constructor parses, not only the "N" form that ConvertGuidToId
		/// writes. A parse failure is rethrown as FormatException with the original as inner
		/// exception, so ValidateCore reports a bad Id this way and not as SyncItemException.
		/// </summary>
		public static Guid ConvertIdToGuid(string id)
		{
			try
			{
				return new Guid(id);
			}
			catch (FormatException e)
			{
				throw new FormatException("Prayer list item id is in an invalid format.", e);
			}
		}

		public static Guid? TryConvertIdToGuid(string id)
		{
			Guid guid;
			return GuidUtility.TryParse(id, out guid) ? guid : (Guid?) null;
		}

		public static PrayerListSyncItem MergeChanges(MergeTriple<PrayerListSyncItem> mergeTriple)
		{
			var merged = mergeTriple.Newer.Clone();
			merged.Title = mergeTriple.MergeProperty(x => x.Title);
			merged.GroupId = mergeTriple.MergeProperty(x => x.GroupId);
			// Each version's dictionary becomes a key-ordered sequence of PrayerWithId. When
			// MergeCollection hands back a triple for one Id, its three prayers are merged through
			// Prayer.MergeChanges. The result is rebuilt as a read-only dictionary, where a
			// repeated Id would make ToDictionary throw.
			merged.Prayers = mergeTriple.MergeCollection(
				someItem => someItem.Prayers.EmptyIfNull().OrderBy(y => y.Key).Select(y => new PrayerWithId { Id = y.Key, Prayer = y.Value }),
				x => x.Id,
				triple => new[]
				{
					new PrayerWithId { Id = triple.Original.Id, Prayer = Prayer.MergeChanges(new MergeTriple<Prayer>{Original = triple.Original.Prayer, Newer = triple.Newer.Prayer, Older = triple.Older.Prayer}) }
				}
			)
			.ToDictionary(x => x.Id, x => x.Prayer)
			.AsReadOnly();
			return merged;
		}

		protected override bool IsEquivalentToCore(SyncItem other)
		{
			var prayerList = other as PrayerListSyncItem;
			return prayerList != null 
				&& prayerList.Title == Title
				&& prayerList.GroupId == GroupId
				&& prayerList.Prayers.AreEqual(Prayers, new GenericEqualityComparer<KeyValuePair<Guid, Prayer>>((x, y)=> x.Key == y.Key && x.Value.IsEquivalentTo(y.Value)));
		}

		protected override SyncItem CloneCore()
		{
			return new PrayerListSyncItem(this);
		}

		protected override void ValidateCore()
		{
			ConvertIdToGuid(Id);

			if (Title == null)
				throw new SyncItemException("Prayer list title cannot be null.");

			// Titles of up to 1000 characters pass and 1001 throws; null is rejected above, but an
			// empty title is allowed.
			if (Title.Length > MaximumTitleLength)
			{
				throw new SyncItemException("Prayer list title length is greater than the maximum allowable title length of " + MaximumTitleLength + " characters.");
			}

			Prayers.EmptyIfNull().ForEach(x =>
			{
				x.Value.Validate();
			});
		}

		private PrayerListSyncItem(PrayerListSyncItem source)
			: base(source)
		{
			Title = source.Title;
			GroupId = source.GroupId;
			// The dictionary is rebuilt and each Prayer goes through its own Clone, so the copy
			// does not share the source's dictionary.
			Prayers = source.Prayers.EmptyIfNull().ToDictionary(x => x.Key, x => x.Value.Clone()).AsReadOnly();
		}
	}
}
