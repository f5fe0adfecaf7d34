// Stand-in for the maker's utility library: raising events; a null handler is a no-op.
using System;

namespace Sytato.Utility
{
	/// <summary>
	/// Helpers for raising events.
	/// </summary>
	public static partial class EventHandlerUtility
	{
		public static void Raise(this EventHandler handler, object sender)
		{
			handler?.Invoke(sender, EventArgs.Empty);
		}

		public static void Raise<T>(this EventHandler<T> handler, object sender, T e)
			where T : EventArgs
		{
			handler?.Invoke(sender, e);
		}

		public static void Raise<T>(this EventHandler<GenericEventArgs<T>> handler, object sender, T value)
		{
			handler?.Invoke(sender, new GenericEventArgs<T>(value));
		}
	}
}
