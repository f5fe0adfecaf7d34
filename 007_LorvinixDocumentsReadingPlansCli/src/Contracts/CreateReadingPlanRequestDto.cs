using System;

namespace Lorvinix.Documents.ReadingPlans.Contracts
{
	/// <summary>
	/// A new plan, made from a template.
	/// </summary>
	public class CreateReadingPlanRequestDto
	{
		/// <summary>
		/// The template whose readings the plan takes.
		/// </summary>
		public Guid? TemplateId { get; set; }

		/// <summary>
		/// The plan's title; the template's when null.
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
	}
}
