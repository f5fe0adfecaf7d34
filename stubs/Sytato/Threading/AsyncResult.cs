// Stand-in for the maker's threading library: a plain IAsyncResult that the owner finishes.
using System;
using System.Threading;

namespace Sytato.Utility.Threading
{
	/// <summary>
	/// An IAsyncResult that is completed by calling Finish.
	/// </summary>
	public sealed class AsyncResult : IAsyncResult
	{
		/// <summary>
		/// Creates an unfinished result.
		/// </summary>
		public AsyncResult(AsyncCallback callback, object state)
		{
			m_callback = callback;
			m_state = state;
			m_event = new ManualResetEvent(false);
		}

		public object AsyncState
		{
			get { return m_state; }
		}

		public WaitHandle AsyncWaitHandle
		{
			get { return m_event; }
		}

		public bool CompletedSynchronously
		{
			get { return m_bCompletedSynchronously; }
		}

		public bool IsCompleted
		{
			get { return m_bCompleted; }
		}

		/// <summary>
		/// Marks the operation finished, wakes the waiters and calls the callback.
		/// </summary>
		public void Finish(bool completedSynchronously)
		{
			m_bCompletedSynchronously = completedSynchronously;
			m_bCompleted = true;
			m_event.Set();
			if (m_callback != null)
				m_callback(this);
		}

		/// <summary>
		/// Blocks until the operation has finished.
		/// </summary>
		public void EndInvoke()
		{
			if (!m_bCompleted)
				m_event.WaitOne();
		}

		readonly AsyncCallback m_callback;
		readonly object m_state;
		readonly ManualResetEvent m_event;
		volatile bool m_bCompleted;
		bool m_bCompletedSynchronously;
	}
}
