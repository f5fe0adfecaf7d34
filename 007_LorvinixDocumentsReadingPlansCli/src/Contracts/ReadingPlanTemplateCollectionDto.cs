using System.Collections.Generic;

namespace Lorvinix.Documents.ReadingPlans.Contracts
{
	/// <summary>
	/// One page of templates.
	/// </summary>
	public class ReadingPlanTemplateCollectionDto
	{
		/// <summary>
		/// The number of templates on all pages.
		/// </summary>
		public int TotalCount { get; set; }

		/// <summary>
		/// The templates of this page.
		/// </summary>
		public IList<ReadingPlanTemplateDto> Templates { get; set; }
	}
}
