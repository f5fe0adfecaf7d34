/*
 * JSON converter that writes a milestone as its ToString text and reads it back through
 * FromString. Any non-string token is rejected with FormatException.
 */
using System;
using Sytato.Utility.Json.Converters;
using Newtonsoft.Json;

namespace Lorvinix.Sync
{
	public class SyncMilestoneJsonConverter : JsonConverterBase<SyncMilestone>
	{
		protected override void WriteCore(JsonWriter writer, SyncMilestone value, JsonSerializer serializer)
		{
			writer.WriteValue(value.ToString());
		}

		protected override SyncMilestone ReadCore(JsonReader reader, JsonSerializer serializer)
		{
			if (reader.TokenType != JsonToken.String)
				throw new FormatException("Expected string when parsing SyncMilestone.");
			return SyncMilestone.FromString((string) reader.Value).GetValueOrDefault();
		}
	}
}
