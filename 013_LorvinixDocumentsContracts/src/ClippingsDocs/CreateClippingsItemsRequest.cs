/*
 * Carries a JSON request body with a set of client IDs and a sequence of clippings item revisions.
 * A null value for either property is left out of the serialized JSON.
 */
#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
namespace Lorvinix.Documents.Contracts.ClippingsDocs
{
    public sealed class CreateClippingsItemsRequest 
    {
        [Newtonsoft.Json.JsonPropertyAttribute("clientIds", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Lorvinix.Sync.Server.SyncClientIds ClientIds { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("items", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.IEnumerable<ClippingsItemRevisionData> Items { get; set; }
    }
}
