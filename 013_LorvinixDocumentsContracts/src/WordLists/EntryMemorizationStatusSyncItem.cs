using System;
using System.ComponentModel;
using Sytato.Utility.Json.Converters;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.WordLists
{
    /// <summary>
    /// A sync item representing an entry memorization status.
    /// </summary>
    public class EntryMemorizationStatusSyncItem : SyncItem
    {
        /// <summary>
        /// The name of the service that validates sync item data and makes the sync item available within the application.
        /// </summary>
        public static string ServiceName = "EntryMemorizationStatuses";

        /// <summary>
        /// Empty constructor for serialization purposes.
        /// </summary>
        public EntryMemorizationStatusSyncItem()
        {
        }

        /// <summary>
        /// The timestamp when the corresponding word entry was modified.
        /// </summary>
        [JsonConverter(typeof(IsoDateTimeOffsetJsonConverter))]
        [JsonProperty("entryMod", NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? EntryModifiedDate { get; set; }

        /// <summary>
        /// The index of box where the corresponding word entry is placed. This determines the next date to review the word.
        /// If box index is 0, then the entry is scheduled for immediate review.
        /// For example, if box index is n, then the next scheduled date to review is n days from now.
        /// </summary>
        [DefaultValue(false)]
        [JsonProperty("boxIndex", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? BoxIndex { get; set; }

        /// <inheritdoc />
        protected override bool IsEquivalentToCore(SyncItem other)
        {
            var otherItem = other as EntryMemorizationStatusSyncItem;

            // The base Id is not compared; two statuses for different entries with the same date
            // and box are equivalent.
            return otherItem != null &&
                   otherItem.EntryModifiedDate == EntryModifiedDate &&
                   otherItem.BoxIndex == BoxIndex;
        }

        /// <inheritdoc />
        public new EntryMemorizationStatusSyncItem Clone()
        {
            return (EntryMemorizationStatusSyncItem)CloneCore();
        }

        /// <summary>
        /// Converts a <see cref="Guid"/> to the equivalent sync id.
        /// </summary>
        /// <param name="guid">The <see cref="Guid"/> to convert.</param>
        /// <returns>The sync id equivalent to the <see cref="Guid"/>.</returns>
        public static string ConvertGuidToId(Guid guid)
        {
            // Format "N" gives 32 hex digits with no dashes, which the Guid constructor in
            // ConvertIdToGuid parses back.
            return guid.ToString("N");
        }

        /// <summary>
        /// Converts a sync id to the equivalent <see cref="Guid"/>.
        /// </summary>
        /// <param name="id">The id to convert.</param>
        /// <returns>The <see cref="Guid"/> equivalent to the id.</returns>
        public static Guid ConvertIdToGuid(string id)
        {
            try
            {
                return new Guid(id);
            }
            catch (FormatException ex)
            {
                // Wraps the parse failure with a message naming this item type while keeping the
                // original as the inner exception.
                throw new FormatException("Entry memorization status item id is in an invalid format.", ex);
            }
        }

        /// <inheritdoc />
        protected override SyncItem CloneCore()
        {
            return new EntryMemorizationStatusSyncItem(this);
        }

        /// <inheritdoc />
        protected override void ValidateCore()
        {
            // Both fields are nullable for JSON but required once validated, so a missing property
            // fails here rather than defaulting to zero.
            if (!EntryModifiedDate.HasValue)
            {
                throw new SyncItemException("Entry modified date cannot be null.");
            }

            // BoxIndex 0 is valid and means immediate review; only a missing value is rejected.
            if (!BoxIndex.HasValue)
            {
                throw new SyncItemException("Learning box index cannot be null.");
            }
        }

        /// <summary>
        /// Copy constructor for clone operations.
        /// </summary>
        /// <param name="source">The item to clone.</param>
        private EntryMemorizationStatusSyncItem(EntryMemorizationStatusSyncItem source)
            : base(source)
        {
            EntryModifiedDate = source.EntryModifiedDate;
            BoxIndex = source.BoxIndex;
        }
    }
}
