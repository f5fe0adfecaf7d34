using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ResourceCollections
{
    /// <summary>
    /// An item of sync data used for encapsulating resource collection data.
    /// </summary>
    public sealed class ResourceCollectionSyncItem : SyncItem, IHasTitle
    {
        /// <summary>
        /// The sync item identifier for resource collection sync items.
        /// </summary>
        public static string ServiceName = "ResourceCollections";

        /// <summary>
        /// Initializes a new instance of <see cref="ResourceCollectionSyncItem"/> class.
        /// </summary>
        /// <remarks>For Deserialization only.</remarks>
        // ReSharper disable once UnusedMember.Global
        public ResourceCollectionSyncItem()
        {
        }

        /// <summary>
        /// The title of the resource collection.
        /// </summary>
        [JsonProperty(PropertyName = "title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        /// <summary>
        /// A Sytato like query that define resources to include in the collection.
        /// </summary>
        [JsonProperty(PropertyName = "includedQuery", NullValueHandling = NullValueHandling.Ignore)]
        public string IncludedQuery { get; set; }

        /// <summary>
        /// A Sytato like query that define resources to exclude in the collection.
        /// </summary>
        [JsonProperty(PropertyName = "excludedQuery", NullValueHandling = NullValueHandling.Ignore)]
        public string ExcludedQuery { get; set; }

        /// <summary>
        /// An list of ids that define resources to include in the collection.
        /// </summary>
        [JsonProperty(PropertyName = "includedResourceIds", NullValueHandling = NullValueHandling.Ignore)]
        public ReadOnlyCollection<string> IncludedResourceIds { get; set; }

        /// <summary>
        /// An list of ids that define resources to exclude in the collection.
        /// </summary>
        [JsonProperty(PropertyName = "excludedResourceIds", NullValueHandling = NullValueHandling.Ignore)]
        public ReadOnlyCollection<string> ExcludedResourceIds { get; set; }

        /// <summary>
        /// An list of ids that define collections to include in the collection.
        /// </summary>
        [JsonProperty(PropertyName = "includedCollectionIds", NullValueHandling = NullValueHandling.Ignore)]
        public ReadOnlyCollection<Guid> IncludedCollectionIds { get; set; }

        /// <summary>
        /// An list of ids that define collections to exclude in the collection.
        /// </summary>
        [JsonProperty(PropertyName = "excludedCollectionIds", NullValueHandling = NullValueHandling.Ignore)]
        public ReadOnlyCollection<Guid> ExcludedCollectionIds { get; set; }

        /// <summary>
        /// Defines if the included and excluded conditions should be intersected in parallel.
        /// </summary>
        [JsonProperty(PropertyName = "isParallel", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(false)]
        public bool IsParallel { get; set; }

        /// <summary>
        /// Creates a deep clone of this item.
        /// </summary>
        /// <returns>A deep clone of the item.</returns>
        public ResourceCollectionSyncItem Clone()
        {
            return (ResourceCollectionSyncItem)CloneCore();
        }

        /// <summary>
        /// Converts a ResourceCollection's Guid TO its Item ID.
        /// </summary>
        /// <param name="guid">The ResourceCollection's ID as a Guid</param>
        /// <returns>The ResourceCollection's Item ID</returns>
        public static string ConvertGuidToId(Guid guid)
        {
            return GuidUtility.ToLowerNoDashString(guid);
        }

        /// <summary>
        /// Converts a ResourceCollection's Item ID TO its Guid.
        /// </summary>
        /// <param name="id">The Resource Collection Item ID</param>
        /// <returns>The Guid of the Sync Item ID.</returns>
        /// <exception cref="SyncItemException">SyncItem Is not in the proper format.</exception>
        public static Guid ConvertIdToGuid(string id)
        {
            Guid guid;
            // Round-tripping rejects GUIDs in any form other than lowercase without dashes, so
            // each collection has a single ID string.
            if (!GuidUtility.TryParse(id, out guid) || id != ConvertGuidToId(guid))
            {
                throw new SyncItemException("ID must be a GUID in the default format.");
            }

            return guid;
        }

        protected override bool IsEquivalentToCore(SyncItem other)
        {
            var resourceCollectionSyncItem = other as ResourceCollectionSyncItem;

            return resourceCollectionSyncItem != null &&
                   resourceCollectionSyncItem.Title == this.Title &&
                   resourceCollectionSyncItem.IncludedQuery == this.IncludedQuery &&
                   resourceCollectionSyncItem.ExcludedQuery == this.ExcludedQuery &&
                   resourceCollectionSyncItem.IncludedResourceIds.AreEqual(this.IncludedResourceIds) &&
                   resourceCollectionSyncItem.ExcludedResourceIds.AreEqual(this.ExcludedResourceIds) &&
                   resourceCollectionSyncItem.IncludedCollectionIds.AreEqual(this.IncludedCollectionIds) &&
                   resourceCollectionSyncItem.ExcludedCollectionIds.AreEqual(this.ExcludedCollectionIds) &&
                   resourceCollectionSyncItem.IsParallel == this.IsParallel;
        }

        protected override SyncItem CloneCore()
        {
            return new ResourceCollectionSyncItem(this);
        }

        protected override void ValidateCore()
        {
            // Only the title is checked; queries, id lists and the parallel flag may all be null
            // or empty.
            if (this.Title == null)
            {
                throw new SyncItemException("Collection must have a title.");
            }
        }

        private ResourceCollectionSyncItem(ResourceCollectionSyncItem source)
            : base(source)
        {
            this.Title = source.Title;
            this.IncludedQuery = source.IncludedQuery;
            this.ExcludedQuery = source.ExcludedQuery;
            // The id collections are shared with the source, not copied.
            this.IncludedResourceIds = source.IncludedResourceIds;
            this.ExcludedResourceIds = source.ExcludedResourceIds;
            this.IncludedCollectionIds = source.IncludedCollectionIds;
            this.ExcludedCollectionIds = source.ExcludedCollectionIds;
            this.IsParallel = source.IsParallel;
        }
    }
}
