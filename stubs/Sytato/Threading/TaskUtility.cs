// Stand-in for the maker's threading library: plain actions as coroutine steps. Only what the guide sections (011) use.
using System;

namespace Sytato.Utility.Threading
{
	/// <summary>
	/// Helpers for steps of coroutines.
	/// </summary>
	public static class TaskUtility
	{
		/// <summary>
		/// A step that runs the action (stopping the work if it was cancelled before).
		/// </summary>
		public static AsyncAction CreateAction(Action action)
		{
			if (action == null)
				throw new ArgumentNullException(nameof(action));
			return new DelegateAsyncAction(workItem =>
			{
				if (workItem.Canceled)
					workItem.Stop();
				else
					action();
			});
		}

		/// <summary>
		/// The work state of the running work; a state that is never cancelled outside work.
		/// </summary>
		public static IWorkState CurrentWorkState => (IWorkState) AsyncWorkItem.Current ?? WorkState.None;
	}
}
