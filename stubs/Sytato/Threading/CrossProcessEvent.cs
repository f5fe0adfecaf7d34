// Stand-in for the maker's threading library: a named event shared by processes, built on files (see
// CrossProcessName). Raising it writes a signal file for every other holder; a watcher thread polls for them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Sytato.Utility.Threading
{
	/// <summary>
	/// A named event that wakes every other holder of the name, in this process and in others.
	/// </summary>
	public sealed class CrossProcessEvent : IDisposable
	{
		/// <summary>
		/// Opens the named event.
		/// </summary>
		public CrossProcessEvent(string name)
			: this(name, out bool createdNew)
		{
		}

		/// <summary>
		/// Opens the named event; createdNew is true when no other live holder had it open.
		/// </summary>
		public CrossProcessEvent(string name, out bool createdNew)
		{
			m_name = new CrossProcessName("Event", name, out createdNew, null);
			lock (s_events)
			{
				s_events.Add(this);
				if (s_watcher == null)
				{
					s_watcher = new Thread(Watch) { IsBackground = true, Name = "CrossProcessEvent" };
					s_watcher.Start();
				}
			}
		}

		/// <summary>
		/// Raised (on a watcher thread) when another holder raises the event.
		/// </summary>
		public event EventHandler EventRaised;

		/// <summary>
		/// Wakes every other holder of the name.
		/// </summary>
		public void RaiseEvent()
		{
			CrossProcessName name = m_name;
			if (name == null)
				throw new ObjectDisposedException("CrossProcessEvent");

			using (name.Lock())
			{
				foreach (string holder in name.GetLiveHolders())
				{
					if (holder != name.HolderName)
						File.WriteAllBytes(Path.Combine(name.Folder, StringUtility.FormatInvariant("{0}.{1:N}.signal", holder, Guid.NewGuid())), new byte[0]);
				}
			}
		}

		/// <summary>
		/// Releases the hold on the name.
		/// </summary>
		public void Dispose()
		{
			lock (s_events)
				s_events.Remove(this);
			CrossProcessName name = Interlocked.Exchange(ref m_name, null);
			if (name != null)
				name.Dispose();
		}

		private bool TakeSignals()
		{
			CrossProcessName name = m_name;
			if (name == null)
				return false;

			string[] signals = Directory.GetFiles(name.Folder, name.HolderName + ".*.signal");
			foreach (string signal in signals)
				File.Delete(signal);
			return signals.Length != 0;
		}

		private static void Watch()
		{
			while (true)
			{
				Thread.Sleep(50);

				CrossProcessEvent[] events;
				lock (s_events)
					events = s_events.ToArray();

				foreach (CrossProcessEvent e in events)
				{
					if (e.TakeSignals())
						EventHandlerUtility.Raise(e.EventRaised, e);
				}
			}
		}

		static readonly List<CrossProcessEvent> s_events = new List<CrossProcessEvent>();
		static Thread s_watcher;

		CrossProcessName m_name;
	}
}
