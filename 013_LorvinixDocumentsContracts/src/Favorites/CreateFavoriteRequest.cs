/*
 * Carries the JSON body for creating a favorite: title, command and resource ID as strings, plus
 * optional parent and next GUIDs. No property sets NullValueHandling, so how nulls are written is
 * left to the serializer settings.
 */
#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
namespace Lorvinix.Documents.Contracts.Favorites
{
    public class CreateFavoriteRequest 
    {
        [Newtonsoft.Json.JsonPropertyAttribute("title")]
        public string Title { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("command")]
        public string Command { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("resourceId")]
        public string ResourceId { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("parentId")]
        public System.Nullable<System.Guid> ParentId { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("nextId")]
        public System.Nullable<System.Guid> NextId { get; set; }
    }
}
