using System;
using System.ComponentModel;
using Sytato.Utility;
using Sytato.Utility.IfNotNull;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ReadingPlans
{
    /// <summary>
    /// A sync item representing a Reading Plan document.
    /// </summary>
    public sealed class ReadingPlanSyncItem : SyncItem, IHasTitle, IHasGroup
    {
        /// <summary>
        /// The name of the service that validates sync item data and makes the sync item available within the application.
        /// </summary>
        public const string ServiceName = "ReadingPlans";

        /// <summary>
        /// Empty constructor for serialization purposes.
        /// </summary>
        public ReadingPlanSyncItem()
        {
        }


        /// <summary>
        /// Title of reading plan document.
        /// </summary>
        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        /// <summary>
        /// Whether or not the user has edited the title.
        /// </summary>
        [JsonProperty("hasUserEditedTitle", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(false)]
        public bool HasUserEditedTitle { get; set; }

        /// <summary>
        /// The id of the collection this document is in.
        /// </summary>
        [JsonProperty("groupId", NullValueHandling = NullValueHandling.Ignore)]
        public string GroupId { get; set; }

        /// <summary>
        /// The reading plan settings.
        /// </summary>
        [JsonProperty("settings", NullValueHandling = NullValueHandling.Ignore)]
        public ReadingPlanSettings Settings { get; set; }

        /// <summary>
        /// The reading plan schedule.
        /// </summary>
        [JsonProperty("schedule", NullValueHandling = NullValueHandling.Ignore)]
        public ReadingPlanSchedule Schedule { get; set; }

        /// <inheritdoc />
        public new ReadingPlanSyncItem Clone()
        {
            return (ReadingPlanSyncItem)CloneCore();
        }

        /// <summary>
        /// Converts a <see cref="Guid"/> to the equivalent sync id.
        /// </summary>
        /// <param name="guid">The <see cref="Guid"/> to convert.</param>
        /// <returns>The sync id equivalent to the <see cref="Guid"/>.</returns>
        public static string ConvertGuidToId(Guid guid)
        {
            return DocumentSyncUtility.ConvertGuidToDocumentId("ReadingPlan", guid);
        }

        /// <summary>
        /// Converts a sync id to the equivalent <see cref="Guid"/>.
        /// </summary>
        /// <param name="id">The id to convert.</param>
        /// <returns>The <see cref="Guid"/> equivalent to the id.</returns>
        public static Guid ConvertIdToGuid(string id)
        {
            return DocumentSyncUtility.ConvertDocumentIdToGuid(id);
        }

        /// <summary>
        /// Converts a sync id to the equivalent <see cref="Guid"/>.
        /// </summary>
        /// <param name="id">The id to convert.</param>
        /// <returns>The <see cref="Guid"/> equivalent to the id.</returns>
        public static Guid? TryConvertIdToGuid(string id)
        {
            return DocumentSyncUtility.TryConvertDocumentIdToGuid(id);
        }

        /// <summary>
        /// Determines whether another sync item is equivalent to this sync item.
        /// </summary>
        /// <param name="other">The other sync item.</param>
        /// <returns><c>true</c> if the items are equivalent; <c>false</c> otherwise.</returns>
        /// <remarks>Derived classes can override this in order to determine equivalence without
        /// comparing <see cref="SyncItem.Id"/> to <paramref name="other"/>'s <see cref="SyncItem.Id"/>.</remarks>
        protected override bool IsEquivalentToCore(SyncItem other)
        {
            var otherStatus = other as ReadingPlanSyncItem;
            // Schedule and Settings are compared through Equivalence.AreEquivalent, which takes
            // null arguments, while the base Id is not compared.
            return otherStatus != null &&
                   otherStatus.Title == Title &&
                   otherStatus.HasUserEditedTitle == HasUserEditedTitle &&
                   otherStatus.GroupId == GroupId &&
                   Equivalence.AreEquivalent(otherStatus.Schedule, Schedule) &&
                   Equivalence.AreEquivalent(otherStatus.Settings, Settings);
        }

        /// <inheritdoc />
        protected override SyncItem CloneCore()
        {
            return new ReadingPlanSyncItem(this);
        }

        /// <inheritdoc />
        protected override void ValidateCore()
        {
            // Called only for its side effect: an Id that is not a valid reading plan document id
            // throws here before anything else is checked.
            ConvertIdToGuid(Id);

            // Settings are required but Schedule is optional, so only Schedule is validated
            // conditionally.
            if (Settings == null)
            {
                throw new SyncItemException("Reading plan is missing its settings.");
            }

            Settings.Validate();
            Schedule.IfNotNull(x => x.Validate());
        }

        /// <summary>
        /// Copy constructor for clone operations.
        /// </summary>
        /// <param name="source">The item to clone.</param>
        private ReadingPlanSyncItem(ReadingPlanSyncItem source)
            : base(source)
        {
            Title = source.Title;
            HasUserEditedTitle = source.HasUserEditedTitle;
            GroupId = source.GroupId;
            // Unlike the word list item, nested objects are deep-cloned, so a clone can be edited
            // without touching the source's settings or schedule.
            Schedule = source.Schedule.IfNotNull(x => x.Clone());
            Settings = source.Settings.IfNotNull(x => x.Clone());
        }
    }
}
