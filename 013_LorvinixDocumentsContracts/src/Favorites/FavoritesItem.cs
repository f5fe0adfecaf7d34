/*
 * JSON contract for a favorites entry: id, title, command, resource id and a modified time read
 * and written through IsoDateTimeOffsetJsonConverter, plus an Items collection of the same type,
 * so entries nest into a tree.
 */
using System;
using System.Collections.ObjectModel;
using Sytato.Utility.Json.Converters;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.Favorites
{
	public class FavoritesItem
	{
		[JsonProperty("id")]
		public Guid Id { get; set; }

		[JsonProperty("title")]
		public string Title { get; set; }

		[JsonProperty("command")]
		public string Command { get; set; }

		[JsonProperty("resourceId")]
		public string ResourceId { get; set; }

		[JsonProperty("mod")]
		[JsonConverter(typeof (IsoDateTimeOffsetJsonConverter))]
		public DateTimeOffset ModifiedDate { get; set; }

		[JsonProperty("items")]
		public ReadOnlyCollection<FavoritesItem> Items { get; set; }
	}
}
