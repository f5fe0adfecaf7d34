/*
 * Records the prayer status of an item as a sync item with an optional date last prayed and an
 * optional schedule. Ids are GUIDs; ConvertIdToGuid throws on bad input and TryConvertIdToGuid
 * returns null. MergeChanges starts from the newer version, picks LastPrayed by its own rule and
 * merges Schedule through the triple. ValidateCore requires at least one of the two on a
 * non-deleted item.
 */
using System;

using Sytato.Utility;
using Sytato.Utility.IfNotNull;
using Sytato.Utility.Json.Converters;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.PrayerLists
{
    public sealed class PrayerStatusSyncItem : SyncItem
    {
        public static string ServiceName = "PrayerStatuses";

        public PrayerStatusSyncItem()
        {
        }

        private PrayerStatusSyncItem(PrayerStatusSyncItem source) :
            base(source)
        {
            LastPrayed = source.LastPrayed;
            // The schedule is copied through its Clone when present, and a null schedule stays
            // null.
            Schedule = source.Schedule.IfNotNull(x => x.Clone());
        }

        /// <summary>
        /// The last 'prayed' time.
        /// </summary>
        [JsonProperty("lastPrayed", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(IsoDateOnlyJsonConverter))]
        public DateTime? LastPrayed { get; set; }

        /// <summary>
        /// The schedule for the prayer item.
        /// </summary>
        [JsonProperty("schedule", NullValueHandling = NullValueHandling.Ignore)]
        public PrayerSchedule Schedule { get; set; }

        public PrayerStatusSyncItem Clone()
        {
            return (PrayerStatusSyncItem)CloneCore();
        }

        public static string ConvertGuidToId(Guid guid)
        {
            return guid.ToLowerNoDashString();
        }

        public static Guid ConvertIdToGuid(string id)
        {
            try
            {
                // No round-trip check is applied, so any format the Guid constructor accepts,
                // dashed or not, is allowed.
                return new Guid(id);
            }
            catch (FormatException e)
            {
                // Only format errors are rewrapped; a null id surfaces as the
                // ArgumentNullException that the Guid constructor throws.
                throw new FormatException("Prayer status item id is in an invalid format.", innerException: e);
            }
        }

        public static Guid? TryConvertIdToGuid(string id)
        {
            Guid guid;
            if (GuidUtility.TryParse(id, out guid))
            {
                return guid;
            }

            return null;
        }

        protected override bool IsEquivalentToCore(SyncItem other)
        {
            var typedOther = other as PrayerStatusSyncItem;

            return
                typedOther != null &&
                typedOther.LastPrayed == LastPrayed &&
                Equivalence.AreEquivalent(typedOther.Schedule, Schedule);
        }

        /// <summary>
        /// Merges the changes made in the two provided object versions. The provided triple must have a common ancestor.
        /// </summary>
        public static PrayerStatusSyncItem MergeChanges(MergeTriple<PrayerStatusSyncItem> mergeTriple)
        {
            var result = mergeTriple.Newer.Clone();
            // LastPrayed takes the set value when only one side is set, and otherwise the later
            // of the two dates.
            result.LastPrayed =
                mergeTriple.Older.LastPrayed == null && mergeTriple.Newer.LastPrayed != null ? mergeTriple.Newer.LastPrayed :
                mergeTriple.Older.LastPrayed != null && mergeTriple.Newer.LastPrayed == null ? mergeTriple.Older.LastPrayed :
                mergeTriple.Older.LastPrayed != null && mergeTriple.Newer.LastPrayed != null && mergeTriple.Older.LastPrayed.Value.CompareTo(mergeTriple.Newer.LastPrayed.Value) <= 0 ? mergeTriple.Newer.LastPrayed :
                mergeTriple.Older.LastPrayed;

            result.Schedule = mergeTriple.MergeProperty(x => x.Schedule);

            return result;
        }

        protected override SyncItem CloneCore()
        {
            return new PrayerStatusSyncItem(this);
        }

        protected override void ValidateCore()
        {
            // Called only for its exception; a bad id raises FormatException, not
            // SyncItemException.
            ConvertIdToGuid(Id);
            if (LastPrayed == null && Schedule == null && !IsDeleted)
            {
                throw new SyncItemException("At least one of LastPrayed date or Schedule must be set for a non-deleted prayer status.");
            }

            // Runs only when a schedule is set.
            Schedule.IfNotNull(x => x.Validate());
        }
    }
}
