using System;
using Sytato.Utility;
using Sytato.Utility.Json.Converters;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.Highlighting
{
    [ObjectiveCVisible]
    public sealed class HighlightingStyleSyncItem : SyncItem
    {
        /// <summary>
        /// The name of the highlighting styles sync item.
        /// </summary>
        public const String ServiceName = "HighlightingStyles";

        /// <summary>
        /// The maximum allowed length of highlighting style titles.
        /// </summary>
        public static readonly Int32 MaximumTitleLength = 256;

        /// <summary>
        /// The maximum allowed length of highlighting style palettes.
        /// </summary>
        public static readonly Int32 MaximumPaletteLength = 256;

        public HighlightingStyleSyncItem()
        {

        }

        private HighlightingStyleSyncItem(HighlightingStyleSyncItem item)
            : base(item)
        {
            Title = item.Title;
            Palette = item.Palette;
            Format = item.Format;
            ImportDate = item.ImportDate;
        }

        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public String Title { get; set; }

        [JsonProperty("palette", NullValueHandling = NullValueHandling.Ignore)]
        public String Palette { get; set; }

        [JsonProperty("format", NullValueHandling = NullValueHandling.Ignore)]
        public String Format { get; set; }

        [JsonProperty("importDate", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(IsoDateTimeUtcJsonConverter))]
        public DateTime? ImportDate { get; set; }

        /// <summary>
        /// Creates a clone of this instance.
        /// </summary>
        /// <returns>A clone of this instance.</returns>
        public HighlightingStyleSyncItem Clone()
        {
            return (HighlightingStyleSyncItem) CloneCore();
        }

        /// <summary>
        /// Converts a Guid into its string representation.
        /// </summary>
        /// <param name="guid">The Guid to convert.</param>
        /// <returns>The string representation of the <see cref="Guid"/>.</returns>
        public static String ConvertIdToString(Guid guid)
        {
            return guid.ToString();
        }

        /// <summary>
        /// Convert a string ID into a <see cref="Guid"/> if possible
        /// </summary>
        /// <param name="id">The id string to convert to a <see cref="Guid"/>.</param>
        /// <returns>A <see cref="Guid"/>, if id is convertible to a Guid using the default format.</returns>
        /// <exception cref="SyncItemException">If the id cannot be converted to a Guid.</exception>
        public static Guid ConvertIdToGuid(String id)
        {
            Guid? maybeId = TryConvertIdToGuid(id);
            if (maybeId.HasValue == false)
                throw new SyncItemException("ID must be a GUID in the default format.");

            return maybeId.Value;
        }

        public static Guid? TryConvertIdToGuid(String id)
        {
            Guid guid;
            // The round-trip check accepts only the exact string that ConvertIdToString produces,
            // the lowercase dashed form, so a GUID in braces, in uppercase or without dashes is
            // rejected even when it parses.
            if (GuidUtility.TryParse(id, out guid) == false || id != ConvertIdToString(guid))
                return null;

            return guid;
        }

        /// <summary>
        /// Starts from the newer item so that base fields follow it, then merges the style fields
        /// from the triple.
        /// </summary>
        public static HighlightingStyleSyncItem MergeChanges(MergeTriple<HighlightingStyleSyncItem> mergeTriple)
        {
            var mergedItem = mergeTriple.Newer.Clone();

            // Title and palette are merged as one pair, so a result never mixes a title from one
            // side with a palette from the other.
            var titleAndPalette = mergeTriple.MergeProperty(x => new { x.Title, x.Palette });
            mergedItem.Title = titleAndPalette.Title;
            mergedItem.Palette = titleAndPalette.Palette;

            mergedItem.Format = mergeTriple.MergeProperty(x => x.Format);
            mergedItem.ImportDate = mergeTriple.MergeProperty(x => x.ImportDate);

            return mergedItem;
        }

        #region Core Implementations

        protected override Boolean IsEquivalentToCore(SyncItem other)
        {
            var otherHighlightingStyle = other as HighlightingStyleSyncItem;
            return otherHighlightingStyle != null &&
                otherHighlightingStyle.Title == this.Title &&
                otherHighlightingStyle.Format == this.Format &&
                otherHighlightingStyle.Palette == this.Palette &&
                otherHighlightingStyle.ImportDate == this.ImportDate;
        }

        protected override SyncItem CloneCore()
        {
            return new HighlightingStyleSyncItem(this);
        }

        /// <summary>
        /// The id is checked first, so a badly formed id fails before any field check; the length
        /// checks run last, once null has been ruled out.
        /// </summary>
        protected override void ValidateCore()
        {
            ConvertIdToGuid(Id);

            if (Title.IsNullOrEmpty())
                throw new SyncItemException("Title cannot be null or empty.");

            if (Palette.IsNullOrEmpty())
                throw new SyncItemException("Palette cannot be null or empty.");

            // Format may be empty, unlike title and palette; only null is rejected.
            if (Format == null)
                throw new SyncItemException("Format cannot be null.");

            if (Title.Length > MaximumTitleLength)
                throw new SyncItemException(StringUtility.FormatInvariant("Title cannot be longer than {0}.", MaximumTitleLength));

            if (Palette.Length > MaximumPaletteLength)
                throw new SyncItemException(StringUtility.FormatInvariant("Palette cannot be longer than {0}.", MaximumPaletteLength));
        }

        #endregion
    }
}
