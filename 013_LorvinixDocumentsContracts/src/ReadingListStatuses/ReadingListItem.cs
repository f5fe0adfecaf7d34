/*
 * Holds a reading-list entry's checked flag and modification time, which Json.NET writes as
 * "checked" and "mod", with the date going through an ISO converter. Clone, field-wise equivalence
 * and a three-way merge all work on these two properties. The merge starts from the newer side and
 * takes both values as one unit.
 */
using System;
using Sytato.Utility;
using Sytato.Utility.Json.Converters;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ReadingListStatuses
{
    public sealed class ReadingListItem : IHasEquivalence<ReadingListItem>
    {
        // Need a parameterless constructor for convenience of deserialization.
        public ReadingListItem()
        {
        }

        [JsonProperty("checked", NullValueHandling=NullValueHandling.Ignore)]
        public Boolean Checked { get; set; }

        [JsonProperty("mod", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(IsoDateTimeOffsetJsonConverter))]
        public DateTimeOffset ModifiedDate { get; set; }

        public ReadingListItem Clone()
        {
            return new ReadingListItem(this);
        }

        public static ReadingListItem MergeChanges(MergeTriple<ReadingListItem> mergeTriple)
        {
            // The result starts as a copy of Newer. Both properties are then selected as one
            // anonymous object, so the merge settles the flag and its date together instead of
            // separately.
            var result = mergeTriple.Newer.Clone();
            var checkedTemp = mergeTriple.MergeProperty(x => new {x.Checked, x.ModifiedDate});
            result.Checked = checkedTemp.Checked;
            result.ModifiedDate = checkedTemp.ModifiedDate;
            return result;
        }

        public Boolean IsEquivalentTo(ReadingListItem other)
        {
            // DateTimeOffset equality compares instants, so the same moment written with different
            // offsets counts as equivalent.
            return other != null
                   && other.Checked == Checked
                   && other.ModifiedDate == ModifiedDate;
        }

        // Convenience "copy constructor" for implementing Clone.
        private ReadingListItem(ReadingListItem source)
        {
            // Both properties are value types, so the copy shares nothing with the source.
            Checked = source.Checked;
            ModifiedDate = source.ModifiedDate;
        }
    }
}
