/*
 * Plain holder of integer counts for upload outcomes, gained and lost permissions and download
 * outcomes, plus an elapsed time.
 */
using System;
using Sytato.Utility;

namespace Lorvinix.Sync.Client {
	public class SyncClientSyncResult {
		public int UploadSuccessCount { get; set; }
		public int UploadConflictCount { get; set; }
		public int UploadErrorCount { get; set; }
		public int GainedPermissionCount { get; set; }
		public int LostPermissionCount { get; set; }
		public int DownloadSuccessCount { get; set; }
		public int DownloadNeededCount { get; set; }
		public int DownloadErrorCount { get; set; }
		/// <summary>
		/// Being nullable, this stays null unless a caller sets it.
		/// </summary>
		public TimeSpan? ElapsedTime { get; set; }
	}
}
