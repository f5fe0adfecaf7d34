/*
 * Carries a JSON request body with a set of client IDs and a sequence of notes item revisions. A
 * null value for either property is omitted from the serialized JSON.
 */
#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
namespace Lorvinix.Documents.Contracts.NotesDocs
{
    public class CreateNotesItemsRequest 
    {
        [Newtonsoft.Json.JsonPropertyAttribute("clientIds", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Lorvinix.Sync.Server.SyncClientIds ClientIds { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("items", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.IEnumerable<NotesItemRevisionData> Items { get; set; }
    }
}
