using System.Collections.Generic;

namespace Lorvinix.Documents.ReadingPlans.Contracts
{
	/// <summary>
	/// One revision of a plan's schedule: which passage is read on which day. Catching up makes a
	/// new revision.
	/// </summary>
	public class ReadingPlanScheduleDto
	{
		/// <summary>
		/// The revision number, from 1.
		/// </summary>
		public long RevisionNumber { get; set; }

		/// <summary>
		/// The sessions of this revision, by date.
		/// </summary>
		public IList<ReadingPlanSessionDto> Sessions { get; set; }
	}
}
