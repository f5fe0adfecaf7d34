/*
 * Result payload listing the fetched notes item revisions; the items key is omitted when it is
 * null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.NotesDocs
{
    public class GetNotesItemsResult
    {
        [JsonProperty("items", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<NotesItemRevisionData> Items { get; set; }
    }
}
