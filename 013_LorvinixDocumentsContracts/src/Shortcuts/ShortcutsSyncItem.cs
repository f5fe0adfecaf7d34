using System;
using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Lorvinix.Documents.Contracts.Shortcuts
{
    /// <summary>
    /// A shortcut from the Program Bar, needing background synchronization.
    /// </summary>
    public sealed class ShortcutsSyncItem : SyncItem
    {
        /// <summary>
        /// The sync item identifier for shortcut's sync items.
        /// </summary>
        public const string ServiceName = "Shortcuts";

        /// <summary>
        /// Initializes a new instance of <see cref="ShortcutsSyncItem"/> class.
        /// </summary>
        /// <remarks>For deserialization only.</remarks>
        // ReSharper disable once UnusedMember.Global
        public ShortcutsSyncItem()
        {
        }

        /// <summary>
        /// The gap to use when the user does not specify a rank.
        /// </summary>
        public static readonly long DefaultRankGap = 1000000000; // 1e9

        /// <summary>
        /// The title of the shortcut.
        /// </summary>
        [JsonProperty(PropertyName = "title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        /// <summary>
        /// The sort rank of the shortcut.
        /// </summary>
        [JsonProperty(PropertyName = "rank", NullValueHandling = NullValueHandling.Ignore)]
        public long Rank { get; set; }

        /// <summary>
        /// The command that gets triggered when the shortcut is clicked.
        /// </summary>
        [JsonProperty(PropertyName = "command", NullValueHandling = NullValueHandling.Ignore)]
        public string Command { get; set; }
        
        /// <summary>
        /// The optional resource ID of the shortcut.
        /// </summary>
        [JsonProperty(PropertyName = "resourceId", NullValueHandling = NullValueHandling.Ignore)]
        public string ResourceId { get; set; }

        /// <summary>
        /// The optional display mode of the shortcut. Defaults to <see cref="ShortcutDisplayMode.IconOnly"/>.
        /// </summary>
        [DefaultValue(ShortcutDisplayMode.IconOnly)]
        [JsonProperty(PropertyName = "displayMode", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public ShortcutDisplayMode DisplayMode { get; set; }

        /// <summary>
        /// The optional label of the shortcut.
        /// </summary>
        [JsonProperty(PropertyName = "customLabel", NullValueHandling = NullValueHandling.Ignore)]
        public string CustomLabel { get; set; }

        /// <summary>
        /// The optional URI of the icon of the shortcut.
        /// </summary>
        [JsonProperty(PropertyName = "iconUri", NullValueHandling = NullValueHandling.Ignore)]
        public string IconUri { get; set; }


        /// <summary>
        /// The optional bytes of the icon of the shortcut.
        /// </summary>
        [JsonProperty(PropertyName = "iconBytes", NullValueHandling = NullValueHandling.Ignore)]
        public byte[] IconBytes { get; set; }

        /// <summary>
        /// Converts a Shortcut's Guid to its Item ID.
        /// </summary>
        /// <param name="guid">The shortcut's ID as a Guid</param>
        /// <returns>The Shortcut's Item ID</returns>
        public static string ConvertGuidToId(Guid guid)
        {
            // IDs are the lowercase 32-hex-digit form without dashes.
            return GuidUtility.ToLowerNoDashString(guid);
        }

        /// <summary>
        /// Converts a Shortcut's Item ID to its Guid.
        /// </summary>
        /// <param name="id">The shortcut's Item ID</param>
        /// <returns>The Guid of the Shortcut's ID</returns>
        /// <exception cref="SyncItemException">SyncItem Is not in the proper format.</exception>
        public static Guid ConvertIdToGuid(string id)
        {
            Guid guid;
            // Round-tripping rejects GUIDs that parse but are written in another format
            // (uppercase, dashes or braces), so each shortcut has exactly one ID string.
            if (!GuidUtility.TryParse(id, out guid) || id != ConvertGuidToId(guid))
            {
                throw new SyncItemException("ID must be a GUID in the default format.");
            }

            return guid;
        }

        /// <summary>
        /// Creates a clone of this Shortcut item.
        /// </summary>
        public ShortcutsSyncItem Clone()
        {
            return (ShortcutsSyncItem)CloneCore();
        }

        /// <summary>
        /// Merges a triple of shortcut sync items, resolving any conflicts.
        /// </summary>
        /// <param name="mergeTriple"><see cref="MergeTriple{ShortcutsSyncItem}"/> being merged.</param>
        /// <returns><see cref="ShortcutsSyncItem"/> after the merge has occurred.</returns>
        public static ShortcutsSyncItem MergeChanges(MergeTriple<ShortcutsSyncItem> mergeTriple)
        {
            // Starts from the newer item so base-class state not merged below comes from the newer
            // side.
            var resultChangeset = mergeTriple.Newer.Clone();

            resultChangeset.Title = mergeTriple.MergeProperty(x => x.Title);
            resultChangeset.Rank = mergeTriple.MergeProperty(x => x.Rank);

            // We merge Command and ResourceId together as they need to define a unique default display name.
            var commandAndResourceId = mergeTriple.MergeProperty(x => new { x.Command, x.ResourceId });
            resultChangeset.Command = commandAndResourceId.Command;
            resultChangeset.ResourceId = commandAndResourceId.ResourceId;

            resultChangeset.DisplayMode = mergeTriple.MergeProperty(x => x.DisplayMode);
            resultChangeset.CustomLabel = mergeTriple.MergeProperty(x => x.CustomLabel);
            // Arrays compare by reference by default, so a content comparer keeps identical icons
            // from counting as a conflict.
            resultChangeset.IconBytes = mergeTriple.MergeProperty(x => x.IconBytes, new GenericEqualityComparer<byte[]>(ArrayUtility.AreEqual));
            resultChangeset.IconUri = mergeTriple.MergeProperty(x => x.IconUri);

            return resultChangeset;
        }

        protected override bool IsEquivalentToCore(SyncItem other)
        {
            var otherAsShortcutsSyncItem = other as ShortcutsSyncItem;

            // Unlike reading progress items, a different item type yields false rather than an
            // exception.
            return otherAsShortcutsSyncItem != null &&
                this.Title == otherAsShortcutsSyncItem.Title &&
                this.Rank == otherAsShortcutsSyncItem.Rank &&
                this.Command == otherAsShortcutsSyncItem.Command &&
                this.ResourceId == otherAsShortcutsSyncItem.ResourceId &&
                this.DisplayMode == otherAsShortcutsSyncItem.DisplayMode &&
                this.CustomLabel == otherAsShortcutsSyncItem.CustomLabel &&
                this.IconUri == otherAsShortcutsSyncItem.IconUri &&
                ArrayUtility.AreEqual(this.IconBytes, otherAsShortcutsSyncItem.IconBytes);
        }

        protected override SyncItem CloneCore()
        {
            return new ShortcutsSyncItem(this);
        }

        protected override void ValidateCore()
        {
            if (this.Title == null)
            {
                throw new SyncItemException("Shortcut must have a title");
            }

            // Zero and negative ranks are rejected; DefaultRankGap gives room to insert shortcuts
            // between existing ranks.
            if (this.Rank <= 0)
            {
                throw new SyncItemException("Rank must be greater than zero");
            }

            if (this.Command == null)
            {
                throw new SyncItemException("Shortcut must have a command");
            }

            // Null and empty resource IDs are both allowed; only a non-empty one must be a legal
            // ID.
            if (!StringUtility.IsNullOrEmpty(this.ResourceId) &&
                !ResourceIdUtility.IsLegalId(this.ResourceId))
            {
                throw new SyncItemException(StringUtility.FormatInvariant("Invalid resource id: '{0}'", this.ResourceId));
            }
        }

        private ShortcutsSyncItem(ShortcutsSyncItem source) : base(source)
        {
            this.Title = source.Title;
            this.Rank = source.Rank;
            this.Command = source.Command;
            this.ResourceId = source.ResourceId;
            this.DisplayMode = source.DisplayMode;
            this.CustomLabel = source.CustomLabel;
            this.IconUri = source.IconUri;
            // The icon bytes are copied so editing the clone's array does not change the source.
            this.IconBytes = (source.IconBytes != null) ? (byte[])source.IconBytes.Clone() : null;
        }
    }
}
