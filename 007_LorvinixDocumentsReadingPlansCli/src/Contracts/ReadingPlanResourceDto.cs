namespace Lorvinix.Documents.ReadingPlans.Contracts
{
	/// <summary>
	/// The resource a plan is read in.
	/// </summary>
	public class ReadingPlanResourceDto
	{
		/// <summary>
		/// The resource's id.
		/// </summary>
		public string ResourceId { get; set; }

		/// <summary>
		/// The resource's title.
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// The resource's description.
		/// </summary>
		public string Description { get; set; }
	}
}
