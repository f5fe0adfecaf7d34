// Stand-in for the maker's threading library: runs a piece of work on a background thread of its own, with a work
// state that the owner cancels, pauses and resumes.
using System;
using System.Threading;

namespace Sytato.Utility.Threading
{
	/// <summary>
	/// Runs work on a background thread that can be cancelled, paused and resumed.
	/// </summary>
	public class WorkStateThreadOwner<T> : IDisposable
	{
		/// <summary>
		/// Creates the owner of the work; nothing runs until Start.
		/// </summary>
		public WorkStateThreadOwner(Action<IPausableWorkState, T> work, string threadName, ThreadPriority priority)
		{
			if (work == null)
				throw new ArgumentNullException("work");

			m_work = work;
			m_threadName = threadName;
			m_priority = priority;
			m_lock = new object();
		}

		/// <summary>
		/// Starts the work; throws if it is already running.
		/// </summary>
		public void Start(T data)
		{
			if (!TryStart(data))
				throw new InvalidOperationException("The work is already running.");
		}

		/// <summary>
		/// Starts the work, unless it is already running (false).
		/// </summary>
		public bool TryStart(T data)
		{
			lock (m_lock)
			{
				if (m_bDisposed)
					throw new ObjectDisposedException("WorkStateThreadOwner");
				if (m_state != null)
					return false;

				PausableWorkState state = new PausableWorkState(m_bPaused);
				m_state = state;
				m_thread = new Thread(() => Run(state, data)) { IsBackground = true, Name = m_threadName, Priority = m_priority };
				m_thread.Start();
				return true;
			}
		}

		/// <summary>
		/// Cancels the running work.
		/// </summary>
		public void Cancel()
		{
			lock (m_lock)
			{
				if (m_state != null)
					m_state.Cancel();
			}
		}

		/// <summary>
		/// Pauses the work (also work started later, until Resume).
		/// </summary>
		public void Pause()
		{
			lock (m_lock)
			{
				m_bPaused = true;
				if (m_state != null)
					m_state.SetPaused(true);
			}
		}

		/// <summary>
		/// Resumes paused work.
		/// </summary>
		public void Resume()
		{
			lock (m_lock)
			{
				m_bPaused = false;
				if (m_state != null)
					m_state.SetPaused(false);
			}
		}

		/// <summary>
		/// Cancels the work and waits a little for its thread to end.
		/// </summary>
		public void Dispose()
		{
			Thread thread;
			lock (m_lock)
			{
				m_bDisposed = true;
				if (m_state != null)
					m_state.Cancel();
				thread = m_thread;
			}
			if (thread != null && thread != Thread.CurrentThread)
				thread.Join(TimeSpan.FromSeconds(5));
		}

		private void Run(PausableWorkState state, T data)
		{
			try
			{
				m_work(state, data);
			}
			finally
			{
				lock (m_lock)
				{
					if (m_state == state)
						m_state = null;
				}
			}
		}

		private sealed class PausableWorkState : IPausableWorkState
		{
			public PausableWorkState(bool bPaused)
			{
				m_bPaused = bPaused;
			}

			public bool Canceled
			{
				get
				{
					lock (this)
						return m_bCanceled;
				}
			}

			public void WaitWhilePaused()
			{
				lock (this)
				{
					while (m_bPaused && !m_bCanceled)
						Monitor.Wait(this);
				}
			}

			public void Cancel()
			{
				lock (this)
				{
					m_bCanceled = true;
					Monitor.PulseAll(this);
				}
			}

			public void SetPaused(bool bPaused)
			{
				lock (this)
				{
					m_bPaused = bPaused;
					Monitor.PulseAll(this);
				}
			}

			bool m_bPaused;
			bool m_bCanceled;
		}

		readonly Action<IPausableWorkState, T> m_work;
		readonly string m_threadName;
		readonly ThreadPriority m_priority;
		readonly object m_lock;
		PausableWorkState m_state;
		Thread m_thread;
		bool m_bPaused;
		bool m_bDisposed;
	}
}
