using System.Collections.Generic;

namespace Lorvinix.Documents.ReadingPlans.Contracts
{
	/// <summary>
	/// One page of a plan's sessions.
	/// </summary>
	public class ReadingPlanSessionsDto
	{
		/// <summary>
		/// The number of sessions on all pages.
		/// </summary>
		public int TotalCount { get; set; }

		/// <summary>
		/// The sessions of this page, by date.
		/// </summary>
		public IList<ReadingPlanSessionDto> Sessions { get; set; }
	}
}
