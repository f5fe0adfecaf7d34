/*
 * Carries the JSON reply to a favorite creation, holding a single GUID under the "id" key.
 */
#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
using System;

namespace Lorvinix.Documents.Contracts.Favorites
{
    public class CreateFavoriteResponse 
    {
        [Newtonsoft.Json.JsonPropertyAttribute("id")]
        public Guid Id { get; set; }
    }
}
