/*
 * Sync item that records a resource use by a nullable Date, whose setter also fills the base
 * ModifiedDate when that is still null; the type adds no fields of its own to the equivalence
 * check, which only requires the other item to be a ResourceUseSyncItem.
 */
using System;
using Lorvinix.Sync;
using Sytato.Utility.Json.Converters;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.LibraryCatalog
{
    public sealed class ResourceUseSyncItem : SyncItem
    {
        private DateTimeOffset? m_date;

        public ResourceUseSyncItem()
        {
        }

        [JsonProperty("date")]
        [JsonConverter(typeof(IsoDateTimeOffsetJsonConverter))]
        public DateTimeOffset? Date
        {
            get { return m_date; }
            set
            {
                m_date = value;
                // Only a null ModifiedDate is filled in, so a later Date change leaves an existing
                // ModifiedDate as it is, and setting a null Date while ModifiedDate is null leaves
                // it null.
                if (ModifiedDate == null)
                {
                    ModifiedDate = value;
                }
            }
        }

        protected override bool IsEquivalentToCore(SyncItem other)
        {
            return other is ResourceUseSyncItem;
        }

        protected override SyncItem CloneCore()
        {
            return new ResourceUseSyncItem(this);
        }

        protected override void ValidateCore()
        {
        }

        private ResourceUseSyncItem(ResourceUseSyncItem other) : base(other)
        {
            Date = other.Date;
        }
    }
}
