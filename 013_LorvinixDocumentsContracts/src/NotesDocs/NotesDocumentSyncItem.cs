/*
 * Defines the sync document for a set of notes: title, import id, creation date and a list of item
 * revision ids, serialized under Json.NET property names. Clone goes through CloneCore to the
 * private copy constructor, which clones each item and the patch. ValidateCore demands an id that
 * survives conversion to a Guid and back, and a title on full revisions. VerifyPatchCheck extends
 * the base patch check so that a creation date written with a different time zone offset can still
 * match.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.Utility;
using Sytato.Utility.Json.Converters;
using Lorvinix.Sync;
using Lorvinix.Sync.Patch;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lorvinix.Documents.Contracts.NotesDocs
{
    public sealed class NotesDocumentSyncItem : JsonPatchableSyncItem<NotesDocumentSyncItem>, IHasTitle
    {
        public const string ServiceName = "Notes";

        public NotesDocumentSyncItem()
        {
        }

        /// <summary>
        /// Title of the Notes. Must be not null in full revision. 
        /// </summary>    
        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        [JsonProperty("importId", NullValueHandling = NullValueHandling.Ignore)]
        public string ImportId { get; set; }

        /// <summary>
        /// Creation Date of the Note.
        /// </summary>
        [JsonProperty("created", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(IsoDateTimeOffsetJsonConverter))]
        public DateTimeOffset CreatedDate { get; set; }

        [JsonProperty("items", NullValueHandling = NullValueHandling.Ignore)]
        public ReadOnlyCollection<NotesItemRevisionId> Items { get; set; }

        /// <summary>
        /// Returns a copy built by the private copy constructor, so item revision ids and the patch
        /// are cloned rather than shared.
        /// </summary>
        public NotesDocumentSyncItem Clone()
        {
            return (NotesDocumentSyncItem)this.CloneCore();
        }

        public static Guid ConvertIdToGuid(string documentId)
        {
            return DocumentSyncUtility.ConvertDocumentIdToGuid(documentId);
        }

        public static string ConvertIdToString(Guid id)
        {
            return DocumentSyncUtility.ConvertGuidToDocumentId(ServiceName, id);
        }

        /// <summary>
        /// Drops only the item list, while title, import id and creation date stay.
        /// </summary>
        public override void ClearContent()
        {
            this.Items = null;
        }

        /// <summary>
        /// The base checks run first. DateTimeOffset equality compares instants, so the same moment
        /// written at different offsets counts as equal.
        /// </summary>
        protected override bool IsEquivalentToCore(SyncItem other)
        {
            if (!base.IsEquivalentToCore(other))
            {
                return false;
            }
            var patchable = other as NotesDocumentSyncItem;
            return patchable != null &&
                patchable.Title == this.Title &&
                patchable.ImportId == this.ImportId &&
                patchable.CreatedDate == this.CreatedDate &&
                patchable.Items.AreEqual(this.Items, Equivalence.GetEqualityComparer<NotesItemRevisionId>());
        }

        protected override SyncItem CloneCore()
        {
            return new NotesDocumentSyncItem(this);
        }

        protected override void ValidateCore()
        {
            // An id in any form other than the one ConvertIdToString produces for its Guid fails
            // this round trip.
            if (ConvertIdToString(ConvertIdToGuid(this.Id)) != this.Id)
            {
                throw new SyncItemException("Id does not round-trip.");
            }

            // A patch may omit the title, but a full revision needs one.
            if (!IsPatch() && Title == null)
            {
                throw new SyncItemException("Title must not be null");
            }
        }

        /// <summary>
        /// When the base check throws, the created value is rewritten at each known offset from -12
        /// to +13 hours and the patch check is recomputed. The first match accepts the patch;
        /// otherwise the original exception is rethrown.
        /// </summary>
        protected override void VerifyPatchCheck(NotesDocumentSyncItem patchableItem, JToken patched)
        {
            try
            {
                base.VerifyPatchCheck(patchableItem, patched);
            }
            catch (SyncItemPatchException)
            {
                // retry the check with the creation date expressed in each known time zone offset
                string originalPatchCheck = PatchCheck;
                // Edits a copy, so the patched token passed in stays as it was.
                JObject patchedObject = new JObject((JObject)patched);
                DateTimeOffset createdDate = DateTimeOffsetUtility.ParseIso8601(patchedObject["created"].ToString());
                bool resolved = false;
                foreach (var offset in s_timeZoneOffsets)
                {
                    // Only the offset changes, not the instant: 10:00 at +00:00 becomes 05:00 at
                    // -05:00.
                    patchedObject["created"] = createdDate.ToOffset(offset).ToIso8601();
                    if (originalPatchCheck == CreatePatchCheck(patchedObject))
                    {
                        resolved = true;
                        break;
                    }
                }
                if (!resolved)
                {
                    // A bare throw keeps the original exception and its stack trace.
                    throw;
                }
            }
        }

        private NotesDocumentSyncItem(NotesDocumentSyncItem source)
            : base(source)
        {
            this.Title = source.Title;
            this.ImportId = source.ImportId;
            this.CreatedDate = source.CreatedDate;
            // Each item revision id is cloned into a new read-only list, so the copy shares no
            // items with the source.
            this.Items = source.Items.IfNotNull(x => x.Select(r => r.Clone()).ToList().AsReadOnly());
            this.Patch = source.Patch.IfNotNull(x => x.Clone());
            this.PatchCheck = source.PatchCheck;
        }

        // All timezoneinfo
        private static readonly TimeSpan[] s_timeZoneOffsets = new []
        {
            TimeSpan.FromHours(-12),
            TimeSpan.FromHours(-11),
            TimeSpan.FromHours(-10),
            TimeSpan.FromHours(- 9),
            TimeSpan.FromHours(- 8),
            TimeSpan.FromHours(- 7),
            TimeSpan.FromHours(- 6),
            TimeSpan.FromHours(- 5),
            TimeSpan.FromHours(-4.5),
            TimeSpan.FromHours(- 4),
            TimeSpan.FromHours(-3.5),
            TimeSpan.FromHours(- 3),
            TimeSpan.FromHours(- 2),
            TimeSpan.FromHours(- 1),
            TimeSpan.FromHours(0),
            TimeSpan.FromHours(1),
            TimeSpan.FromHours(2),
            TimeSpan.FromHours(3),
            TimeSpan.FromHours(3.5),
            TimeSpan.FromHours(4),
            TimeSpan.FromHours(4.5),
            TimeSpan.FromHours(5),
            TimeSpan.FromHours(5.5),
            TimeSpan.FromHours(5.75),
            TimeSpan.FromHours(6),
            TimeSpan.FromHours(6.5),
            TimeSpan.FromHours(7),
            TimeSpan.FromHours(8),
            TimeSpan.FromHours(9),
            TimeSpan.FromHours(9.5),
            TimeSpan.FromHours(10),
            TimeSpan.FromHours(11),
            TimeSpan.FromHours(12),
            TimeSpan.FromHours(13),
        };
    }
}
