// Stand-in for the maker's threading library: a countdown that tells whether its time is up and how much is left.
using System;
using System.Diagnostics;

namespace Sytato.Utility.Threading
{
	/// <summary>
	/// A countdown started at construction or <see cref="Reset(TimeSpan)"/>. An infinite timer (the default, or a
	/// reset to -1 ms) never times out and reports <see cref="int.MaxValue"/> milliseconds remaining.
	/// </summary>
	public sealed class TimeoutTimer
	{
		/// <summary>
		/// Creates an infinite timer.
		/// </summary>
		public TimeoutTimer()
			: this(-1)
		{
		}

		/// <summary>
		/// Creates a timer that times out after the time span.
		/// </summary>
		public TimeoutTimer(TimeSpan timeout)
		{
			Reset(timeout);
		}

		private TimeoutTimer(int milliseconds)
		{
			Reset(milliseconds);
		}

		/// <summary>
		/// Restarts the timer with the time span (negative means infinite).
		/// </summary>
		public void Reset(TimeSpan timeout)
		{
			Reset(timeout < TimeSpan.Zero ? -1 : (int) Math.Min(timeout.TotalMilliseconds, int.MaxValue));
		}

		/// <summary>
		/// Restarts the timer with the milliseconds (-1 means infinite).
		/// </summary>
		public void Reset(int milliseconds)
		{
			m_timeout = milliseconds < 0 ? -1 : milliseconds;
			m_stopwatch = Stopwatch.StartNew();
		}

		/// <summary>
		/// True if the timer never times out.
		/// </summary>
		public bool IsInfinite
		{
			get { return m_timeout < 0; }
		}

		/// <summary>
		/// True once the time is up.
		/// </summary>
		public bool TimedOut
		{
			get { return !IsInfinite && m_stopwatch.ElapsedMilliseconds >= m_timeout; }
		}

		/// <summary>
		/// Milliseconds left (0 when timed out, int.MaxValue when infinite).
		/// </summary>
		public int RemainingMilliseconds
		{
			get { return IsInfinite ? int.MaxValue : (int) Math.Max(0, m_timeout - m_stopwatch.ElapsedMilliseconds); }
		}

		/// <summary>
		/// The time left (zero when timed out, int.MaxValue milliseconds when infinite).
		/// </summary>
		public TimeSpan RemainingTimeSpan
		{
			get { return TimeSpan.FromMilliseconds(RemainingMilliseconds); }
		}

		int m_timeout;
		Stopwatch m_stopwatch;
	}
}
