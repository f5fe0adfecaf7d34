using System.Collections.Generic;

namespace Lorvinix.Documents.ReadingPlans.Contracts
{
	/// <summary>
	/// One page of reading plans.
	/// </summary>
	public class GetReadingPlansResultDto
	{
		/// <summary>
		/// The number of plans on all pages.
		/// </summary>
		public int TotalCount { get; set; }

		/// <summary>
		/// The plans of this page.
		/// </summary>
		public IList<ReadingPlanDto> ReadingPlans { get; set; }
	}
}
