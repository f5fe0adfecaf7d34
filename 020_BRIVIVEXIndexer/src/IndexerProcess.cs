/*
 * Launches and controls a per-user indexer process through named cross-process events and shared
 * memory. The constructor treats the user's indexer as running when its named event already
 * exists, and then attaches to the process whose ID is stored in status memory. Otherwise it
 * checks the library services for pending work and, if there is any, starts this same assembly
 * with user, language and command arguments. Commands are appended as 32-bit integers to command
 * memory and signalled by the check-command event. Status is re-read from status memory when the
 * check-status event fires and is reset when the process exits; both cases raise StatusChanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Linq;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Utility;
using Sytato.Globalization;
using Sytato.Utility;
using Sytato.Utility.Logging;
using Sytato.Utility.Threading;

namespace BRIVIVEX.Indexer
{
	/// <summary>
	/// These numeric values cross process boundaries, both in the /commands: argument and as 4-byte
	/// integers in command memory.
	/// </summary>
	public enum IndexerProcessCommand
	{
		Nothing = 0,
		EnterDownloadOnlyMode = 1,
		UpdateDownloadTime = 2,
		IgnoreDownloadTime = 3,

		StopPersonalBookIndexing = 4,
		StartPersonalBookIndexing = 5,
	}

	/// <summary>
	/// Stored as the first four bytes of status memory and cast back from Int32 in GetStatus.
	/// </summary>
	[ObjectiveCVisible]
	public enum IndexerStatus
	{
		NotRunning,
		Initializing,
		Downloading,
		PreparingLibrary,
		IndexingLibrary,
		BackgroundDownloading,
		WaitingToDownload,
	}

	/// <summary>
	/// Each instance holds handles to one user's status and command memory, its events and, when
	/// known, the indexer Process; disposing releases only these handles.
	/// </summary>
	public sealed class IndexerProcess : IDisposable
	{
		/// <summary>
		/// Stops the indexer for the given user, returning when its process has exited.
		/// </summary>
		/// <param name="user">The user.</param>
		/// <param name="callback">The completion callback, to be invoked when the process has exited.</param>
		/// <param name="state">The state object, to be passed to the completion callback.</param>
		/// <returns>An <see cref="IAsyncResult"/>.</returns>
		public static IAsyncResult BeginStopForUser(User user, AsyncCallback callback, object state)
		{
			// The result is finished at once when no indexer is running or its process is already
			// gone; otherwise the process's Exited handler finishes it.
			var result = new AsyncResult(callback, state);

			if (IsRunning(user.Id))
			{
				using (var memoryStatus = CreateStatusMemory(user.Id))
				{
					Process process = null;
					try
					{
						// The process ID is read from bytes 4 to 7 of status memory.
						process = Process.GetProcessById(GetProcessId(memoryStatus));
					}
					catch (ArgumentException)
					{
						// An ArgumentException is thrown if the process already exited.
					}

					if (process == null)
					{
						// The process has already exited, so there is nothing to wait for.
						result.Finish(true);
					}
					else
					{
						// Wait for the process to exit.  Use its Exited event to do so.
						process.EnableRaisingEvents = true;
						// The handler is attached before the shut-down event is raised below, so
						// an exit caused by that request is still observed.
						process.Exited += (sender, e) =>
							{
								process.Dispose();
								result.Finish(false);
							};
					}
				}

				// The status memory handle is already released here; completion depends only on
				// the Process object.
				Log.Info("Setting per-user indexer shut down event.");
				using (var shutDownEvent = CreateShutDownEvent(user.Id))
					shutDownEvent.RaiseEvent();
			}
			else
			{
				result.Finish(true);
			}

			return result;
		}

		/// <summary>
		/// Concludes an asynchronous process to stop the indexer.
		/// </summary>
		/// <param name="result"><see cref="IAsyncResult"/> returned from
		/// <see cref="BeginStopForUser"/>.</param>
		public static void EndStopForUser(IAsyncResult result)
		{
			// Only AsyncResult instances are accepted; any other IAsyncResult is rejected.
			AsyncResult asyncResult = result as AsyncResult;
			if (asyncResult == null)
				throw new ArgumentException("The IAsyncResult must have been returned from BeginStopForUser.", "result");

			asyncResult.EndInvoke();
		}

		/// <summary>
		/// Starts the indexer for the given user.
		/// </summary>
		/// <param name="user">The user.</param>
		/// <param name="services">The digital library services for the user.</param>
		public static void StartForUser(User user, IDigitalLibraryServices services)
		{
			// Constructing and then disposing launches the indexer if work is pending; disposing
			// does not stop a launched process.
			using (new IndexerProcess(user, services))
			{
				// We could return a process that is bound to the caller, but Cocoa apps are likely to
				// crash pretty quickly anyway if they take advantage of that.
			}
		}

		/// <summary>
		/// Changes the indexer for the given user to just stop indexing personal books.
		/// </summary>
		/// <remarks>
		/// This function will always leave the indexer running.
		/// </remarks>
		/// <param name="user">The user.</param>
		/// <param name="services">The digital library services for the user.</param>
		public static void StopPersonalBookIndexingForUser(User user, IDigitalLibraryServices services)
		{
			if (IsRunning(user.Id))
			{
				// Passing false means an indexer that exits between the check and this call is not
				// relaunched.
				using (var p = new IndexerProcess(user, services, Enumerable.Empty<IndexerProcessCommand>(), false))
				{
					p.SendCommand(IndexerProcessCommand.StopPersonalBookIndexing);
				}
			}

			// Do not start the indexer if it isn't already running.
		}

		/// <summary>
		/// Changes the indexer for the given user to start indexing for personal books.
		/// </summary>
		/// <remarks>
		/// This function will always leave the indexer running, but when it does
		/// start the process, it will do nothing about personal book indexing until the indexer
		/// is restarted.
		/// </remarks>
		/// <param name="user">The user.</param>
		/// <param name="services">The digital library services for the user.</param>
		public static void StartPersonalBookIndexingForUser(User user, IDigitalLibraryServices services)
		{
			// Checked before construction, because the constructor may launch a new indexer, which
			// is not sent the command.
			bool bWasRunning = IsRunning(user.Id);

			using (var p = new IndexerProcess(user, services))
			{
				if (bWasRunning)
				{
					p.SendCommand(IndexerProcessCommand.StartPersonalBookIndexing);
				}
			}
		}

		public IndexerProcess(User user, IDigitalLibraryServices services) :
			this(user, services, Enumerable.Empty<IndexerProcessCommand>(), true)
		{
		}

		public IndexerProcess(User user, IDigitalLibraryServices services, IEnumerable<IndexerProcessCommand> initialCommands) :
			this(user, services, initialCommands, true)
		{
		}

		/// <summary>
		/// Opens all per-user handles, then attaches to a running indexer or launches one; initial
		/// commands reach a running indexer through command memory and a launched one through its
		/// arguments.
		/// </summary>
		public IndexerProcess(User user, IDigitalLibraryServices services, IEnumerable<IndexerProcessCommand> initialCommands, bool bStartIfNotRunning)
		{
			if (user == null)
				throw new ArgumentNullException("user");
			if (services == null)
				throw new ArgumentNullException("services");
			if (initialCommands == null)
				throw new ArgumentNullException("initialCommands");

			m_lock = new object();
			m_eventCheckStatus = CreateCheckStatusEvent(user.Id);
			// Subscribed right away so status changes during the rest of construction are not
			// missed.
			m_eventCheckStatus.EventRaised += CheckStatus_EventRaised;
			m_memoryStatus = CreateStatusMemory(user.Id);
			m_eventCheckCommand = CreateCheckCommandEvent(user.Id);
			m_memoryCommand = CreateCommandMemory(user.Id);

			bool bIsRunning = IsRunning(user.Id);
			if (bIsRunning)
			{
				int nProcessId = GetProcessId(m_memoryStatus);
				try
				{
					m_process = Process.GetProcessById(nProcessId);
				}
				catch (ArgumentException)
				{
					// An ArgumentException is thrown if the process already exited.
					m_process = null;
				}

				if (m_process != null)
				{
					m_status = GetStatus();
					Log.Info("Indexer is already running for user {0} with status {1}.", user.Id, m_status);

					// A live process that reports NotRunning is treated as exiting, so a new one
					// may be launched.
					if (m_status == IndexerStatus.NotRunning)
					{
						Log.Info("Indexer status is NotRunning; assuming that it is shutting down.");
						DisposableUtility.Dispose(ref m_process);
						bIsRunning = false;
					}
				}
				else
				{
					bIsRunning = false;
				}
			}

			if (!bIsRunning)
			{
				if (bStartIfNotRunning)
				{
					Log.Info("Indexer is not running for user {0}.", user.Id);
					bool bStartIndexer = false;

					// The checks stop at the first reason found, so only that reason is logged.
					if (services.ResourceManager.IsDiscoveryRequired())
					{
						Log.Info("Launching indexer because discovery is required.");
						bStartIndexer = true;
					}
					else if (services.LibraryCatalog.NeedsUpdateFromResourceManager(
						services.ResourceManager))
					{
						Log.Info("Launching indexer because the library catalog needs to be updated.");
						bStartIndexer = true;
					}
					else if (services.KeyLinkManager.NeedsUpdateFromLibraryCatalog())
					{
						Log.Info("Launching indexer because the keylink manager needs to be updated.");
						bStartIndexer = true;
					}
					else if (services.ReverseInterlinearManager.NeedsUpdateFromLibraryCatalog())
					{
						Log.Info("Launching indexer because the reverse interlinear manager needs to be updated.");
						bStartIndexer = true;
					}
					else if (services.BibleIndex.NeedsUpdateFromResourceManager(
						services.ResourceManager))
					{
						Log.Info("Launching indexer because the Bible index needs to be updated.");
						bStartIndexer = true;
					}
					else if (services.PersonalBookIndex.NeedsUpdateFromResourceManager(
						services.ResourceManager))
					{
						Log.Info("Launching indexer because the Personal Book index needs to be updated.");
						bStartIndexer = true;
					}
					else if (services.LibraryIndex.NeedsUpdateFromResourceManager(
						services.ResourceManager))
					{
						Log.Info("Launching indexer because the library index needs to be updated.");
						bStartIndexer = true;
					}
					else if (services.DownloadManager.GetJobCount() != 0)
					{
						Log.Info("Launching indexer because there are BITS download jobs.");
						bStartIndexer = true;
					}
					else if (services.UpdateManager.HasInProgressUpdates())
					{
						Log.Info("Launching indexer because there are in-progress updates.");
						bStartIndexer = true;
					}

					if (bStartIndexer)
					{
						// Preset because a new process has not yet published any status.
						m_status = IndexerStatus.PreparingLibrary;
						var strExecutablePath = GetIndexerExecutableLocation();
						// For user "42", language "en" and commands [1, 2], the arguments become
						// "/user:42 /lang:en /commands:1,2"; with no commands, WhereNotNull drops
						// the third part.
						string strArguments =
							StringUtility.FormatInvariant("{0}{1}", "/user:", user.Id);
						string strLanguage =
							StringUtility.FormatInvariant("{0}{1}", "/lang:", Culture.Current.LanguageName);
						string strCommands;
						if (initialCommands.Any())
						{
							strCommands =
								StringUtility.FormatInvariant("{0}{1}", "/commands:",
									StringUtility.Join(
										from int n in initialCommands
										select n.ToString(Culture.Invariant.FormatCultureInfo), ","));
						}
						else
						{
							strCommands = null;
						}
						var si = new ProcessStartInfo()
						{
							FileName = strExecutablePath,
							WorkingDirectory = Path.GetDirectoryName(strExecutablePath),
							UseShellExecute = false,
							Arguments = StringUtility.Join(
								EnumerableUtility.Enumerate(strArguments, strLanguage, strCommands).WhereNotNull(), " "),
						};
						// The indexer executable is the file that contains this class.
						m_process = Process.Start(si);
					}
				}
			}

			// When nothing was attached or launched, no exit watch is set and Status keeps its
			// default, NotRunning.
			if (m_process != null)
			{
				Log.Info("Indexer process ID is {0}; watching for exit.", m_process.Id);
				m_process.EnableRaisingEvents = true;
				m_process.Exited += Process_Exited;
			}

			// Only an already running indexer is sent commands here; a launched one received them
			// on its command line.
			if (bIsRunning)
			{
				foreach (var e in initialCommands)
					SendCommand(e);
			}
		}

		public IndexerStatus Status
		{
			get
			{
				return m_status;
			}
		}

		public event EventHandler StatusChanged;

		/// <summary>
		/// Each of these methods queues a single command through SendCommand.
		/// </summary>
		public void SetDownloadOnlyMode()
		{
			SendCommand(IndexerProcessCommand.EnterDownloadOnlyMode);
		}

		public void UpdateDownloadTime()
		{
			SendCommand(IndexerProcessCommand.UpdateDownloadTime);
		}

		public void IgnoreDownloadTime()
		{
			SendCommand(IndexerProcessCommand.IgnoreDownloadTime);
		}

		public void Dispose()
		{
			// The flag is set under the lock so the event handlers stop touching the memory being
			// disposed below.
			lock (m_lock)
				m_bDisposeStarted = true;

			DisposableUtility.Dispose(ref m_process);
			DisposableUtility.Dispose(ref m_eventCheckCommand);
			DisposableUtility.Dispose(ref m_memoryCommand);
			DisposableUtility.Dispose(ref m_eventCheckStatus);
			DisposableUtility.Dispose(ref m_memoryStatus);
		}

		internal static EventWaitHandle CreateAlreadyRunningEvent(string strUserId, out bool bCreatedNew)
		{
			// A manual-reset named event; bCreatedNew is false when another handle with this name
			// already exists.
			return new EventWaitHandle(
				false, EventResetMode.ManualReset, "BRIVIVEX.Indexer:" + strUserId, out bCreatedNew);
		}

		internal static CrossProcessEvent CreateCheckStatusEvent(string strUserId)
		{
			// Each name joins a fixed prefix with the user ID, so every caller for one user opens
			// the same object.
			return new CrossProcessEvent("BRIVIVEX.Indexer.CheckStatus:" + strUserId);
		}

		internal static CrossProcessEvent CreateCheckCommandEvent(string strUserId)
		{
			return new CrossProcessEvent("BRIVIVEX.Indexer.CheckCommand:" + strUserId);
		}

		internal static CrossProcessEvent CreateShutDownEvent()
		{
			// This overload's name carries no user suffix.
			return new CrossProcessEvent("BRIVIVEX.Indexer.ShutDown");
		}

		internal static CrossProcessEvent CreateShutDownEvent(string strUserId)
		{
			return new CrossProcessEvent("BRIVIVEX.Indexer.ShutDown:" + strUserId);
		}

		internal static CrossProcessMemory CreateStatusMemory(string strUserId)
		{
			// 4 bytes of status at offset 0 plus a 4-byte process ID at offset 4, which is where
			// GetStatus and GetProcessId read them.
			const int c_nMemorySize =
				sizeof(IndexerStatus) +	// status
				sizeof(Int32) +			// process ID
				0;

			return new CrossProcessMemory("BRIVIVEX.Indexer.Status:" + strUserId, c_nMemorySize);
		}

		internal static CrossProcessMemory CreateCommandMemory(string strUserId)
		{
			const int c_nMemorySize =
				sizeof(IndexerStatus) +	// status
				sizeof(Int32);		// EnterDownloadOnlyMode

			return new CrossProcessMemory("BRIVIVEX.Indexer.Command:" + strUserId, c_nMemorySize);
		}

		private IndexerStatus GetStatus()
		{
			// Returns NotRunning without reading memory when the process is missing or has exited,
			// or when the status memory is gone.
			if (m_process != null && !m_process.HasExited && m_memoryStatus != null)
				return GetStatus(m_memoryStatus);
			return IndexerStatus.NotRunning;
		}

		/// <summary>
		/// Appends under the memory lock, so commands not yet consumed are kept: 4 bytes holding 1
		/// plus command 2 give 8 bytes holding 1 then 2. The event is raised after the lock is
		/// released.
		/// </summary>
		private void SendCommand(IndexerProcessCommand command)
		{
			var command_bytes = BitConverter.GetBytes((int)command);

			byte[] newCommands;
			using (m_memoryCommand.Lock())
			{
				var oldCommands = m_memoryCommand.GetBytes();
				newCommands = new byte[oldCommands.Length + command_bytes.Length];
				Array.Copy(oldCommands, newCommands, oldCommands.Length);
				Array.Copy(command_bytes, 0, newCommands, oldCommands.Length, command_bytes.Length);
				m_memoryCommand.SetBytes(newCommands);
			}
			m_eventCheckCommand.RaiseEvent();
		}

		private static bool IsRunning(string strUserId)
		{
			bool bCreatedNew;
			using (CreateAlreadyRunningEvent(strUserId, out bCreatedNew))
			{
				// The handle is closed at once; only whether it already existed matters.
				return !bCreatedNew;
			}
		}

		private static IndexerStatus GetStatus(CrossProcessMemory memoryStatus)
		{
			IndexerStatus indexerStatus;
			using (memoryStatus.Lock())
				indexerStatus = (IndexerStatus)BitConverter.ToInt32(memoryStatus.GetBytes(), 0);
			return indexerStatus;
		}

		private static int GetProcessId(CrossProcessMemory memoryStatus)
		{
			int nProcessId;
			using (memoryStatus.Lock())
			{
				var rguData = memoryStatus.GetBytes();
				nProcessId = BitConverter.ToInt32(rguData, 4);
			}
			return nProcessId;
		}

		private void CheckStatus_EventRaised(object sender, EventArgs e)
		{
			lock (m_lock)
			{
				// After Dispose begins the status is no longer read, but StatusChanged is still
				// raised.
				if (!m_bDisposeStarted)
					m_status = GetStatus();
			}
			EventHandlerUtility.Raise(StatusChanged, this);
		}

		private void Process_Exited(object sender, EventArgs e)
		{
			lock (m_lock)
			{
				// The handler is detached only while not disposing, since Dispose releases the
				// process itself.
				if (!m_bDisposeStarted && m_process != null)
				{
					m_process.Exited -= Process_Exited;
					m_process.EnableRaisingEvents = false;
				}
			}

			m_status = IndexerStatus.NotRunning;
			EventHandlerUtility.Raise(StatusChanged, this);
		}

		string GetIndexerExecutableLocation()
		{
			return typeof(IndexerProcess).Assembly.Location;
		}


		object m_lock;
		bool m_bDisposeStarted;
		IndexerStatus m_status;
		CrossProcessEvent m_eventCheckStatus;
		CrossProcessEvent m_eventCheckCommand;
		CrossProcessMemory m_memoryStatus;
		CrossProcessMemory m_memoryCommand;
		Process m_process;
		static readonly Logger Log = LogManager.GetLogger("IndexerProcess");
	}
}
