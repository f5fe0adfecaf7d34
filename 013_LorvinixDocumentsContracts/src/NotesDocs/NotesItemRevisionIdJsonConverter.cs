/*
 * Serializes NotesItemRevisionId as a JSON object with the string properties "id" and "rev",
 * written with ToLowerNoDashString and read back with FromLowerNoDashString. WriteJson emits both
 * properties in that order, while ReadJson accepts them in either order.
 */
using System;
using Sytato.Utility;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.NotesDocs
{
	public sealed class NotesItemRevisionIdJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(NotesItemRevisionId);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var notesItemId = (NotesItemRevisionId)value;
			writer.WriteStartObject();
			writer.WritePropertyName("id");
			writer.WriteValue(notesItemId.Id.ToLowerNoDashString());
			writer.WritePropertyName("rev");
			writer.WriteValue(notesItemId.Revision.ToLowerNoDashString());
			writer.WriteEndObject();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// A JSON null gives a null result, and any other token that does not start an object
			// throws FormatException.
			if (reader.TokenType == JsonToken.Null)
				return null;

			if (reader.TokenType == JsonToken.StartObject)
			{
				NotesItemRevisionId value = new NotesItemRevisionId();
				var hasId = false;
				var hasRev = false;

				// Steps onto the first property name. The loop stops at the first token that is
				// not a property name, normally EndObject, and leaves it as the current token.
				reader.Read();
				while (reader.TokenType == JsonToken.PropertyName)
				{
					// Any property other than id or rev throws. A repeated property is accepted,
					// and its last value wins.
					if (reader.Value.Equals("id"))
					{
						reader.Read();
						if (reader.TokenType == JsonToken.String)
						{
							value.Id = ((string)reader.Value).FromLowerNoDashString();
							hasId = true;
						}
						else
							throw new FormatException("Property 'id' has wrong type.");
						reader.Read();
					}
					else if (reader.Value.Equals("rev"))
					{
						reader.Read();
						if (reader.TokenType == JsonToken.String)
						{
							value.Revision = ((string)reader.Value).FromLowerNoDashString();
							hasRev = true;
						}
						else
							throw new FormatException("Property 'rev' has wrong type.");
						reader.Read();
					}
					else
						throw new FormatException("Unexpected property name " + reader.Value);
				}
				// Both properties are required, so an empty object {} fails here.
				if (!hasId)
					throw new FormatException("Missing required 'id'.");
				if (!hasRev)
					throw new FormatException("Missing required 'rev'.");

				return value;
			}

			throw new FormatException("Unexpected " + reader.TokenType);
		}
	}
}
