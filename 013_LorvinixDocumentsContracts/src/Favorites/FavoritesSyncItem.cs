#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
using System;
using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.Favorites
{
    public sealed class FavoritesSyncItem : Lorvinix.Sync.SyncItem
    {
        public const string ServiceName = "Favorites";

        public FavoritesSyncItem() { }

        [JsonProperty("parentId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ParentId { get; set; }

        /// <summary>
        /// Because Rank is not nullable, the Ignore setting never omits it from the JSON.
        /// </summary>
        [JsonProperty("rank", NullValueHandling = NullValueHandling.Ignore)]
        public long Rank { get; set; }

        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        [JsonProperty("command", NullValueHandling = NullValueHandling.Ignore)]
        public string Command { get; set; }

        [JsonProperty("resourceId", NullValueHandling = NullValueHandling.Ignore)]
        public string ResourceId { get; set; }

        public FavoritesSyncItem Clone()
        {
            return (FavoritesSyncItem)CloneCore();
        }

        /// <summary>
        /// Converts the specified sync ID to a Guid.
        /// </summary>
        /// <returns><see cref="Guid"/> that is equivalent to the specified sync ID.</returns>
        /// <exception cref="SyncItemException"/>
        public static Guid ConvertIdToGuid(string syncId)
        {
            Guid result;
            if (!GuidUtility.TryParse(syncId, out result) || syncId != FavoritesSyncItem.ConvertGuidToId(result))
                throw new SyncItemException("Sync ID must be a GUID in the default format.");
            return result;
        }

        /// <summary>
        /// Converts the specified Guid to a sync ID.
        /// </summary>
        /// <returns><see cref="string"/> that is equivalent to the specified itemId.</returns>
        public static string ConvertGuidToId(Guid itemId)
        {
            // Default GUID format with lowercase and dashes; ConvertIdToGuid requires exactly this
            // form.
            return itemId.ToString();
        }

        public static FavoritesSyncItem MergeChanges(MergeTriple<FavoritesSyncItem> mergeTriple)
        {
            FavoritesSyncItem mergeResult = mergeTriple.Newer.Clone();
            // Property-based changes are compared, with newer changes as the default
            mergeResult.Title = mergeTriple.MergeProperty<string>(x => x.Title);
            // Merge the pairs in a way that preserves their atomicity as pairs, while consolidating conflicts between the two
            var parentIdAndRank = mergeTriple.MergeProperty(x => new { x.ParentId, x.Rank });
            mergeResult.ParentId = parentIdAndRank.ParentId;
            mergeResult.Rank = parentIdAndRank.Rank;
            // Command and resource ID are also merged as one pair.
            var commandAndResourceId = mergeTriple.MergeProperty(x => new { x.Command, x.ResourceId });
            mergeResult.Command = commandAndResourceId.Command;
            mergeResult.ResourceId = commandAndResourceId.ResourceId;
            return mergeResult;
        }

        /// <summary>
        /// Returns whether the other SyncItem is equivalent to this item.
        /// </summary>
        protected override bool IsEquivalentToCore(SyncItem other)
        {
            var x = other as FavoritesSyncItem;
            return x != null &&
                   this.ParentId == x.ParentId &&
                   this.Rank == x.Rank &&
                   this.Title == x.Title &&
                   this.Command == x.Command &&
                   this.ResourceId == x.ResourceId
                   ;
        }

        protected override SyncItem CloneCore()
        {
            return new FavoritesSyncItem(this);
        }

        protected override void ValidateCore()
        {
            ConvertIdToGuid(Id);
            // Zero, the default for a new item, fails validation, so a rank must be assigned
            // before saving.
            if (Rank <= 0)
                throw new SyncItemException("Rank must be greater than zero.");
            // A null resource ID is allowed; a non-null one must be a legal ID.
            if ((ResourceId != null) && !ResourceIdUtility.IsLegalId(ResourceId))
                throw new SyncItemException(StringUtility.FormatInvariant("Invalid resource id: '{0}'", ResourceId));
        }

        private FavoritesSyncItem(FavoritesSyncItem item) : base(item)
        {
            ParentId = item.ParentId;
            Rank = item.Rank;
            Title = item.Title;
            Command = item.Command;
            ResourceId = item.ResourceId;
        }
    }
}
