/*
 * Defines the JSON contracts for synced reading list statuses, prayers, resource uses, item
 * revision ids, clippings and bookmark preferences. The sync items and prayers copy themselves
 * through a private copy constructor reached from a public Clone. They compare content through
 * equivalence checks and reject incomplete state by throwing SyncItemException. Merges take a
 * MergeTriple of original, older and newer versions and build a result field by field. Reading
 * list items are merged per key, and prayer tags are merged as a sorted set. Item revision ids
 * offer two comparers: one by id alone, and one by id and revision.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Sytato.Utility;
using Sytato.Utility.Json.Converters;

using Lorvinix.Documents.Contracts.ItemRevisions;
using Lorvinix.Sync.Patch;

using Newtonsoft.Json;
using Lorvinix.Sync;

namespace Lorvinix.Documents.Contracts.ReadingListStatuses
{
    /// <summary>
    /// Reading list status document: scalar metadata plus a keyed map of reading list items, with a
    /// three-way merge that descends into individual items.
    /// </summary>
    public sealed class ReadingListStatusSyncItem : SyncItem
    {
        public static string ServiceName = "ReadingListStatuses";


        #region JSON properties

        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        [JsonProperty("author", NullValueHandling = NullValueHandling.Ignore)]
        public string Author { get; set; }

        [JsonProperty("path", NullValueHandling = NullValueHandling.Ignore)]
        public string Path { get; set; }

        [JsonProperty("status", NullValueHandling = NullValueHandling.Ignore)]
        public ReadingListCompletionStatus Status { get; set; }

        [JsonProperty("items", NullValueHandling = NullValueHandling.Ignore)]
        public Sytato.Utility.ReadOnlyDictionary<string, ReadingListItem> Items { get; set; }

        #endregion // JSON pwoperties

        #region Constructors

        public ReadingListStatusSyncItem()
        {
        }

        /// <summary>
        /// Reached through CloneCore, so Clone on a base SyncItem reference still produces this
        /// type; base(source) copies the inherited sync state before the fields below.
        /// </summary>
        private ReadingListStatusSyncItem(ReadingListStatusSyncItem source)
            : base(source)
        {
            this.Title = source.Title;
            this.Author = source.Author;
            this.Path = source.Path;
            this.Status = source.Status;
            this.Items = source.Items;
        }

        #endregion

        #region Operations

        public ReadingListStatusSyncItem Clone()
        {
            return (ReadingListStatusSyncItem)this.CloneCore();
        }

        /// <summary>
        /// The result starts as a clone of Newer, so any base state not handled here comes from the
        /// newer version. Each scalar field is then resolved by MergeProperty from the three
        /// versions.
        /// </summary>
        public static ReadingListStatusSyncItem MergeChanges(MergeTriple<ReadingListStatusSyncItem> mergeTriple)
        {
            var result = mergeTriple.Newer.Clone();

            result.Title = mergeTriple.MergeProperty(x => x.Title);
            result.Author = mergeTriple.MergeProperty(x => x.Author);
            result.Path = mergeTriple.MergeProperty(x => x.Path);
            result.Status = mergeTriple.MergeProperty(x => x.Status);

            // Items is rebuilt from scratch rather than patched, so keys that the merged key set
            // drops disappear from the result.
            var resultItems = new Dictionary<string, ReadingListItem>();
            foreach (var key in mergeTriple.MergeSet(x => x.Items.IfNotNull(y => y.Keys)))
            {
                // An item present on only one side is taken as is from that side. For example, if
                // key "a" exists only in Newer, newer's item for "a" becomes the result item
                // without any per-item merge.
                var older = mergeTriple.Older.Items.GetValueOrDefault(key);
                var newer = mergeTriple.Newer.Items.GetValueOrDefault(key);
                ReadingListItem resultItem;

                if (older != null && newer == null)
                {
                    resultItem = older;
                }
                else if (older == null && newer != null)
                {
                    resultItem = newer;
                }
                else
                {
                    // Reached when older and newer both hold an item for the key. The original
                    // item is used as the base, or an empty ReadingListItem when the original
                    // lacks the key, as happens when both sides added the same key independently.
                    var itemMergeTriple = new MergeTriple<ReadingListItem>()
                    {
                        Original = mergeTriple.Original.Items.IfNotNull(x => x.GetValueOrDefault(key)) ?? new ReadingListItem(),
                        Older = older,
                        Newer = newer
                    };

                    resultItem = ReadingListItem.MergeChanges(itemMergeTriple);
                }

                // Dictionary.Add throws on a repeated key, so the key set must not yield a key
                // twice.
                resultItems.Add(key, resultItem);
            }
            // Items is replaced with a read-only wrapper, so callers cannot change the merged map
            // through the result.
            result.Items = resultItems.AsReadOnly();

            return result;
        }

        protected override bool IsEquivalentToCore(SyncItem other)
        {
            var rhs = other as ReadingListStatusSyncItem;
            // Both item maps are sorted by key with ordinal comparison before a pairwise check, so
            // dictionary enumeration order does not matter. For example, maps built as {b, a} and
            // {a, b} are both compared a-to-a, then b-to-b. A null Items map is passed as null
            // rather than sorted.
            if (rhs != null 
                && rhs.Title == this.Title
                && rhs.Author == this.Author
                && rhs.Path == this.Path
                && rhs.Status == this.Status
                && (rhs.Items == null ? null : rhs.Items.OrderBy(x => x.Key, StringComparer.Ordinal)).AreEqual(
                    this.Items == null ? null : this.Items.OrderBy(x => x.Key, StringComparer.Ordinal),
                    new GenericEqualityComparer<KeyValuePair<string,ReadingListItem>>((x, y) => 
                    {
                        // Pairs match when their keys are equal and their values pass
                        // Equivalence.AreEquivalent, not reference equality.
                        return x.Key == y.Key
                            && Equivalence.AreEquivalent(x.Value, y.Value);
                    })))
            {
                return true;
            }

            return false;
        }

        protected override SyncItem CloneCore()
        {
            return new ReadingListStatusSyncItem(this);
        }

        /// <summary>
        /// Title, Author, Path and Items must be set; the first null one found stops validation
        /// with its own message.
        /// </summary>
        protected override void ValidateCore()
        {
            if (this.Title == null)
            {
                throw new SyncItemException("Reading List title must not be null.");
            }

            if (this.Author == null)
            {
                throw new SyncItemException("Reading List author must not be null.");
            }

            if (this.Path == null)
            {
                throw new SyncItemException("Reading List path must not be null.");
            }

            if (this.Items == null)
            {
                throw new SyncItemException("Reading List items must not be null.");
            }
        }

        #endregion
    }
}

namespace Lorvinix.Documents.Contracts.PrayerLists
{
    /// <summary>
    /// Prayer entry with owner, text fields, tags and schedule, supporting equivalence with an
    /// option to ignore the modification time.
    /// </summary>
    public sealed class Prayer : IHasEquivalence<Prayer>
    {
        #region JSON properties

        [JsonProperty("userId", NullValueHandling = NullValueHandling.Ignore)]
        public string UserId { get; set; }

        /// <summary>
        /// Order -999 makes Newtonsoft write "mod" ahead of the other properties. NullValueHandling
        /// has no effect here because DateTimeOffset is a value type and never null.
        /// </summary>
        [JsonProperty("mod", NullValueHandling = NullValueHandling.Ignore, Order = -999)]
        [JsonConverter(typeof(IsoDateTimeOffsetJsonConverter))]
        public DateTimeOffset ModifiedDate { get; set; }

        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        [JsonProperty("notes", NullValueHandling = NullValueHandling.Ignore)]
        public string Notes { get; set; }

        [JsonProperty("answer", NullValueHandling = NullValueHandling.Ignore)]
        public string Answer { get; set; }

        [JsonProperty("tags", NullValueHandling = NullValueHandling.Ignore)]
        public ReadOnlyCollection<string> Tags { get; set; }

        [JsonProperty("schedule", NullValueHandling = NullValueHandling.Ignore)]
        public PrayerSchedule Schedule { get; set; }

        #endregion // JSON properties

        #region Constructors

        public Prayer()
        {
        }

        private Prayer(Prayer source)
        {
            this.ModifiedDate = source.ModifiedDate;
            this.UserId = source.UserId;
            this.Title = source.Title;
            this.Notes = source.Notes;
            this.Answer = source.Answer;
            // Tags goes into a new list and Schedule is cloned, so edits to the copy's schedule do
            // not reach the source's schedule object.
            this.Tags = source.Tags.IfNotNull(x => x.ToList().AsReadOnly());
            this.Schedule = source.Schedule.IfNotNull(x => x.Clone());
        }

        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Bit flags, so options can be combined with | and tested with &amp;.
        /// </summary>
        [Flags]
        public enum PrayerEquivalenceOptions
        {
            None = 0,
            IgnoreModifiedDate = 1 << 0
        }

        public bool IsEquivalentTo(Prayer other)
        {
            return IsEquivalentTo(other, PrayerEquivalenceOptions.None);
        }

        /// <summary>
        /// The nested ifs return true only when other is non-null, the dates match or
        /// IgnoreModifiedDate is set, and every remaining field matches. For example, two prayers
        /// with equal content but dates an hour apart are equivalent only when IgnoreModifiedDate
        /// is passed.
        /// </summary>
        public bool IsEquivalentTo(Prayer other, PrayerEquivalenceOptions options)
        {
            if (other != null)
                if ((options & PrayerEquivalenceOptions.IgnoreModifiedDate) != 0
                    || other.ModifiedDate == this.ModifiedDate)
                    if (other.UserId == this.UserId 
                        && other.Title == this.Title 
                        && other.Notes == this.Notes 
                        && other.Answer == this.Answer 
                        && other.Tags.AreEqual(this.Tags)
                        && Equivalence.AreEquivalent(other.Schedule, this.Schedule))
                        return true;

            return false;
        }

        /// <summary>
        /// The result starts from Original, unlike the reading list merge, which starts from Newer.
        /// UserId is not merged, so it keeps the original's value.
        /// </summary>
        public static Prayer MergeChanges(MergeTriple<Prayer> mergeTriple)
        {
            var result = mergeTriple.Original.Clone();
            result.ModifiedDate = mergeTriple.MergeProperty(x => x.ModifiedDate);
            result.Title = mergeTriple.MergeProperty(x => x.Title);
            result.Notes = mergeTriple.MergeProperty(x => x.Notes);
            result.Answer = mergeTriple.MergeProperty(x => x.Answer);
            // Tags are merged as a set and then sorted, so the merged list has a deterministic
            // order whatever order the inputs had.
            result.Tags = mergeTriple.MergeSet(x => x.Tags).Order().ToList().AsReadOnly();
            result.Schedule = mergeTriple.MergeProperty(x => x.Schedule);
            return result;
        }

        public Prayer Clone()
        {
            return new Prayer(this);
        }

        /// <summary>
        /// UserId must be present and parse as an int. For example, "42" passes, while "abc" or ""
        /// throws. Validation then requires a schedule and delegates to its own Validate.
        /// </summary>
        public void Validate()
        {
            if (this.UserId == null)
                throw new SyncItemException("UserId must not be null");

            int UserIDint;
            if (!int.TryParse(this.UserId, out UserIDint))
                throw new SyncItemException("UserId must be a valid integer.");

            if (this.Schedule == null)
                throw new SyncItemException("Schedule must not be null");

            this.Schedule.Validate();
        }

        #endregion // Methods
    }
}

namespace Lorvinix.Documents.Contracts.LibraryCatalog
{
    /// <summary>
    /// Transfer object listing resource ids with an optional date. Unlike the other contracts here,
    /// neither property sets NullValueHandling.Ignore.
    /// </summary>
    public sealed class ResourceUsesDto
    {
        [JsonProperty("resourceIds")]
        public string[] ResourceIds { get; set; }

        [JsonProperty("date")]
        [JsonConverter(typeof(IsoDateTimeOffsetJsonConverter))]
        public DateTimeOffset? Date { get; set; }
    }
}

namespace Lorvinix.Documents.Contracts.ItemRevisions
{
    /// <summary>
    /// Identifies one revision of an item. Serialization goes through ItemRevisionIdJsonConverter
    /// at the type level.
    /// </summary>
    [JsonConverter(typeof(ItemRevisionIdJsonConverter))]
    public sealed class ItemRevisionId : IHasEquivalence<ItemRevisionId>
    {
        #region Identity / Equivalence comparers

        /// <summary>
        /// Matches on Id alone. For example, two values with the same Id and different Revision are
        /// equal under this comparer but not under EquivalenceComparer.
        /// </summary>
        public static readonly IEqualityComparer<ItemRevisionId> IdentityComparer = new IdentityComparerImpl();
        private sealed class IdentityComparerImpl : IEqualityComparer<ItemRevisionId>
        {
            /// <summary>
            /// Two nulls are equal; a null and a non-null are not.
            /// </summary>
            public bool Equals(ItemRevisionId x, ItemRevisionId y)
            {
                if (x == null)
                {
                    return (y == null);
                }

                return (y != null)
                    && x.Id == y.Id;
            }

            /// <summary>
            /// Hashes only Id, to stay consistent with Equals ignoring Revision. obj must be
            /// non-null because Id is read from it directly.
            /// </summary>
            public int GetHashCode(ItemRevisionId obj)
            {
                return obj.Id.GetHashCode();
            }
        }

        /// <summary>
        /// Matches on both Id and Revision, and agrees with IsEquivalentTo.
        /// </summary>
        public static readonly IEqualityComparer<ItemRevisionId> EquivalenceComparer = new EquivalenceComparerImpl();
        private sealed class EquivalenceComparerImpl : IEqualityComparer<ItemRevisionId>
        {
            public bool Equals(ItemRevisionId x, ItemRevisionId y)
            {
                if (x == null)
                {
                    return (y == null);
                }

                return (y != null)
                    && x.Id == y.Id
                    && x.Revision == y.Revision;
            }

            /// <summary>
            /// Combines both field hashes, so values that differ only in Revision usually land in
            /// different buckets.
            /// </summary>
            public int GetHashCode(ItemRevisionId obj)
            {
                return HashCodeUtility.CombineHashCodes(
                        obj.Id.GetHashCode(),
                        obj.Revision.GetHashCode());
            }
        }

        #endregion

        #region JSON properties

        /// <summary>
        /// Required.Always makes Newtonsoft fail deserialization when "id" or "rev" is missing from
        /// the JSON.
        /// </summary>
        [JsonProperty("id", Required = Required.Always)]
        [JsonConverter(typeof(GuidLowerNoDashJsonConverter))]
        public Guid Id { get; set; }

        [JsonProperty("rev", Required = Required.Always)]
        [JsonConverter(typeof(GuidLowerNoDashJsonConverter))]
        public Guid Revision { get; set; }

        #endregion // JSON properties

        #region Constructors

        public ItemRevisionId()
        {
        }

        private ItemRevisionId(ItemRevisionId source)
        {
            this.Id = source.Id;
            this.Revision = source.Revision;
        }

        #endregion // Constructors

        #region Methods

        public ItemRevisionId Clone()
        {
            return new ItemRevisionId(this);
        }

        public bool IsEquivalentTo(ItemRevisionId other)
        {
            return (other != null)
                && other.Id == this.Id
                    && other.Revision == this.Revision;
        }

        #endregion // Methods
    }
}

namespace Lorvinix.Documents.Contracts.ClippingsDocs
{
    /// <summary>
    /// Clippings document holding a title, ordered item revision ids and reference strings, built
    /// on a patchable sync item base.
    /// </summary>
    public sealed class ClippingsSyncItem : JsonPatchableSyncItem<ClippingsSyncItem>, IHasTitle
    {
        public const string ServiceName = "Clippings";

        #region JSON properties

        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }
        
        [JsonProperty("items", NullValueHandling = NullValueHandling.Ignore)]
        public ReadOnlyCollection<ClippingsItemRevisionId> Items { get; set; }

        [JsonProperty("references", NullValueHandling = NullValueHandling.Ignore)]
        public ReadOnlyCollection<string> References { get; set; }
        
        #endregion

        #region Constructors

        public ClippingsSyncItem() 
            : base()
        {
        }

        /// <summary>
        /// Each item revision id is cloned into a new list, while References is assigned directly.
        /// ModifiedDate is set here even though it is not declared in this class.
        /// </summary>
        private ClippingsSyncItem(ClippingsSyncItem source) 
            : base(source)
        {
            this.Title = source.Title;
            this.ModifiedDate = source.ModifiedDate;
            this.Items = source.Items.IfNotNull(x => x.Select(r => r.Clone()).ToList().AsReadOnly());
            this.References = source.References;
        }

        #endregion

        #region Operations

        public ClippingsSyncItem Clone()
        {
            return (ClippingsSyncItem)this.CloneCore();
        }

        /// <summary>
        /// Throws FormatException instead of returning a flag, so callers get an exception for an
        /// id that does not parse.
        /// </summary>
        public static System.Guid ConvertIdToGuid(string documentId)
        {
            var id = default(System.Guid);
            if (!GuidUtility.TryParse(documentId, out id))
            {
                throw new FormatException("Clippings item id is in an invalid format.");
            }

            return id;
        }

        /// <summary>
        /// Produces the canonical lowercase, dashless id form that ValidateCore compares against.
        /// </summary>
        public static string ConvertIdToString(System.Guid id)
        {
            return id.ToLowerNoDashString();
        }


        /// <summary>
        /// Removes the item and reference content but keeps Title and the base fields.
        /// </summary>
        public override void ClearContent()
        {
            this.Items = null;
            this.References = null;
        }

        /// <summary>
        /// The base comparison runs first, so a mismatch in inherited state short-circuits before
        /// the field checks.
        /// </summary>
        protected override bool IsEquivalentToCore(SyncItem other)
        {
            if (!base.IsEquivalentToCore(other))
            {
                return false;
            }

            var rhs = other as ClippingsSyncItem;
            // Items is compared element by element with the equivalence comparer for
            // ClippingsItemRevisionId, in list order.
            if (rhs != null 
                && rhs.Title == this.Title
                && rhs.ModifiedDate == this.ModifiedDate
                && rhs.Items.AreEqual(this.Items, Equivalence.GetEqualityComparer<ClippingsItemRevisionId>())
                && rhs.References.AreEqual(this.References))
            {
                return true;
            }

            return false;
        }

        protected override SyncItem CloneCore()
        {
            return new ClippingsSyncItem(this);
        }

        protected override void ValidateCore()
        {
            // The Id must already be in canonical form. An Id that parses but is written
            // differently, for example with dashes or uppercase letters, turns into a different
            // string on the way back and is rejected. An Id that does not parse throws
            // FormatException from ConvertIdToGuid.
            if (ConvertIdToString(ConvertIdToGuid(Id)) != Id)
            {
                throw new SyncItemException("Id does not round-trip.");
            }

            // A patch may leave Title out, while a full document must carry one.
            if (!IsPatch() && Title == null)
            {
                throw new SyncItemException("Title must not be null");
            }
        }
        #endregion
    }
}

namespace Lorvinix.Documents.Contracts.BookmarkPreferences 
{
    /// <summary>
    /// Bookmark preference of title, command and resource id, each left out of the JSON when null.
    /// </summary>
    public class BookmarkPreference
    {
        #region JSON properties

        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        [JsonProperty("command", NullValueHandling = NullValueHandling.Ignore)]
        public string Command { get; set; }

        [JsonProperty("resourceId", NullValueHandling = NullValueHandling.Ignore)]
        public string ResourceId { get; set; }

        #endregion // JSON properties

    }
}
