using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.NotesDocs
{
    /// <summary>
    /// A hash of additional information related to a batch patch submission error.
    /// </summary>
    public sealed class NotesSubmitErrorDetails
    {
        /// <summary>
        /// The error code for notes submit error. Used as the Error Class in a <see cref="Sytato.Utility.Json.JsonRpcException"/>.
        /// </summary>
        public const string ErrorCode = "notesSubmitError";

        /// <summary>
        /// The list of notes item revisions for which we have a stale version of the <see cref="NotesItem"/>.
        /// </summary>
        [JsonProperty("missing", NullValueHandling = NullValueHandling.Ignore)]
        public ReadOnlyCollection<NotesItemRevisionId> MissingNotesItemRevisions { get; set; }
    }
}
