// Stand-in for the maker's threading library: a work state that can be cancelled, and one that never is.
namespace Sytato.Utility.Threading
{
	/// <summary>
	/// A work state that is cancelled by <see cref="Cancel"/>.
	/// </summary>
	public class WorkState : IWorkState
	{
		/// <summary>
		/// A work state that is never cancelled.
		/// </summary>
		public static readonly IWorkState None = new WorkState();

		public bool Canceled => m_canceled;

		/// <summary>
		/// Cancels the work.
		/// </summary>
		public void Cancel()
		{
			if (this != None)
				m_canceled = true;
		}

		volatile bool m_canceled;
	}
}
