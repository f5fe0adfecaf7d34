// Stand-in for the maker's threading library: work written as a coroutine (an IEnumerable<AsyncAction> iterator) that
// yields actions: switch to the thread pool or back to the sync context, a cancellation point, nested work, a result,
// a web response to wait for. This stand-in runs a coroutine to its end on the thread that starts it: the switches
// keep it on that thread (so thread-affine objects stay usable), nested work runs in place, waits block. Only what the
// guide sections (011) use.
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.ExceptionServices;

namespace Sytato.Utility.Threading
{
	/// <summary>
	/// A step that a coroutine yields to the code that runs it.
	/// </summary>
	public abstract class AsyncAction
	{
		/// <summary>
		/// Carries out the step within the work item.
		/// </summary>
		protected internal abstract void Execute(AsyncWorkItem workItem);
	}

	/// <summary>
	/// The work items of one owner (e.g. a guide), which can be cancelled together.
	/// </summary>
	public class AsyncWorkGroup
	{
		/// <summary>
		/// True once the group was cancelled.
		/// </summary>
		public bool Canceled => m_canceled;

		/// <summary>
		/// Cancels all work of the group, running or to come.
		/// </summary>
		public void Cancel()
		{
			m_canceled = true;
		}

		volatile bool m_canceled;
	}

	/// <summary>
	/// A running (or finished) coroutine.
	/// </summary>
	public class AsyncWorkItem : IWorkState
	{
		internal AsyncWorkItem(AsyncWorkGroup group, AsyncWorkItem parent)
		{
			Group = group;
			m_parent = parent;
		}

		/// <summary>
		/// The work item whose coroutine is running on this thread; null outside work.
		/// </summary>
		public static AsyncWorkItem Current => s_current;

		/// <summary>
		/// The group of the work.
		/// </summary>
		public AsyncWorkGroup Group { get; }

		/// <summary>
		/// True once the work, its parent work or its group was cancelled.
		/// </summary>
		public bool Canceled => m_canceled || (m_parent != null && m_parent.Canceled) || (Group != null && Group.Canceled);

		/// <summary>
		/// The exception the coroutine ended with; null for none.
		/// </summary>
		public Exception Exception { get; private set; }

		/// <summary>
		/// Cancels the work; it stops at its next cancellation point.
		/// </summary>
		public void Cancel()
		{
			m_canceled = true;
		}

		/// <summary>
		/// Rethrows the exception the work ended with, if any.
		/// </summary>
		public void Verify()
		{
			if (Exception != null)
				ExceptionDispatchInfo.Capture(Exception).Throw();
		}

		// Runs the coroutine to its end (or to a cancellation point that finds the work cancelled).
		internal void Run(IEnumerable<AsyncAction> work)
		{
			AsyncWorkItem previous = s_current;
			s_current = this;
			try
			{
				if (!Canceled)
				{
					using (IEnumerator<AsyncAction> enumerator = work.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							if (enumerator.Current == null)
								continue;
							enumerator.Current.Execute(this);
							if (m_stopped)
								break;
						}
					}
				}
			}
			catch (Exception exception)
			{
				Exception = exception;
			}
			finally
			{
				s_current = previous;
			}
		}

		// Stops the coroutine after the current step.
		internal void Stop()
		{
			m_stopped = true;
		}

		// Sets the result of the work (for AsyncWorkItem<T>).
		internal virtual void SetResult(object value)
		{
			throw new InvalidOperationException("The work has no result.");
		}

		[ThreadStatic]
		static AsyncWorkItem s_current;

		readonly AsyncWorkItem m_parent;
		volatile bool m_canceled;
		bool m_stopped;
	}

	/// <summary>
	/// Work that ends with a result (set by <see cref="AsyncActions.Return{T}"/>).
	/// </summary>
	public class AsyncWorkItem<T> : AsyncWorkItem
	{
		internal AsyncWorkItem(AsyncWorkGroup group, AsyncWorkItem parent)
			: base(group, parent)
		{
		}

		/// <summary>
		/// The result of the work; throws if the work failed.
		/// </summary>
		public T Result
		{
			get
			{
				Verify();
				return m_result;
			}
		}

		internal override void SetResult(object value)
		{
			m_result = (T) value;
		}

		T m_result;
	}

	/// <summary>
	/// Cancels the work it was handed for.
	/// </summary>
	public sealed class AsyncWorkToken
	{
		internal AsyncWorkToken(AsyncWorkItem workItem)
		{
			m_workItem = workItem;
		}

		/// <summary>
		/// Cancels the work.
		/// </summary>
		public void Cancel()
		{
			m_workItem.Cancel();
		}

		readonly AsyncWorkItem m_workItem;
	}

	/// <summary>
	/// Helpers for work tokens.
	/// </summary>
	public static class AsyncWorkTokenUtility
	{
		/// <summary>
		/// Cancels the work of the token, if any, and clears the token.
		/// </summary>
		public static void Cancel(ref AsyncWorkToken token)
		{
			AsyncWorkToken tokenOld = token;
			token = null;
			tokenOld?.Cancel();
		}
	}

	/// <summary>
	/// The actions a coroutine yields.
	/// </summary>
	public static class AsyncActions
	{
		/// <summary>
		/// A cancellation point: the coroutine stops here when its work was cancelled.
		/// </summary>
		public static AsyncAction AllowCancel { get; } = new DelegateAsyncAction(workItem =>
		{
			if (workItem.Canceled)
				workItem.Stop();
		});

		/// <summary>
		/// Continues on the thread pool (here: on the same thread, which also checks for cancellation).
		/// </summary>
		public static AsyncAction SwitchToThreadPool => AllowCancel;

		/// <summary>
		/// Continues in the sync context of the work's owner (here: on the same thread, which also checks for
		/// cancellation).
		/// </summary>
		public static AsyncAction SwitchToSyncContext => AllowCancel;

		/// <summary>
		/// Runs the nested work to its end; its failure is kept in the work item (see <see cref="AsyncWorkItem.Verify"/>).
		/// </summary>
		public static AsyncAction Execute(IEnumerable<AsyncAction> work, out AsyncWorkItem workItem)
		{
			return Execute(work, (group, parent) => new AsyncWorkItem(group, parent), out workItem);
		}

		/// <summary>
		/// Runs the nested work, which yields <see cref="Return{T}"/>, to its end.
		/// </summary>
		public static AsyncAction Execute<T>(IEnumerable<AsyncAction> work, out AsyncWorkItem<T> workItem)
		{
			return Execute(work, (group, parent) => new AsyncWorkItem<T>(group, parent), out workItem);
		}

		/// <summary>
		/// Sets the result of the running work.
		/// </summary>
		public static AsyncAction Return<T>(T value)
		{
			return new DelegateAsyncAction(workItem =>
			{
				workItem.SetResult(value);
				workItem.Stop();
			});
		}

		/// <summary>
		/// Starts getting the response at once; yielding the action waits for it.
		/// </summary>
		public static AsyncMethodAsyncAction<WebResponse> WaitForWebResponse(WebRequest request)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));
			IAsyncResult asyncResult = request.BeginGetResponse(null, null);
			return new AsyncMethodAsyncAction<WebResponse>(() => request.EndGetResponse(asyncResult));
		}

		private static AsyncAction Execute<TWorkItem>(IEnumerable<AsyncAction> work, Func<AsyncWorkGroup, AsyncWorkItem, TWorkItem> create, out TWorkItem workItem)
			where TWorkItem : AsyncWorkItem
		{
			if (work == null)
				throw new ArgumentNullException(nameof(work));
			TWorkItem workItemChild = null;
			var action = new DelegateAsyncAction(workItemParent =>
			{
				workItemChild.Run(work);
			});
			AsyncWorkItem current = AsyncWorkItem.Current;
			workItemChild = create(current?.Group, current);
			workItem = workItemChild;
			return action;
		}
	}

	/// <summary>
	/// An action that waits for a method to end and keeps its result (or exception).
	/// </summary>
	public sealed class AsyncMethodAsyncAction<T> : AsyncAction
	{
		internal AsyncMethodAsyncAction(Func<T> end)
		{
			m_end = end;
		}

		bool IsCompleted { get; set; }

		/// <summary>
		/// The result of the method; rethrows its exception.
		/// </summary>
		public T Result
		{
			get
			{
				Wait();
				if (m_exception != null)
					ExceptionDispatchInfo.Capture(m_exception).Throw();
				return m_result;
			}
		}

		protected internal override void Execute(AsyncWorkItem workItem)
		{
			Wait();
		}

		private void Wait()
		{
			if (IsCompleted)
				return;
			try
			{
				m_result = m_end();
			}
			catch (Exception exception)
			{
				m_exception = exception;
			}
			IsCompleted = true;
		}

		readonly Func<T> m_end;
		T m_result;
		Exception m_exception;
	}

	// An action that runs a delegate.
	internal sealed class DelegateAsyncAction : AsyncAction
	{
		public DelegateAsyncAction(Action<AsyncWorkItem> execute)
		{
			m_execute = execute;
		}

		protected internal override void Execute(AsyncWorkItem workItem)
		{
			m_execute(workItem);
		}

		readonly Action<AsyncWorkItem> m_execute;
	}
}
