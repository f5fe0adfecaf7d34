// Stand-in for the desktop program (Sytato.DigitalLibrary): the work state of building the personal book index,
// which can be cancelled on its own without cancelling the work it wraps.
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary
{
	/// <summary>
	/// Wraps a work state; cancelling this one leaves the wrapped one running.
	/// </summary>
	public sealed class PersonalBookIndexingWorkState : IPausableWorkState
	{
		/// <summary>
		/// Wraps the work state.
		/// </summary>
		public PersonalBookIndexingWorkState(IPausableWorkState inner)
		{
			m_inner = inner;
		}

		public bool Canceled
		{
			get { return m_bCanceled || m_inner.Canceled; }
		}

		public void WaitWhilePaused()
		{
			if (!m_bCanceled)
				m_inner.WaitWhilePaused();
		}

		/// <summary>
		/// Cancels this work state only.
		/// </summary>
		public void Cancel()
		{
			m_bCanceled = true;
		}

		readonly IPausableWorkState m_inner;
		volatile bool m_bCanceled;
	}
}
