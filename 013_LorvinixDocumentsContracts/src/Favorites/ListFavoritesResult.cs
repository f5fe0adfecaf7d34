using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using Sytato.Utility.Json.Converters;

namespace Lorvinix.Documents.Contracts.Favorites
{
    /// <summary>
    /// Represents the result of a List Favorites Request.
    /// </summary>
    public class ListFavoritesResult
    {
        /// <summary>
        /// The list of <see cref="FavoritesItem">favorite items</see> returned by the List Favorites Request.
        /// </summary>
        [JsonProperty("items")]
        public ReadOnlyCollection<FavoritesItem> Items { get; set; }

        /// <summary>
        /// Returns the timestamp of the last <see cref="FavoritesItem">favorite item</see> in the list.
        /// </summary>
        [JsonProperty("lastModified")]
        [JsonConverter(typeof(IsoDateTimeOffsetJsonConverter))]
        public DateTimeOffset? LastModifiedDate { get; set; }
    }
}
