/*
 * Declares storage that accepts tracked records and returns them in batches capped by a count.
 */
using System.Collections.Generic;

namespace Lorvinix.ResourceViewTracking.Client
{
	public interface IResourceViewTrackerClientRepository
	{
		void AddRecordsToSubmit(IEnumerable<TrackedRecord> records);

		ITrackedRecordsToSubmit GetRecordsToSubmit(int maxRecordCount);
	}
}
