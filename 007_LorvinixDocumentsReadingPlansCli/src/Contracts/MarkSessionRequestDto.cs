namespace Lorvinix.Documents.ReadingPlans.Contracts
{
	/// <summary>
	/// The state to give a session.
	/// </summary>
	public class MarkSessionRequestDto
	{
		/// <summary>
		/// True to mark the session read, false to mark it unread.
		/// </summary>
		public bool IsRead { get; set; }
	}
}
