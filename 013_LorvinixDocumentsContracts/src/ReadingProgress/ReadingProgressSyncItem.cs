using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.Utility;
using Sytato.Utility.Json.Converters;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ReadingProgress
{
    /// <summary>
    /// An item of sync data used for synchronizing reading progress data.
    /// </summary>
    public sealed class ReadingProgressSyncItem : SyncItem
    {
        /// <summary>
        /// Result of IsRangesOptimal: whether the ranges were already sorted and consolidated, plus
        /// the consolidated form to use when they were not.
        /// </summary>
        public class IsRangesOptimalResult
        {
            public bool IsOptimal { get; set; }
            public ReadOnlyCollection<ReadingProgressRange> OptimalRanges { get; set; }
        }

        /// <summary>
        /// Pieces of a reading progress sync ID, split on the single '/' separator.
        /// </summary>
        public class ResourceVersionPair
        {
            public string Resource { get; set; }
            public string Version { get; set; }
        }

        /// <summary>
        /// The sync item identifier for reading progress sync items.
        /// </summary>
        public const string ServiceName = "ReadingProgress";

        /// <summary>
        /// Initializes a new instance of <see cref="ReadingProgressSyncItem"/> class.
        /// </summary>
        public ReadingProgressSyncItem()
        {
        }

        /// <summary>
        /// The resource ID that the reading progress applies to.
        /// </summary>
        [JsonProperty(PropertyName = "resource", NullValueHandling = NullValueHandling.Ignore)]
        public string ResourceId { get; set; }

        /// <summary>
        /// The resource version that the reading progress applies to.
        /// </summary>
        [JsonProperty(PropertyName = "version", NullValueHandling = NullValueHandling.Ignore)]
        public string ResourceVersion { get; set; }

        /// <summary>
        /// The reading progress ranges.
        /// </summary>
        [JsonProperty(PropertyName = "ranges", NullValueHandling = NullValueHandling.Ignore)]
        public ReadOnlyCollection<ReadingProgressRange> Ranges { get; set; }

        /// <summary>
        /// Creates a deep clone of this item.
        /// </summary>
        /// <returns>A deep clone of the item.</returns>
        public ReadingProgressSyncItem Clone()
        {
            return (ReadingProgressSyncItem)this.CloneCore();
        }

        /// <summary>
        /// Consolidates the <see cref="Ranges"/> ensuring that only non-overlapping and non-adjacent ranges remain.
        /// </summary>
        public void ConsolidateRanges()
        {
            this.Ranges = ConsolidateRanges(this.Ranges).ToReadOnlyCollection();
        }

        /// <summary>
        /// Determines whether ranges are in an optimal form.
        /// </summary>
        /// <returns>A value representing whether the ranges are optimal.</returns>
        public IsRangesOptimalResult IsRangesOptimal()
        {
            // Sorting first means an unsorted but otherwise minimal list is reported as not
            // optimal only if its order differs from the consolidated one.
            var sortedRanges = Ranges.OrderBy(x => x.StartPosition);
            var consolidatedRanges = ConsolidateRanges(sortedRanges);

            return new IsRangesOptimalResult
                   {
                       IsOptimal = sortedRanges.AreEqual(consolidatedRanges, Equivalence.GetEqualityComparer<ReadingProgressRange>()),
                       OptimalRanges = consolidatedRanges.ToReadOnlyCollection()
                   };
        }

        /// <summary>
        /// Consolidates the ranges, ensuring that only non-overlapping and non-adjacent ranges remain.
        /// </summary>
        /// <param name="ranges">The ranges to be consolidated.</param>
        /// <returns>The consolidated ranges list.</returns>
        public static List<ReadingProgressRange> ConsolidateRanges(IEnumerable<ReadingProgressRange> ranges)
        {
            List<ReadingProgressRange> consolidatedRanges = new List<ReadingProgressRange>();
            int start = 0;
            int end = 0;
            bool hasStart = false;

            // Empty and reversed ranges (start >= end) are dropped before merging, and the rest
            // are sorted by start so one forward pass suffices.
            foreach (var range in ranges.Where(x => x.StartPosition < x.EndPosition).OrderBy(x => x.StartPosition))
            {
                // "<=" merges touching ranges as well as overlapping ones: [0,10) and [10,20)
                // become [0,20).
                if (hasStart && range.StartPosition <= end)
                {
                    // A range fully inside the current one, such as [2,5) within [0,10), leaves
                    // the end unchanged.
                    if (range.EndPosition > end)
                    {
                        end = range.EndPosition;
                    }
                }
                else
                {
                    if (hasStart)
                    {
                        // The previous run is closed only when a gap is found, so the last run
                        // still has to be added after the loop.
                        consolidatedRanges.Add(new ReadingProgressRange { StartPosition = start, EndPosition = end });
                    }

                    start = range.StartPosition;
                    end = range.EndPosition;
                    hasStart = true;
                }
            }

            if (hasStart)
            {
                consolidatedRanges.Add(new ReadingProgressRange { StartPosition = start, EndPosition = end });
            }

            return consolidatedRanges;
        }

        /// <summary>
        /// Converts resource and version into a sync ID.
        /// </summary>
        /// <param name="resourceId">The resource ID.</param>
        /// <param name="resourceVersion">The resource version.</param>
        /// <returns>The sync ID of the resource.</returns>
        public static string ConvertResourceVersionPairStringsToSyncId(string resourceId, string resourceVersion)
        {
            // The ID is "resource/version", cut to 100 characters; a cut ID no longer matches its
            // parts, which makes ValidateCore reject it.
            return StringUtility.FormatInvariant("{0}/{1}", resourceId, resourceVersion).Truncate(100);
        }

        /// <summary>
        /// Converts a sync ID into a <see cref="ResourceVersionPair"/>.
        /// </summary>
        /// <param name="syncId">The sync ID.</param>
        /// <returns>A <see cref="ResourceVersionPair"/> generated from the sync ID.</returns>
        public static ResourceVersionPair ConvertSyncIdToResourceVersionPair(string syncId)
        {
            string[] resourceVersionPair = syncId.Split('/');

            // Exactly one '/' is required, so a resource ID or version containing '/' cannot be
            // round-tripped.
            if (resourceVersionPair.Length != 2)
            {
                throw new ArgumentException("Invalid sync ID");
            }

            return new ResourceVersionPair { Resource = resourceVersionPair[0], Version = resourceVersionPair[1] };
        }

        protected override bool IsEquivalentToCore(SyncItem other)
        {
            var readingProgressSyncItem = other as ReadingProgressSyncItem;

            return readingProgressSyncItem != null &&
                   this.ResourceId == readingProgressSyncItem.ResourceId &&
                   this.ResourceVersion == readingProgressSyncItem.ResourceVersion &&
                   readingProgressSyncItem.Ranges.AreEqual(this.Ranges, new GenericEqualityComparer<ReadingProgressRange>((x, y) => x.IsEquivalentTo(y)));
        }

        protected override SyncItem CloneCore()
        {
            return new ReadingProgressSyncItem(this);
        }


        protected override void ValidateCore()
        {
            // The ID check runs first, so a null resource ID or version fails here as an ID
            // mismatch before the null checks below.
            if (ReadingProgressSyncItem.ConvertResourceVersionPairStringsToSyncId(this.ResourceId, this.ResourceVersion) != this.Id)
            {
                throw new SyncItemException("Id does not match both resource ID and resource version.");
            }

            if (this.ResourceId == null)
            {
                throw new SyncItemException("Resource id must not be null.");
            }

            if (!ResourceIdUtility.IsLegalId(this.ResourceId))
            {
                throw new SyncItemException("Resource Id is not valid");
            }

            if (this.ResourceVersion == null)
            {
                throw new SyncItemException("Resource version must not be null.");
            }

            if (this.Ranges == null)
            {
                throw new SyncItemException("Ranges must not be null.");
            }

            this.Ranges.ForEach(range => range.Validate());
        }

        private ReadingProgressSyncItem(ReadingProgressSyncItem item) : base(item)
        {
            this.ResourceId = item.ResourceId;
            this.ResourceVersion = item.ResourceVersion;
            // Ranges and the ranges within it are copied, so the clone shares no range objects with the source.
            this.Ranges = item.Ranges.IfNotNull(x => x.Select(range => range.Clone()).ToReadOnlyCollection());
        }
    }
}
