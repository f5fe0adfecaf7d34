using System;
using System.Collections.Generic;

namespace Lorvinix.Documents.ReadingPlans.Contracts
{
	/// <summary>
	/// A 'master' reading plan that plans are made from.
	/// </summary>
	public class ReadingPlanTemplateDto
	{
		/// <summary>
		/// The template's id.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// The template's title.
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// The template's description.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// The passage of each session, one a day.
		/// </summary>
		public IList<string> References { get; set; }
	}
}
