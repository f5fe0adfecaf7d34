/*
 * Declares a service that receives a group of tracked records for submission.
 */
using System.Collections.Generic;

namespace Lorvinix.ResourceViewTracking.Client
{
	public interface IResourceViewTrackerClientService
	{
		void SubmitRecords(IEnumerable<TrackedRecord> records);
	}
}
