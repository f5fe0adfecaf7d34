/*
 * Identifies a notes item by an Id Guid plus a Revision Guid, both required in JSON and written
 * lower-case without dashes. IdentityComparer matches on Id alone, so two revisions of one item
 * count as equal, while EquivalenceComparer and IsEquivalentTo also require the same Revision.
 */
using System;
using System.Collections.Generic;
using Sytato.Utility;
using Sytato.Utility.Json.Converters;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.NotesDocs
{
    [JsonConverter(typeof(NotesItemRevisionIdJsonConverter))]
    public sealed class NotesItemRevisionId : IHasEquivalence<NotesItemRevisionId>
    {
        /// <summary>
        /// A set or dictionary built with IdentityComparer keeps one entry per Id, so a second
        /// revision of the same item is treated as a duplicate key.
        /// </summary>
        public static readonly IEqualityComparer<NotesItemRevisionId> IdentityComparer = new IdentityComparerImpl();
        public static readonly IEqualityComparer<NotesItemRevisionId> EquivalenceComparer = new EquivalenceComparerImpl();

        /// <summary>
        /// Guid determining the identity of the notes item.
        /// </summary>
        [JsonProperty("id", Required = Required.Always)]
        [JsonConverter(typeof(GuidLowerNoDashJsonConverter))]
        public Guid Id { get; set; }

        /// <summary>
        /// Guid mandating a count against the number of times the note/tag has changed.
        /// NOTE: This is not a modified date.
        /// </summary>
        [JsonProperty("rev", Required = Required.Always)]
        [JsonConverter(typeof(GuidLowerNoDashJsonConverter))]
        public Guid Revision { get; set; }

        public NotesItemRevisionId()
        {
        }

        public NotesItemRevisionId Clone()
        {
            // Both fields are Guid value types, so the clone shares no state with the source.
            return new NotesItemRevisionId(this);
        }

        public bool IsEquivalentTo(NotesItemRevisionId other)
        {
            return other != null && other.Id == Id && other.Revision == Revision;
        }

        private NotesItemRevisionId(NotesItemRevisionId source)
        {
            Id = source.Id;
            Revision = source.Revision;
        }

        private sealed class IdentityComparerImpl : IEqualityComparer<NotesItemRevisionId>
        {
            public bool Equals(NotesItemRevisionId x, NotesItemRevisionId y)
            {
                // Two nulls are equal; a null and a non-null are not.
                if (x == null)
                {
                    return (y == null);
                }
                return (y != null) && (x.Id == y.Id);
            }

            public int GetHashCode(NotesItemRevisionId obj)
            {
                // Hashing only Id keeps this consistent with Equals, which ignores Revision, so
                // all revisions of one item land on the same hash.
                return obj.Id.GetHashCode();
            }
        }

        private sealed class EquivalenceComparerImpl : IEqualityComparer<NotesItemRevisionId>
        {
            public bool Equals(NotesItemRevisionId x, NotesItemRevisionId y)
            {
                if (x == null)
                {
                    return (y == null);
                }
                return (y != null) && ((x.Id == y.Id) && (x.Revision == y.Revision));
            }

            public int GetHashCode(NotesItemRevisionId obj)
            {
                // Combining both hashes agrees with Equals requiring both Id and Revision to
                // match; items differing only in Revision are not equal here.
                return HashCodeUtility.CombineHashCodes(obj.Id.GetHashCode(), obj.Revision.GetHashCode());
            }
        }
    }
}
