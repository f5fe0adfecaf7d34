/*
 * Holds the optional permission and item milestones together; ToString renders them as JSON.
 */
using Sytato.Utility.Json;

namespace Lorvinix.Sync
{
	public class SyncMilestones
	{
		public SyncMilestone? PermissionMilestone { get; set; }
		public SyncMilestone? ItemMilestone { get; set; }

		public override string ToString()
		{
			return JsonUtility.ToJson(this);
		}
	}
}
