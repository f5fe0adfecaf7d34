/*
 * Reads polymorphic ResourceList JSON. The value is buffered as a JToken, and its string "kind"
 * property picks the concrete subclass. The serializer then populates a new instance of that class
 * from the buffered token. Writing is switched off through CanWrite, so the serializer writes
 * resource lists with its default handling and WriteJson is not reached.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Lorvinix.Documents.Contracts.ResourceLists
{
	public class ResourceListJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			// Matches only the exact ResourceList type, so members declared as a concrete subclass
			// bypass this converter.
			return objectType == typeof(ResourceList);
		}

		public override bool CanWrite
		{
			get
			{
				return false;
			}
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// A JSON null yields a null list instead of an exception.
			if (reader.TokenType == JsonToken.Null)
			{
				return null;
			}

			// Buffering the whole value lets "kind" be found wherever it sits among the
			// properties. An empty object, or a value with no children, fails the HasValues check.
			JToken jToken = JToken.ReadFrom(reader);
			if (!jToken.HasValues)
			{
				throw new FormatException("Json has no content");
			}
			JToken kindToken = jToken["kind"];
			if (kindToken == null)
			{
				throw new FormatException("Required property 'kind' not found while deserializing resource list JSON.");
			}
			if (kindToken.Type != JTokenType.String)
			{
				throw new FormatException("Property 'kind' was expected to be of type 'JTokenType.String' but was found to be of type '" + kindToken.Type + "' while deserializing resource list JSON.");
			}

			string kindValue = (string)kindToken;
			if (kindValue == null)
			{
				throw new FormatException("Value of 'kind' cannot be null");
			}

			// Kind names are matched case-sensitively: kind "top" yields a TopResourceList, while
			// "Top" falls to the default case and throws.
			switch (kindValue)
			{
				case "byDataType":
					var byDataTypeList = new ByDataTypeResourceList();
					// Populate needs a fresh reader over the buffered token because the original
					// reader has already moved past this value.
					serializer.Populate(jToken.CreateReader(), byDataTypeList);
					return byDataTypeList;

				case "all":
					var allResourceList = new AllResourceList();
					serializer.Populate(jToken.CreateReader(), allResourceList);
					return allResourceList;

				case "myContent":
					var myContentResourceList = new MyContentResourceList();
					serializer.Populate(jToken.CreateReader(), myContentResourceList);
					return myContentResourceList;

				case "collection":
					var collectionResourceList = new CollectionResourceList();
					serializer.Populate(jToken.CreateReader(), collectionResourceList);
					return collectionResourceList;

				case "top":
					var topResourceList = new TopResourceList();
					serializer.Populate(jToken.CreateReader(), topResourceList);
					return topResourceList;

				case "composite":
					var compositeResourceList = new CompositeResourceList();
					serializer.Populate(jToken.CreateReader(), compositeResourceList);
					return compositeResourceList;

				case "groupedText":
					var groupedTextResourceList = new GroupedTextResourceList();
					serializer.Populate(jToken.CreateReader(), groupedTextResourceList);
					return groupedTextResourceList;

				case "open":
					var openResourceList = new OpenResourceList();
					serializer.Populate(jToken.CreateReader(), openResourceList);
					return openResourceList;

				case "multiple":
					var multipleResourceList = new MultipleResourceList();
					serializer.Populate(jToken.CreateReader(), multipleResourceList);
					return multipleResourceList;

				case "single":
					var singleResourceList = new SingleResourceList();
					serializer.Populate(jToken.CreateReader(), singleResourceList);
					return singleResourceList;

				default:
					throw new FormatException("Unknown resource list kind \"" + kindValue + "\"");
			}
		}

		private JToken GetProperty(JToken token, string propertyName, JTokenType type)
		{
			var prop = token[propertyName];
			if (prop == null)
			{
				return null;
			}
			if (prop.Type != type)
			{
				throw new FormatException("Property \"" + propertyName + "\" was expected to be of type " + type + " but was found to be of type " + prop.Type + " while deserializing resource list JSON.");
			}
			return prop;
		}
	}
}
