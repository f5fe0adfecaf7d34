/*
 * Builds JSON input and output settings whose only converter is a SyncItemJsonConverter for the
 * given item type.
 */
using System.Collections.ObjectModel;
using Sytato.Utility;
using Sytato.Utility.Json;
using Newtonsoft.Json;

namespace Lorvinix.Sync
{
	public static class SyncJsonUtility
	{
		public static ReadOnlyCollection<JsonConverter> CreateConverters<TSyncItem>() where TSyncItem : SyncItem, new()
		{
			// Each call makes a new converter object, so input and output settings never share
			// one.
			return new ReadOnlyCollection<JsonConverter>(new JsonConverter[] { new SyncItemJsonConverter<TSyncItem>() });
		}

		public static JsonInputSettings CreateInputSettings<TSyncItem>() where TSyncItem : SyncItem, new()
		{
			return new JsonInputSettings { Converters = CreateConverters<TSyncItem>() };
		}

		public static JsonOutputSettings CreateOutputSettings<TSyncItem>() where TSyncItem : SyncItem, new()
		{
			return new JsonOutputSettings { Converters = CreateConverters<TSyncItem>() };
		}
	}
}
