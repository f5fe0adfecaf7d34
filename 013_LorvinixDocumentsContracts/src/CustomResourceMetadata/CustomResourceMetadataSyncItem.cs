/*
 * Holds per-resource user metadata as a SyncItem: an optional rating, a tag list, and custom
 * title, abbreviation and series strings, with null properties left out of the JSON. MergeChanges
 * combines the Older and Newer copies of a MergeTriple relative to its Original. It hands each
 * scalar field to MergeProperty and merges tags as sets. Clone, CloneCore and the private copy
 * constructor form one chain, so every copy goes through that constructor. ValidateCore requires a
 * legal resource id and a bounded series length, and IsEquivalentToCore compares all five fields
 * without regard to tag order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.Utility;
using Sytato.Utility.Json;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.CustomResourceMetadata
{
    [ObjectiveCVisible]
    public sealed class CustomResourceMetadataSyncItem : SyncItem
    {
        public const string ServiceName = "CustomResourceMetadata";

        /// <summary>
        /// The limit is inclusive in ValidateCore: a 1024-character series passes and a
        /// 1025-character one throws.
        /// </summary>
        public const int MaxCustomSeriesLength = 1024;

        [JsonProperty("rating", NullValueHandling = NullValueHandling.Ignore)]
        public int? Rating { get; set; }

        [JsonProperty("tags", NullValueHandling = NullValueHandling.Ignore)]
        public ReadOnlyCollection<string> Tags { get; set; }

        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string CustomTitle { get; set; }

        [JsonProperty("abbrev", NullValueHandling = NullValueHandling.Ignore)]
        public string CustomAbbreviation { get; set; }

        [JsonProperty("series", NullValueHandling = NullValueHandling.Ignore)]
        public string CustomSeries { get; set; }


        public CustomResourceMetadataSyncItem()
        {
        }


        public CustomResourceMetadataSyncItem Clone()
        {
            return (CustomResourceMetadataSyncItem)CloneCore();
        }



        public static CustomResourceMetadataSyncItem MergeChanges(MergeTriple<CustomResourceMetadataSyncItem> mergeTriple)
        {
            // Starting from a clone of Newer leaves Newer itself unmodified, and any state the
            // clone carries that is not reassigned below stays as it was in Newer.
            var mergedItem = mergeTriple.Newer.Clone();
            mergedItem.Rating = mergeTriple.MergeProperty(x => x.Rating);
            mergedItem.CustomTitle = mergeTriple.MergeProperty(x => x.CustomTitle);
            mergedItem.CustomAbbreviation = mergeTriple.MergeProperty(x => x.CustomAbbreviation);
            mergedItem.CustomSeries = mergeTriple.MergeProperty(x => x.CustomSeries);

            // Three-way merge of bag of tags
            var originalTags = new HashSet<string>(mergeTriple.Original.Tags.EmptyIfNull());
            // Each list becomes a HashSet, so duplicates within one list collapse and tag matching
            // is exact and case-sensitive.
            var newTags = new HashSet<string>(mergeTriple.Newer.Tags.EmptyIfNull());
            var oldTags = new HashSet<string>(mergeTriple.Older.Tags.EmptyIfNull());
            var guaranteedRemovedTags = new HashSet<string>();
            var safeAddTags = new HashSet<string>();

            // tag removals are unioned
            foreach (var tag in originalTags)
            {
                // both sides must have the tag to preserve it
                if (!newTags.Contains(tag) || !oldTags.Contains(tag))
                {
                    // A tag from Original is dropped if either side lacks it. With Original {a,b},
                    // Newer {a,c} and Older {a,b,d}, only b is marked, because a is on both sides.
                    guaranteedRemovedTags.Add(tag);
                }
            }

            // tag adds are unioned
            foreach (var tag in newTags)
            {
                // A tag absent from Original but present on either side counts as an addition. In
                // the example above this collects c from Newer and d from Older.
                if (!originalTags.Contains(tag))
                {
                    safeAddTags.Add(tag);
                }
            }

            foreach (var tag in oldTags)
            {
                if (!originalTags.Contains(tag))
                {
                    safeAddTags.Add(tag);
                }
            }

            // union
            var mergedTags = originalTags;
            // mergedTags is the same set object as originalTags, so it is edited in place. The
            // removals hold only Original tags and the additions hold none, so the order of these
            // two steps does not change the result, which is {a,c,d} in the example.
            mergedTags.ExceptWith(guaranteedRemovedTags);
            mergedTags.UnionWith(safeAddTags);

            // Sorting gives equal tag sets identical lists no matter which side contributed each
            // tag.
            mergedItem.Tags = mergedTags.Order().ToList().AsReadOnly();

            return mergedItem;
        }


        protected override bool IsEquivalentToCore(SyncItem other)
        {
            var otherCustomResourceMetadata = other as CustomResourceMetadataSyncItem;

            // Both tag lists are sorted before AreEqual, so lists that differ only in order count
            // as equivalent.
            if (otherCustomResourceMetadata != null
                && otherCustomResourceMetadata.Rating == Rating
                && otherCustomResourceMetadata.Tags.EmptyIfNull().Order().AreEqual(Tags.EmptyIfNull().Order())
                && otherCustomResourceMetadata.CustomTitle == CustomTitle
                && otherCustomResourceMetadata.CustomAbbreviation == CustomAbbreviation
                && otherCustomResourceMetadata.CustomSeries == CustomSeries)
            {
                return true;
            }

            return false;
        }


        // This should return a copy of the item.  Call the copy constructor. This is to ensure that items are
        // passed by value and not accidentally modified.
        protected override SyncItem CloneCore()
        {
            return new CustomResourceMetadataSyncItem(this);
        }


        protected override void ValidateCore()
        {
            // The id is checked first, so an item with both a bad id and an overlong series
            // reports the id error. A null CustomSeries passes the length check.
            if (!ResourceIdUtility.IsLegalId(Id))
            {
                throw new SyncItemException("Item Id \"" + Id + "\" is not a valid resource id.");
            }

            if (CustomSeries != null && CustomSeries.Length > MaxCustomSeriesLength)
            {
                throw new SyncItemException("CustomSeries must not exceed " + MaxCustomSeriesLength + " characters.");
            }
        }


        /// <summary>
        /// Copies each field after passing source to the base constructor. Tags is assigned by
        /// reference, so the copy and the source share one collection until one of them is given a
        /// new list, as MergeChanges does.
        /// </summary>
        private CustomResourceMetadataSyncItem(CustomResourceMetadataSyncItem source) : base(source)
        {
            Rating = source.Rating;
            Tags = source.Tags;
            CustomTitle = source.CustomTitle;
            CustomAbbreviation = source.CustomAbbreviation;
            CustomSeries = source.CustomSeries;
        }
    }
}
