using System;

namespace Lorvinix.Documents.ReadingPlans.Contracts
{
	/// <summary>
	/// A reading plan with details.
	/// </summary>
	public class ReadingPlanDto
	{
		/// <summary>
		/// The plan's id.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// The template the plan was made from.
		/// </summary>
		public Guid? TemplateId { get; set; }

		/// <summary>
		/// The plan's title.
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// The group the plan is read with, if any.
		/// </summary>
		public string GroupId { get; set; }

		/// <summary>
		/// The day of the first session.
		/// </summary>
		public DateTime StartDate { get; set; }

		/// <summary>
		/// The resource the plan is read in.
		/// </summary>
		public ReadingPlanResourceDto Resource { get; set; }

		/// <summary>
		/// The user's status, when asked for with showStatus.
		/// </summary>
		public ReadingPlanStatusSummaryDto Status { get; set; }

		/// <summary>
		/// One page of the plan's sessions.
		/// </summary>
		public ReadingPlanSessionsDto Sessions { get; set; }
	}
}
