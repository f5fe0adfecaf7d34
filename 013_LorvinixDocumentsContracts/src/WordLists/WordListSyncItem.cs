using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.Utility;
using Sytato.Utility.IfNotNull;
using Sytato.Utility.Json.Converters;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.WordLists
{
    /// <summary>
    /// A sync item representing a document acting as a container for a set of word entries.
    /// </summary>
    public class WordListSyncItem : SyncItem, IHasTitle
    {
        /// <summary>
        /// The name of the service that validates document data and makes the document available within the application
        /// </summary>
        public static string ServiceName = "WordLists";

        /// <summary>
        /// Empty constructor for serialization purposes
        /// </summary>
        public WordListSyncItem()
        {
        }

        /// <summary>
        /// The title of this word list document
        /// </summary>
        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        /// <summary>
        /// The import id of this word list document, if it has been imported
        /// </summary>
        [JsonProperty("importId", NullValueHandling = NullValueHandling.Ignore)]
        public string ImportId { get; set; }

        /// <summary>
        /// The date representing when this word list was created
        /// </summary>
        [JsonConverter(typeof(IsoDateTimeOffsetJsonConverter))]
        [JsonProperty("created", NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? CreatedDate { get; set; }

        /// <summary>
        /// The sequence of entries to sort by
        /// </summary>
        [JsonProperty("sortOrder", NullValueHandling = NullValueHandling.Ignore)]
        public ReadOnlyCollection<WordListSortOrder> SortOrder { get; set; }

        /// <summary>
        /// The dictionary of <see cref="Guid"/>s and their corresponding <see cref="WordListEntry"/> objects
        /// </summary>
        [JsonProperty("entries", NullValueHandling = NullValueHandling.Ignore)]
        public Sytato.Utility.ReadOnlyDictionary<Guid, WordListEntry> Entries { get; set; }

        /// <inheritdoc />
        public new WordListSyncItem Clone()
        {
            return (WordListSyncItem)CloneCore();
        }

        /// <summary>
        /// Merges a <see cref="WordListSyncItem"/> when the information is different on one or more devices.
        /// </summary>
        /// <param name="mergeTriple">A <see cref="MergeTriple{WordListSyncItem}"/> containing the older version, 
        ///  newer version, and a version with the common ancestor iteration of the item</param>
        /// <returns>The <see cref="WordListSyncItem"/> after the merge is complete.</returns>
        public static WordListSyncItem MergeChanges(MergeTriple<WordListSyncItem> mergeTriple)
        {
            // Starts from a clone of Newer so any base sync item state not merged below keeps
            // Newer's values.
            var mergeItem = mergeTriple.Newer.Clone();
            mergeItem.Title = mergeTriple.MergeProperty(x => x.Title);
            mergeItem.ImportId = mergeTriple.MergeProperty(x => x.ImportId);
            mergeItem.CreatedDate = mergeTriple.MergeProperty(x => x.CreatedDate);
            // SortOrder is merged as a whole collection, so concurrent edits to different
            // positions do not combine; one side's list wins.
            mergeItem.SortOrder = mergeTriple.MergeProperty(x => x.SortOrder);

            var mergedEntries = new Dictionary<Guid, WordListEntry>();
            // The key set comes from all three versions with null dictionaries treated as no keys,
            // but the lookups below dereference Older.Entries and Newer.Entries directly and need
            // both to be non-null.
            foreach ( var key in mergeTriple.MergeSet(x => x.Entries.IfNotNull(y => y.Keys)))
            {
                WordListEntry entry;
                // If Older has Key but Newer doesn't
                if ( mergeTriple.Older.Entries.ContainsKey(key) && !mergeTriple.Newer.Entries.ContainsKey(key))
                {
                    // An entry only Older still holds is kept from Older, so a key MergeSet keeps
                    // survives even when Newer lacks it.
                    entry = mergeTriple.Older.Entries.GetValueOrDefault(key);
                }
                else
                {
                    // In every other case Newer's entry wins outright; if neither Older nor Newer
                    // holds the key, GetValueOrDefault yields null and that null is stored.
                    entry = mergeTriple.Newer.Entries.GetValueOrDefault(key);
                }
                // Add cannot throw on duplicates here only if MergeSet yields each key once.
                mergedEntries.Add(key, entry);
            }
            mergeItem.Entries = mergedEntries.AsReadOnly();

            return mergeItem;
        }

        /// <summary>
        /// Converts a <see cref="Guid"/> into a string to be used as a word list document sync id
        /// </summary>
        /// <param name="guid">The <see cref="Guid"/> to convert</param>
        /// <returns>A string to use as an word list document sync item's id</returns>
        public static string ConvertGuidToId(Guid guid)
        {
            // Produces lowercase hex without dashes; TryConvertIdToGuid accepts that form as well
            // as the dashed and braced forms the Guid constructor takes.
            return guid.ToLowerNoDashString();
        }

        /// <summary>
        /// Converts a word list sync id returned from <see cref="ConvertGuidToId"/> into a <see cref="Guid"/>
        /// </summary>
        /// <param name="id">The id of a word list sync item</param>
        /// <returns>The <see cref="Guid"/> that the id represents</returns>
        /// <exception cref="FormatException"> Thrown if the id could not be parsed as a <see cref="Guid"/>. </exception>
        public static Guid ConvertIdToGuid(string id)
        {
            var guid = TryConvertIdToGuid(id);
            if ( !guid.HasValue )
            {
                throw new FormatException("Word list item id is in an invalid format. Id=" + id);
            }
            return guid.Value;
        }

        /// <summary>
        /// Converts a word list sync id returned from <see cref="ConvertGuidToId"/> into a <see cref="Guid"/>
        /// </summary>
        /// <param name="id">The id of a word list sync item</param>
        /// <returns>The <see cref="Guid"/> that the id represents if it can be constructed. 
        /// Otherwise, returns null</returns>
        public static Guid? TryConvertIdToGuid(string id)
        {
            try
            {
                // A null id makes the Guid constructor throw ArgumentNullException, which is not
                // caught here, so null does not return null.
                return new Guid(id);
            }
            catch (FormatException)
            {
                // The Guid wasn't able to be constructed from the supplied string
                return null;
            }
        }

        /// <summary>
        /// Provides an implementation for determining whether a <see cref="WordListSyncItem"/> is equivalent to 
        /// another <see cref="WordListSyncItem"/>
        /// </summary>
        /// <param name="other">The <see cref="WordListSyncItem"/> to compare this instance with</param>
        /// <returns><c>true</c> if the instances are equivalent to each other, <c>false</c> otherwise</returns>
        /// <remarks>Does not check if the <see cref="SyncItem.Id"/> properties are equal</remarks>
        protected override bool IsEquivalentToCore(SyncItem other)
        {
            var otherItem = other as WordListSyncItem;

            // Entries match when both are null, or both have the same count and every entry of this
            // item has an equivalent one under the same key in the other.
            return otherItem != null
                   && otherItem.Title == Title
                   && otherItem.ImportId == ImportId
                   && otherItem.CreatedDate == CreatedDate
                   && Equivalence.SequenceEquivalent(otherItem.SortOrder, SortOrder)
                   && (Entries == null ? otherItem.Entries == null : otherItem.Entries != null && otherItem.Entries.Count == Entries.Count
                       && Entries.All(entry => entry.Value.IsEquivalentTo(otherItem.Entries.GetValueOrDefault(entry.Key))));
        }

        /// <summary>
        /// Provides a virtual method to clone the sync item but return a <see cref="SyncItem"/>
        /// </summary>
        /// <returns>The cloned <see cref="SyncItem"/></returns>
        protected override SyncItem CloneCore()
        {
            // The copy constructor shares SortOrder and Entries with the source, relying on both
            // being read-only collections.
            return new WordListSyncItem(this);
        }

        /// <summary>
        /// Checks the state and throws a <see cref="SyncItemException"/> if the object state is invalid.
        /// </summary>
        /// <exception cref="SyncItemException">Thrown if the object is in an invalid state.</exception>
        protected override void ValidateCore()
        {
            if (Title == null)
            {
                throw new SyncItemException("Word list title cannot be null.");
            }

            // ReSharper disable once PossibleInvalidOperationException - ReSharper doesn't recognize the null check
            if (CreatedDate == null)
            {
                throw new SyncItemException("Word list creation date cannot be null.");
            }

            if (SortOrder == null)
            {
                throw new SyncItemException("Word list sort order cannot be null.");
            }

            // Validation runs on each sort order only after the null check above, so a null list
            // reports as a missing sort order rather than a null reference.
            SortOrder.ForEach(x => x.Validate());

            if (Entries == null)
            {
                throw new SyncItemException("Word list entries dictionary cannot be null.");
            }

            foreach (var item in Entries)
            {
                // ReSharper disable once PossibleNullReferenceException - ReSharper doesn't recognize the null check
                if (item.Value == null)
                {
                    throw new SyncItemException("Each word list entry id must have an associated entry object.");
                }
                // Only values are validated; keys are Guids and need no check.
                item.Value.Validate();
            }
        }

        /// <summary>
        /// A private copy constructor for implementation of the <see cref="ICloneable{WordListSyncItem}"/> interface
        /// </summary>
        /// <param name="source">The <see cref="WordListSyncItem"/> to clone</param>
        private WordListSyncItem(WordListSyncItem source)
            : base(source)
        {
            Title = source.Title;
            ImportId = source.ImportId;
            CreatedDate = source.CreatedDate;
            SortOrder = source.SortOrder;
            Entries = source.Entries;
        }
    }
}
