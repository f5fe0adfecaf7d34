/*
 * Represents a mobile resource as a sync item with no data of its own, keyed by an id of the form
 * deviceAppId/resourceId. Validation splits that id and checks the resource part with
 * ResourceIdUtility.
 */
using Lorvinix.Sync;

namespace Lorvinix.Documents.Contracts.MobileResources
{
	public sealed class MobileResourceSyncItem : SyncItem
	{
		public static string ServiceName = "MobileResources";

		public MobileResourceSyncItem()
		{
		}

		public static string JoinSyncItemId(int deviceAppId, string resourceId)
		{
			return deviceAppId + "/" + resourceId;
		}

		public static void SplitSyncItemId(string itemId, out int deviceAppId, out string resourceId)
		{
			var idParts = itemId.Split(new[] { '/' }, 2);

			if (idParts.Length != 2)
			{
				throw new SyncItemException("Invalid sync Id: Should be in the format '(deviceapp ID)/(resourceId)'");
			}

			// A non-numeric prefix throws FormatException from int.Parse rather than
			// SyncItemException.
			deviceAppId = int.Parse(idParts[0]);
			resourceId = idParts[1];
		}

		public MobileResourceSyncItem Clone()
		{
			return (MobileResourceSyncItem)CloneCore();
		}

		protected override bool IsEquivalentToCore(SyncItem other)
		{
			// The type adds no properties, so there is nothing of its own to compare.
			return true;
		}

		protected override SyncItem CloneCore()
		{
			return new MobileResourceSyncItem(this);
		}

		protected override void ValidateCore()
		{
			int deviceAppId;
			string resourceId;
			SplitSyncItemId(Id, out deviceAppId, out resourceId);

			if (!ResourceIdUtility.IsLegalId(resourceId))
			{
				throw new SyncItemException("Resource ID \"" + resourceId + "\" is in an invalid format.");
			}
		}

		private MobileResourceSyncItem(MobileResourceSyncItem source)
			: base(source)
		{
		}
	}
}
