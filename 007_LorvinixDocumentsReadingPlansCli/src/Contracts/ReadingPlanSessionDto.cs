using System;

namespace Lorvinix.Documents.ReadingPlans.Contracts
{
	/// <summary>
	/// One day's reading of a plan.
	/// </summary>
	public class ReadingPlanSessionDto
	{
		/// <summary>
		/// The day of the session; the time of day is not used.
		/// </summary>
		public DateTime Date { get; set; }

		/// <summary>
		/// The passage to read.
		/// </summary>
		public string Reference { get; set; }

		/// <summary>
		/// Whether the user has read the session.
		/// </summary>
		public bool IsRead { get; set; }
	}
}
