// Stand-in for the maker's utility library: an object that raises PropertyChanged and may be used only on the thread
// that created it.
using System;
using System.Threading;

namespace Sytato.Utility
{
	/// <summary>
	/// A NotifyPropertyChangedBase bound to the thread that created it.
	/// </summary>
	public abstract class NotifyPropertyChangedThreadAffinedBase : NotifyPropertyChangedBase
	{
		protected NotifyPropertyChangedThreadAffinedBase()
		{
			m_threadId = Thread.CurrentThread.ManagedThreadId;
		}

		/// <summary>
		/// True on the owning thread.
		/// </summary>
		public bool CheckAccess()
		{
			return Thread.CurrentThread.ManagedThreadId == m_threadId;
		}

		/// <summary>
		/// Throws off the owning thread.
		/// </summary>
		public void VerifyAccess()
		{
			if (!CheckAccess())
				throw new InvalidOperationException("The object is used off the thread that owns it.");
		}

		readonly int m_threadId;
	}
}
