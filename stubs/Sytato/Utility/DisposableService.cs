// Stand-in for the maker's utility library: the base of a class that owns resources.
using System;

namespace Sytato.Utility
{
	/// <summary>
	/// The base of a disposable service.
	/// </summary>
	public abstract class DisposableService : IDisposable
	{
		/// <summary>
		/// Disposes the service.
		/// </summary>
		public void Dispose()
		{
			if (m_isDisposed)
				return;
			m_isDisposed = true;
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// True once the service is disposed.
		/// </summary>
		protected bool IsDisposed => m_isDisposed;

		/// <summary>
		/// Releases the resources of the service.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// Throws if the service is disposed.
		/// </summary>
		protected void VerifyNotDisposed()
		{
			if (m_isDisposed)
				throw new ObjectDisposedException(GetType().Name);
		}

		volatile bool m_isDisposed;
	}
}
