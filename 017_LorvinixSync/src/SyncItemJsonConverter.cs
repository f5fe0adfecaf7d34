using System;
using System.Linq;
using Sytato.Utility.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lorvinix.Sync
{
	///<summary>
	///JSON converter for <see cref="SyncItem"/> derived types
	///</summary>
	public class SyncItemJsonConverter<TSyncItem> : JsonConverter where TSyncItem : SyncItem, new()
	{
		private static readonly Logger Log = LogManager.GetLogger("SyncItemJsonConverter");

		///<summary>
		///Gets whether the specified type can be converted by this converter
		///</summary>
		///<param name="objectType">the type to check</param>
		///<returns><c>true</c> if <paramref name="objectType"/> can be converted by this instance;
		///<c>false</c> if it cannot</returns>
		public override bool CanConvert(Type objectType)
		{
			// Only the exact SyncItem base type is matched, not derived types, so that fields
			// declared as SyncItem can be read as TSyncItem or as FutureSyncItem.
			return objectType.Equals(typeof(SyncItem));
		}

		///<summary>
		///Gets whether this instance can be used to write JSON representing instances of the
		///specified target type
		///</summary>
		public override bool CanWrite
		{
			// Reading only; writing goes through the serializer's default handling.
			get { return false; }
		}

		///<summary>
		///Writes JSON representing the specified object value using the specified writer
		///</summary>
		///<param name="writer">the writer to write to</param>
		///<param name="value">the object to write</param>
		///<param name="serializer">the serializer to use</param>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		///<summary>
		///Reads JSON from the specified reader into an object
		///</summary>
		///<param name="reader">the reader to read from</param>
		///<param name="objectType">the type to deserialize to</param>
		///<param name="existingValue">the existing value of the object being read</param>
		///<param name="serializer">the seralizer to use when reading</param>
		///<returns>an object read from <paramref name="reader"/>, or <c>null</c> if the token
		///is null</returns>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
			JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;

			// The token is buffered so the same JSON can be populated twice if the first attempt
			// fails.
			JToken jtoken = JToken.ReadFrom(reader);

			// The serializer is shared with the caller, so its setting is restored in the finally
			// block whatever path is taken.
			var previousMissingMembers = serializer.MissingMemberHandling;
			try
			{
				var item = new TSyncItem();

				// First attempt to load the content as the current object type.  It doesn't appear
				// to have to set the MissingMemberHandling, but it certainly can't hurt.
				try
				{
					// Unknown members make the strict attempt fail, which sends JSON from newer
					// versions to the lenient path below.
					serializer.MissingMemberHandling = MissingMemberHandling.Error;
					serializer.Populate(jtoken.CreateReader(), item);
					item.Validate();
					return item;
				}
				catch (JsonSerializationException ex)
				{
					Log.Warn("Error reading JSON for {0}: {1}", typeof(TSyncItem), ex.Message);
				}
				catch (SyncItemException ex)
				{
					Log.Warn("{0} from JSON is not valid: {1}", typeof(TSyncItem), ex.Message);
				}

				// Otherwise, this may have been sent by a "future" client, or a buggy client.
				// Read it explicitly as a FutureSyncItem so we can keep track of what its published revision
				// numbers are.

				serializer.MissingMemberHandling = MissingMemberHandling.Ignore;
				var future = new FutureSyncItem();
				// Exceptions other than the two caught above, and any failure in this second
				// populate, propagate to the caller.
				serializer.Populate(jtoken.CreateReader(), future);
				return future;
			}
			finally
			{
				serializer.MissingMemberHandling = previousMissingMembers;
			}
		}
	}
}
