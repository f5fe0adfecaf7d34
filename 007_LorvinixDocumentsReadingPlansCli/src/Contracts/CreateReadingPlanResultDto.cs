using System;

namespace Lorvinix.Documents.ReadingPlans.Contracts
{
	/// <summary>
	/// The id of a new plan.
	/// </summary>
	public class CreateReadingPlanResultDto
	{
		/// <summary>
		/// The plan's id.
		/// </summary>
		public Guid Id { get; set; }
	}
}
