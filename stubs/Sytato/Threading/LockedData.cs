// Stand-in for the maker's threading library: data held under a lock until disposed. Only what the guide sections
// (011) use; whoever hands out the data says how the lock is taken and released.
using System;
using System.Threading;

namespace Sytato.Utility.Threading
{
	/// <summary>
	/// Data that its holder may use until it disposes this object, which releases the lock.
	/// </summary>
	public sealed class LockedData<T> : IDisposable
	{
		/// <param name="value">The data.</param>
		/// <param name="release">Releases the lock; called once, on the first Dispose.</param>
		public LockedData(T value, Action release)
		{
			m_value = value;
			m_release = release;
		}

		/// <summary>
		/// The data; throws once the lock was released.
		/// </summary>
		public T Value
		{
			get
			{
				if (m_bDisposed)
					throw new ObjectDisposedException(nameof(LockedData<T>));
				return m_value;
			}
		}

		public void Dispose()
		{
			m_bDisposed = true;
			Interlocked.Exchange(ref m_release, null)?.Invoke();
		}

		readonly T m_value;
		Action m_release;
		volatile bool m_bDisposed;
	}
}
