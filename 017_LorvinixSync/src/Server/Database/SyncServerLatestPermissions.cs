using System.Collections.Generic;
using Lorvinix.UserEvents;

namespace Lorvinix.Sync.Server.Database
{
	/// <summary>
	/// Holds permission changes together with the milestone the client stores for its next request.
	/// </summary>
	public sealed class SyncServerLatestPermissions
	{
		public IEnumerable<SyncPermission> Permissions { get; set; }

		/// <summary>
		/// If permissions isn't empty, permissionMilestone must be non-negative. If
		/// permissions is empty, permissionMilestone must be -1.
		/// </summary>
		public SyncMilestone Milestone { get; set; }
	}
}
