// Stand-in for the maker's WPF threading library: starts coroutines for a UI object, and runs actions on a dispatcher
// for running work. The stand-in runs a coroutine to its end on the calling thread (see AsyncWork.cs), so the work of
// a section is done when Start returns. Only what the guide sections (011) use.
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Sytato.Utility.Threading;

namespace Sytato.Utility.Windows.Threading
{
	/// <summary>
	/// Starts work written as coroutines.
	/// </summary>
	public static class DispatcherAsyncWorker
	{
		/// <summary>
		/// Runs the work in the group; a failure is rethrown to the caller, as the dispatcher would raise it.
		/// </summary>
		public static void Start(AsyncWorkGroup group, IEnumerable<AsyncAction> work)
		{
			Run(group, work);
		}

		/// <summary>
		/// Cancels the work of the token, then runs the new work in the group; the token is set to the new work so the
		/// next call can cancel it.
		/// </summary>
		public static void Start(AsyncWorkGroup group, IEnumerable<AsyncAction> work, ref AsyncWorkToken token)
		{
			AsyncWorkTokenUtility.Cancel(ref token);
			AsyncWorkItem workItem = Create(group);
			token = new AsyncWorkToken(workItem);
			Run(workItem, work);
		}

		private static void Run(AsyncWorkGroup group, IEnumerable<AsyncAction> work)
		{
			Run(Create(group), work);
		}

		private static AsyncWorkItem Create(AsyncWorkGroup group)
		{
			return new AsyncWorkItem(group, null);
		}

		private static void Run(AsyncWorkItem workItem, IEnumerable<AsyncAction> work)
		{
			if (work == null)
				throw new ArgumentNullException(nameof(work));
			workItem.Run(work);
			workItem.Verify();
		}
	}

	/// <summary>
	/// Helpers for dispatchers.
	/// </summary>
	public static class DispatcherUtility
	{
		/// <summary>
		/// Runs the action on the dispatcher's thread (at once when called there) unless the work was cancelled.
		/// </summary>
		public static void Invoke(this Dispatcher dispatcher, IWorkState state, Action action)
		{
			if (state != null && state.Canceled)
				return;
			if (dispatcher == null || dispatcher.CheckAccess())
				action();
			else
				InvokeOnDispatcherThread(dispatcher, action);
		}

		// A method of its own so that Invoke compiles where the dispatcher lacks Invoke(Action) (Mono's WindowsBase).
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void InvokeOnDispatcherThread(Dispatcher dispatcher, Action action)
		{
			dispatcher.Invoke(action);
		}
	}
}
