/*
 * Appends each submitted batch to a locked in-memory list instead of sending it anywhere.
 * GetSubmittedRecords returns a read-only snapshot of everything received so far.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lorvinix.ResourceViewTracking.Client.InMemory
{
	public sealed class InMemoryResourceViewTrackerClientService : IResourceViewTrackerClientService
	{
		public InMemoryResourceViewTrackerClientService()
		{
			m_lock = new object();
			m_records = new List<TrackedRecord>();
		}

		#region IResourceViewTrackerClientService methods

		public void SubmitRecords(IEnumerable<TrackedRecord> records)
		{
			lock (m_lock)
				m_records.AddRange(records);
		}

		#endregion

		#region Public methods

		public ReadOnlyCollection<TrackedRecord> GetSubmittedRecords()
		{
			lock (m_lock)
				return m_records.ToList().AsReadOnly();
		}

		#endregion

		#region Private fields

		readonly object m_lock;
		readonly List<TrackedRecord> m_records;

		#endregion
	}
}
