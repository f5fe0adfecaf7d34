using System.Collections.Generic;

namespace Lorvinix.Documents.ReadingPlans.Contracts
{
	/// <summary>
	/// How far a user is through a plan on a given day.
	/// </summary>
	public class ReadingPlanStatusSummaryDto
	{
		/// <summary>
		/// The user the status is for.
		/// </summary>
		public string UserId { get; set; }

		/// <summary>
		/// The number of sessions in the plan.
		/// </summary>
		public int SessionCount { get; set; }

		/// <summary>
		/// The number of sessions read.
		/// </summary>
		public int ReadCount { get; set; }

		/// <summary>
		/// The number of unread sessions dated before the day asked about.
		/// </summary>
		public int BehindCount { get; set; }

		/// <summary>
		/// One page of the sessions behind (plans/{id}/statussummary).
		/// </summary>
		public IList<ReadingPlanSessionDto> SessionsBehind { get; set; }

		/// <summary>
		/// One page of the statuses of the plan's users (plans/{id}/statuses).
		/// </summary>
		public IList<ReadingPlanStatusSummaryDto> UserStatuses { get; set; }
	}
}
