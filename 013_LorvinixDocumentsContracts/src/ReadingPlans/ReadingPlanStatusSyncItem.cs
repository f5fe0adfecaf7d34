/*
 * Describes a reading plan status sync item that carries read sessions and an optional resource id
 * as strings. Its sync ids join a user id and a schedule Guid with a slash, the Guid written in
 * lowercase without dashes. JoinSyncId builds these ids and SplitSyncId takes them apart. Clone
 * copies both strings through the private copy constructor.
 */
using System;
using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ReadingPlans
{
    public sealed class ReadingPlanStatusSyncItem : SyncItem
    {
        public const string ServiceName = "ReadingPlanStatuses";

        public ReadingPlanStatusSyncItem()
        {
        }

        [JsonProperty("readSessions", NullValueHandling = NullValueHandling.Ignore)]
        public string ReadSessions { get; set; }
        
        /// <summary>
        /// A resource id. Can be null.
        /// </summary>
        [JsonProperty("resourceId", NullValueHandling = NullValueHandling.Ignore)]
        public string ResourceId { get; set; }

        public ReadingPlanStatusSyncItem Clone()
        {
            return (ReadingPlanStatusSyncItem)this.CloneCore();
        }

        public static string ConvertGuidToId(Guid guid)
        {
            return guid.ToLowerNoDashString();
        }

        public static Guid ConvertIdToGuid(string id)
        {
            return GuidUtility.FromLowerNoDashString(id);
        }

        public static Guid? TryConvertIdToGuid(string id)
        {
            return GuidUtility.TryFromLowerNoDashString(id);
        }

        public sealed class SyncIdParts
        {
            public string UserId { get; set; }
            public Guid ScheduleId { get; set; }
        }

        /// <summary>
        /// Given a sync ID, split it out into the (userId) and (scheduleId) pieces.
        /// </summary>
        /// <param name="syncId">Sync ID to split.</param>
        /// <returns>The userId and scheduleId parts.</returns>
        public static SyncIdParts SplitSyncId(string syncId)
        {
            try
            {
                // Splits at the first slash only, so "u1/x/y" gives user u1 and the schedule part
                // "x/y". A user id that contains a slash therefore cannot be recovered from a
                // joined id.
                string[] parts = syncId.Split(new[] { '/' }, 2);
                if (parts.Length != 2)
                    throw new FormatException("Invalid sync ID.");

                return new SyncIdParts
                {
                    UserId = parts[0],
                    ScheduleId = ConvertIdToGuid(parts[1]),
                };
            }
            catch (FormatException ex)
            {
                // Any FormatException, including the one for a missing slash, is rewrapped with
                // the failing id and keeps the original as its inner exception.
                throw new SyncItemException(@"Failed to parse sync ID: '{0}'. Should be in the format '(userId)/(scheduleId)'".FormatInvariant(syncId), ex);
            }
        }

        public static string JoinSyncId(string userId, Guid scheduleId)
        {
            // Produces the form SplitSyncId expects: user id, a slash, then the Guid in lowercase
            // without dashes.
            return userId + "/" + ConvertGuidToId(scheduleId);
        }

        /// <summary>
        /// Compares the two string properties with ordinal equality, so a null ResourceId and an
        /// empty one differ.
        /// </summary>
        protected override bool IsEquivalentToCore(SyncItem other)
        {
            var item = other as ReadingPlanStatusSyncItem;
            return item != null &&
                item.ReadSessions == this.ReadSessions &&
                item.ResourceId == this.ResourceId;
        }

        protected override SyncItem CloneCore()
        {
            return new ReadingPlanStatusSyncItem(this);
        }

        protected override void ValidateCore()
        {
            // Null means no resource and is accepted, so only a non-null id is checked.
            if (this.ResourceId != null && !ResourceIdUtility.IsLegalId(this.ResourceId))
            {
                throw new SyncItemException("Invalid resource id: '{0}'".FormatInvariant(this.ResourceId));
            }
        }

        private ReadingPlanStatusSyncItem(ReadingPlanStatusSyncItem source)
            : base(source)
        {
            this.ReadSessions = source.ReadSessions;
            this.ResourceId = source.ResourceId;
        }
    }
}
