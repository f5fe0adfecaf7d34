using System;
using Sytato.Utility;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ItemRevisions
{
    /// <summary>
    /// Conversion rules for <see cref="ItemRevisionId"/> when serializing and unserializing to and from Json data.
    /// </summary>
    public sealed class ItemRevisionIdJsonConverter : JsonConverter
    {
        /// <summary>
        /// Determines whether this instance can convert the specified object type.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ItemRevisionId);
        }

        /// <summary>
        /// Writes descriptions of the IDs to the JSON stream.
        /// </summary>
        /// <param name="writer">Destination.</param>
        /// <param name="value">1 or more <see cref="ItemRevisionId"/>.</param>
        /// <param name="serializer">Parameters for the serialization process.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var itemRevision = (ItemRevisionId) value;
            writer.WriteStartObject();
            writer.WritePropertyName("id");
            writer.WriteValue(itemRevision.Id.ToLowerNoDashString());
            writer.WritePropertyName("rev");
            writer.WriteValue(itemRevision.Revision.ToLowerNoDashString());
            writer.WriteEndObject();
        }

        /// <summary>
        /// Constructs an <see cref="ItemRevisionId"/> according to the next description in the JSON stream.
        /// </summary>
        /// <param name="reader">Source.</param>
        /// <param name="objectType">
        /// Type of the object that is being constructed (and that should be removed from <paramref name="reader"/>).
        /// </param>
        /// <param name="existingValue"></param>
        /// <param name="serializer">Parameters for the unserialization process.</param>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            if (reader.TokenType == JsonToken.StartObject)
            {
                var itemRevision = new ItemRevisionId();
                var haveId = false;
                var haveRevision = false;

                // Moves past StartObject; after each handled value a further Read moves to the
                // next property name or the EndObject, which ends the loop.
                reader.Read();
                while (reader.TokenType == JsonToken.PropertyName)
                {
                    if (Equals(reader.Value, "id"))
                    {
                        reader.Read();
                        if (reader.TokenType == JsonToken.String)
                        {
                            // Both values are written as lowercase hex without dashes and parsed
                            // back in that same form.
                            itemRevision.Id = GuidUtility.FromLowerNoDashString((string) reader.Value);
                            haveId = true;
                        }
                        else
                        {
                            throw new FormatException("Property 'id' has wrong type.");
                        }
                        reader.Read();
                    }
                    else if (Equals(reader.Value, "rev"))
                    {
                        reader.Read();
                        if (reader.TokenType == JsonToken.String)
                        {
                            itemRevision.Revision = GuidUtility.FromLowerNoDashString((string) reader.Value);
                            haveRevision = true;
                        }
                        else
                        {
                            throw new FormatException("Property 'rev' has wrong type.");
                        }
                        reader.Read();
                    }
                    else
                    {
                        // Any unknown property fails the read rather than being skipped, so the
                        // object may hold only id and rev.
                        throw new FormatException("Unexpected property name " + reader.Value);
                    }
                }
                // Both properties are required; a JSON object missing either is rejected instead
                // of yielding an empty Guid.
                if (!haveId)
                {
                    throw new FormatException("Missing required 'id'.");
                }
                if (!haveRevision)
                {
                    throw new FormatException("Missing required 'rev'.");
                }
                // The reader is left on the closing EndObject token, as Json.NET expects of a
                // converter.
                return itemRevision;
            }
            throw new FormatException("Unexpected " + reader.TokenType);
        }
    }
}
