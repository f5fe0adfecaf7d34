/*
 * Carries a resource ID and an optional date for JSON, with the date read and written through
 * IsoDateTimeOffsetJsonConverter.
 */
using System;
using Sytato.Utility.Json.Converters;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.LibraryCatalog
{
	public class ResourceUseDto
	{
		[JsonProperty("resourceId")]
		public string ResourceId { get; set; }

		[JsonProperty("date")]
		[JsonConverter(typeof(IsoDateTimeOffsetJsonConverter))]
		public DateTimeOffset? Date { get; set; }
	}
}
