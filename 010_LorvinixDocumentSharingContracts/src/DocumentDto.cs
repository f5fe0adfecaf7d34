/*
 * Represents one shared document as serialized with Newtonsoft.Json. Its own values are the id,
 * revision, modification date, deleted flag and title. Nested objects cover creator, modifier,
 * kind, permitted actions, publication, collaboration and copy, and a free-form metadata token
 * rounds it out. ListDocumentsResultDto returns lists of it. Every optional member is left out
 * when null, and together with the short keys this keeps stored output compact.
 */
using Sytato.Utility.Json.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Lorvinix.DocumentSharing.Contracts
{
    public class DocumentDto
    {
        /// <summary>
        /// WARNING: Do not rearrange these serialization constants because they affect the layout of information in stored documents.
        /// They are fixed order here to optimize for space rather than legibility.
        /// </summary>
        private const int SuperFixedSerializationOrder = -999;

        /// <summary>
        /// Every property here uses the same SuperFixedSerializationOrder value, so the Order
        /// setting does not separate them and key order follows their declaration; moving a
        /// declaration can change the layout of stored documents.
        /// </summary>
        [JsonProperty("id", Order = SuperFixedSerializationOrder)]
        [JsonConverter(typeof(GuidLowerNoDashJsonConverter))]
        public Guid DocumentId { get; set; }

        /// <summary>
        /// Determine the current revision of the document.  A round-tripped document will never have
        /// the same revision number twice.
        /// </summary>
        [JsonProperty("rev", Order = SuperFixedSerializationOrder)]
        public long RevisionNumber { get; set; }

        /// <summary>
        /// Nullable and ignored when null, so a document with no modification time has no "mod"
        /// key. When set, it is written through IsoDateTimeOffsetJsonConverter as a DateTimeOffset,
        /// unlike the DateTime values on the nested objects.
        /// </summary>
        [JsonProperty("mod", NullValueHandling = NullValueHandling.Ignore, Order = SuperFixedSerializationOrder)]
        [JsonConverter(typeof(IsoDateTimeOffsetJsonConverter))]
        public DateTimeOffset? ModifiedDate { get; set; }

        /// <summary>
        /// No null or default handling applies, so a live document is stored with "del": false.
        /// </summary>
        [JsonProperty("del", Order = SuperFixedSerializationOrder)]
        public bool IsDeleted { get; set; }

        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore, Order = SuperFixedSerializationOrder)]
        public string Title { get; set; }

        [JsonProperty("creator", NullValueHandling = NullValueHandling.Ignore, Order = SuperFixedSerializationOrder)]
        public UserDto Creator { get; set; }

        [JsonProperty("modifier", NullValueHandling = NullValueHandling.Ignore, Order = SuperFixedSerializationOrder)]
        public UserDto Modifier { get; set; }

        [JsonProperty("kind", NullValueHandling = NullValueHandling.Ignore, Order = SuperFixedSerializationOrder)]
        public DocumentKindDto Kind { get; set; }

        [JsonProperty("actions", NullValueHandling = NullValueHandling.Ignore, Order = SuperFixedSerializationOrder)]
        public AvailableActionsDto AvailableActions { get; set; }

        [JsonProperty("publication", NullValueHandling = NullValueHandling.Ignore, Order = SuperFixedSerializationOrder)]
        public PublicationDto Publication { get; set; }

        [JsonProperty("collaboration", NullValueHandling = NullValueHandling.Ignore, Order = SuperFixedSerializationOrder)]
        public CollaborationDto Collaboration { get; set; }

        [JsonProperty("copy", NullValueHandling = NullValueHandling.Ignore, Order = SuperFixedSerializationOrder)]
        public CopyDto Copy { get; set; }

        /// <summary>
        /// Kept as a JToken so metadata of any shape passes through without a fixed type; the key
        /// is omitted when the property is null.
        /// </summary>
        [JsonProperty("metadata", NullValueHandling = NullValueHandling.Ignore, Order = SuperFixedSerializationOrder)]
        public JToken Metadata { get; set; }
    }
}
