// Stand-in for the maker's data library: a thread that commits posted data to a database behind the caller.
using System;
using System.Collections.Generic;
using System.Threading;
using Sytato.Utility.Logging;

namespace Sytato.Utility.Data
{
	/// <summary>
	/// Commits posted data on its own thread, in batches, through a new connector for each batch.
	/// </summary>
	public sealed class DatabaseWriterThread<T> : IDisposable
	{
		/// <summary>
		/// Starts the thread; commit gets a connector (not yet open) and the data posted since the last batch.
		/// </summary>
		public DatabaseWriterThread(IConnectorProvider database, Action<IConnector, T[]> commit)
		{
			m_database = database ?? throw new ArgumentNullException("database");
			m_commit = commit ?? throw new ArgumentNullException("commit");
			m_lock = new object();
			m_queue = new List<T>();
			m_thread = new Thread(ThreadProc) { Name = "DatabaseWriterThread" };
			m_thread.Start();
		}

		/// <summary>
		/// Queues the data to be committed.
		/// </summary>
		public void PostData(T item)
		{
			lock (m_lock)
			{
				if (m_shutDown)
					throw new ObjectDisposedException("DatabaseWriterThread");
				m_queue.Add(item);
				m_postedCount++;
				Monitor.PulseAll(m_lock);
			}
		}

		/// <summary>
		/// Blocks until everything posted so far has been committed.
		/// </summary>
		public void Flush()
		{
			lock (m_lock)
			{
				long target = m_postedCount;
				while (m_committedCount < target && m_thread.IsAlive)
					Monitor.Wait(m_lock, 100);
			}
		}

		/// <summary>
		/// Commits what is queued and stops the thread.
		/// </summary>
		public void Dispose()
		{
			lock (m_lock)
			{
				m_shutDown = true;
				Monitor.PulseAll(m_lock);
			}
			if (Thread.CurrentThread != m_thread)
				m_thread.Join();
		}

		private void ThreadProc()
		{
			for (;;)
			{
				T[] batch;
				lock (m_lock)
				{
					while (m_queue.Count == 0 && !m_shutDown)
						Monitor.Wait(m_lock);
					if (m_queue.Count == 0)
						return;
					batch = m_queue.ToArray();
					m_queue.Clear();
				}

				try
				{
					using (IConnector connector = m_database.CreateConnector())
						m_commit(connector, batch);
				}
				catch (Exception e)
				{
					Log.Error("Unable to commit {0} item(s): {1}", batch.Length, e);
				}

				lock (m_lock)
				{
					m_committedCount += batch.Length;
					Monitor.PulseAll(m_lock);
				}
			}
		}

		static readonly Logger Log = LogManager.GetLogger("DatabaseWriterThread");

		readonly IConnectorProvider m_database;
		readonly Action<IConnector, T[]> m_commit;
		readonly object m_lock;
		readonly List<T> m_queue;
		readonly Thread m_thread;
		long m_postedCount;
		long m_committedCount;
		bool m_shutDown;
	}
}
