// Stand-in for the maker's threading library: a work state that can be cancelled, and one that never is.
namespace Sytato.Utility.Threading
{
	/// <summary>
	/// A work state that is cancelled by <see cref="Cancel"/>.
	/// </summary>
	public class WorkState : IWorkState, System.IDisposable
	{
		/// <summary>
		/// A work state that is never cancelled.
		/// </summary>
		public static readonly IWorkState None = new WorkState();

		/// <summary>
		/// A work state that is never cancelled, for calls whose caller has no work state to pass yet.
		/// </summary>
		public static readonly IWorkState ToDo = new WorkState();

		public bool Canceled => m_canceled;

		/// <summary>
		/// Cancels the work.
		/// </summary>
		public void Cancel()
		{
			if (this != None && this != ToDo)
				m_canceled = true;
		}

		/// <summary>
		/// Ends the work the state stands for; a derived state says what ending means.
		/// </summary>
		public virtual void Dispose()
		{
		}

		volatile bool m_canceled;
	}
}
