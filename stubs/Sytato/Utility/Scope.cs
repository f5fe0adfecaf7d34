// Stand-in for the maker's utility library: a disposable that runs an action when it is disposed.
using System;
using System.Threading;

namespace Sytato.Utility
{
	/// <summary>
	/// Runs an action once, when disposed.
	/// </summary>
	public sealed class Scope : IDisposable
	{
		/// <summary>
		/// Creates a scope that runs the action when disposed.
		/// </summary>
		public static Scope Create(Action onDispose)
		{
			return new Scope(onDispose);
		}

		/// <summary>
		/// A scope that does nothing.
		/// </summary>
		public static Scope Empty => new Scope(null);

		private Scope(Action onDispose)
		{
			m_onDispose = onDispose;
		}

		public void Dispose()
		{
			Interlocked.Exchange(ref m_onDispose, null)?.Invoke();
		}

		Action m_onDispose;
	}
}
