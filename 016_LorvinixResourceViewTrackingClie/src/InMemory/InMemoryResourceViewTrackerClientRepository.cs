/*
 * Keeps tracked records in an in-memory list and hands them out in batches for submission. Every
 * read and write of the list happens under one lock object. GetRecordsToSubmit copies up to the
 * requested number of records from the front of the list into a set. It also reports whether
 * records were left behind. The returned batch keeps a reference back to this repository, and its
 * Submitted method removes the records in its own set from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sytato.Utility;

namespace Lorvinix.ResourceViewTracking.Client.InMemory
{
	public sealed class InMemoryResourceViewTrackerClientRepository : IResourceViewTrackerClientRepository
	{
		public InMemoryResourceViewTrackerClientRepository()
		{
			m_lock = new Object();
			m_records = new List<TrackedRecord>();
		}

		#region IResourceViewTrackerClientRepository implementation

		public void AddRecordsToSubmit(IEnumerable<TrackedRecord> records)
		{
			lock (m_lock)
				m_records.AddRange(records);
		}

		public ITrackedRecordsToSubmit GetRecordsToSubmit(int maxRecordCount)
		{
			lock (m_lock)
			{
				var records = m_records.Take(maxRecordCount).ToSet();
				// With 5 stored records and maxRecordCount 3, the batch holds 3 records, and 3 < 5
				// marks it as partial.
				bool isPartial = records.Count < m_records.Count;
				return new OurTrackedRecordsToSubmit(this, records, isPartial);
			}
		}

		#endregion

		#region Private methods

		private void RemoveRecordsToSubmit(HashSet<TrackedRecord> records)
		{
			lock (m_lock)
				m_records = m_records.Where(record => !records.Contains(record)).ToList();
		}

		#endregion

		#region Private types

		private sealed class OurTrackedRecordsToSubmit : ITrackedRecordsToSubmit
		{
			public OurTrackedRecordsToSubmit(InMemoryResourceViewTrackerClientRepository repository, HashSet<TrackedRecord> records, bool isPartial)
			{
				m_repository = repository;
				m_records = records;
				m_isPartial = isPartial;
			}

			public ICollection<TrackedRecord> Records { get { return m_records; } }
			public bool IsPartial { get { return m_isPartial; } }

			public void Submitted()
			{
				m_repository.RemoveRecordsToSubmit(m_records);
			}

			readonly InMemoryResourceViewTrackerClientRepository m_repository;
			readonly HashSet<TrackedRecord> m_records;
			readonly bool m_isPartial;
		}

		#endregion

		#region Private fields

		readonly object m_lock;
		List<TrackedRecord> m_records;

		#endregion
	}
}
