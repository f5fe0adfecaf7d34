// Stand-in for the maker's utility library: disposing helpers.
using System;

namespace Sytato.Utility
{
	/// <summary>
	/// Helpers for disposable objects.
	/// </summary>
	public static partial class DisposableUtility
	{
		/// <summary>
		/// Disposes the object if it is not null, and sets the reference to null.
		/// </summary>
		public static void Dispose<T>(ref T value)
			where T : class, IDisposable
		{
			T disposable = value;
			value = null;
			disposable?.Dispose();
		}
	}
}
