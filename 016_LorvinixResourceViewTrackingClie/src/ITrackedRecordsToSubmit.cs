/*
 * A batch of records taken from the repository, with partial flag and submit acknowledgment.
 */
using System.Collections.Generic;

namespace Lorvinix.ResourceViewTracking.Client
{
	public interface ITrackedRecordsToSubmit
	{
		ICollection<TrackedRecord> Records { get; }

		bool IsPartial { get; }

		void Submitted();
	}
}
