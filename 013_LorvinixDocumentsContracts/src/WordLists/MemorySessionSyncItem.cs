/*
 * Sync item recording one session against a list: the list's id and modified date, the session
 * start and end, a count of entries and the id of the last entry. All six fields take part in
 * equivalence and are copied by Clone, and ValidateCore requires all of them except
 * LastDrilledEntryId. Ids are written in the Guid "N" format, while ConvertIdToGuid accepts any
 * format the Guid constructor parses, so output of ConvertGuidToId always converts back.
 */
using System;
using Sytato.Utility.Json.Converters;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.WordLists
{
    public class MemorySessionSyncItem : SyncItem
    {
        public static string ServiceName = "MemorySessions";

        public MemorySessionSyncItem()
        {
        }

        /// <summary>
        /// Copies this type's fields; the base constructor copies those of SyncItem.
        /// </summary>
        private MemorySessionSyncItem(MemorySessionSyncItem source)
            : base(source)
        {
            // Every field is a nullable value type, so plain assignment gives the clone
            // independent values.
            ListId = source.ListId;
            ListModifiedDate = source.ListModifiedDate;

            StartDate = source.StartDate;
            EndDate = source.EndDate;

            DrilledEntryCount = source.DrilledEntryCount;
            LastDrilledEntryId = source.LastDrilledEntryId;
        }

        [JsonProperty("listId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ListId { get; set; }

        [JsonProperty("listMod", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(IsoDateTimeOffsetJsonConverter))]
        public DateTimeOffset? ListModifiedDate { get; set; }

        [JsonProperty("startDate", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(IsoDateTimeOffsetJsonConverter))]
        public DateTimeOffset? StartDate { get; set; }

        [JsonProperty("endDate", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(IsoDateTimeOffsetJsonConverter))]
        public DateTimeOffset? EndDate { get; set; }

        [JsonProperty("drilledEntryCount", NullValueHandling = NullValueHandling.Ignore)]
        public Int32? DrilledEntryCount { get; set; }

        [JsonProperty("lastDrilledEntryId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? LastDrilledEntryId { get; set; }

        protected override Boolean IsEquivalentToCore(SyncItem other)
        {
            var otherMSSyncItem = other as MemorySessionSyncItem;
            // Any other type, including null, is never equivalent.
            if (otherMSSyncItem == null)
                return false;

            // These are lifted comparisons on nullables: two nulls compare equal and a null
            // against a value does not.
            if (otherMSSyncItem.ListId != ListId)
                return false;

            // DateTimeOffset equality compares the instant, so the same moment written with
            // different offsets counts as equivalent.
            if (otherMSSyncItem.ListModifiedDate != ListModifiedDate)
                return false;

            if (otherMSSyncItem.StartDate != StartDate)
                return false;

            if (otherMSSyncItem.EndDate != EndDate)
                return false;

            if (otherMSSyncItem.DrilledEntryCount != DrilledEntryCount)
                return false;

            if (otherMSSyncItem.LastDrilledEntryId != LastDrilledEntryId)
                return false;

            return true;
        }

        public MemorySessionSyncItem Clone()
        {
            return (MemorySessionSyncItem)CloneCore();
        }

        public static string ConvertGuidToId(Guid guid)
        {
            // The "N" format gives 32 hex digits with no dashes or braces.
            return guid.ToString("N");
        }

        public static Guid ConvertIdToGuid(String id)
        {
            try
            {
                // Only FormatException is rewrapped with a clearer message; a null id raises the
                // Guid constructor's ArgumentNullException unchanged.
                return new Guid(id);
            }
            catch (FormatException ex)
            {
                throw new FormatException("Memory session item id is in an invalid format.", ex);
            }
        }

        protected override SyncItem CloneCore()
        {
            return new MemorySessionSyncItem(this);
        }

        protected override void ValidateCore()
        {
            // The checks run in order and stop at the first missing field. LastDrilledEntryId is
            // never checked, and DrilledEntryCount is only checked for presence, so any value
            // including zero passes.
            if (ListId.HasValue == false)
                throw new SyncItemException("List Id cannot be null.");

            if (ListModifiedDate.HasValue == false)
                throw new SyncItemException("List modified date cannot be null.");

            if (StartDate.HasValue == false)
                throw new SyncItemException("List start date cannot be null.");

            if (EndDate.HasValue == false)
                throw new SyncItemException("List end date cannot be null.");

            if (DrilledEntryCount.HasValue == false)
                throw new SyncItemException("Drilled entry count cannot be null.");
        }
    }
}
