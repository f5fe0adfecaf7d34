/*
 * Represents one item patch as an optional revision number and a JSON operations array, each
 * omitted from JSON when null, with value comparison and deep copy.
 */
using Sytato.Utility;
using Sytato.Utility.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lorvinix.Sync.Patch
{
	public sealed class SyncItemPatch : IHasEquivalence<SyncItemPatch>
	{
		[JsonProperty("rev", NullValueHandling = NullValueHandling.Ignore)]
		public long? RevisionNumber { get; set; }
		[JsonProperty("ops", NullValueHandling = NullValueHandling.Ignore)]
		public JArray Operations { get; set; }

		public bool IsEquivalentTo(SyncItemPatch other)
		{
			long? revisionNumber1 = this.RevisionNumber;
			long? revisionNumber2 = other.RevisionNumber;
			
			// Both revisions must be null, or both set and equal; for example null against 0 fails
			// because HasValue differs, even though GetValueOrDefault gives 0 for both.
			if (!(revisionNumber1.GetValueOrDefault() == revisionNumber2.GetValueOrDefault() & revisionNumber1.HasValue == revisionNumber2.HasValue))
				return false;
			
			return JsonUtility.JTokenEqualityComparer.Equals(Operations, (JToken)other.Operations);
		}

		public SyncItemPatch Clone()
		{
			var clone = new SyncItemPatch
			{
				RevisionNumber = this.RevisionNumber
			};

			if (Operations != null)
				clone.Operations = (JArray)Operations.DeepClone();

			return clone;
		}
	}
}
