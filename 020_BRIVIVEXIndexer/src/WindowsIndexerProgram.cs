/*
 * Runs the indexer as a Windows Forms tray process. It reads command-line switches and per-user
 * registry settings, then drives a notification-area icon whose menu, balloon tips and tool tip
 * follow the base class's indexing, download and update state. Work coming from background
 * callbacks is posted onto the captured synchronization context through BeginInvoke, and flags
 * read by the menu are guarded by DataLockObject. A RunOnce registry value is written while work
 * is outstanding and deleted in IndexingComplete. Installing an update raises a cross-process
 * shutdown event, starts an installer or splash program, and then exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Utility;
using Sytato.Globalization;
using Sytato.Utility;
using Sytato.Utility.Data;
using Sytato.Utility.Logging;
using Sytato.Utility.Net;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows;
using Microsoft.Win32;

namespace BRIVIVEX.Indexer
{
	/// <summary>
	/// Windows-specific IndexerProgram whose overrides map base-class events onto tray icon,
	/// registry and power-management calls.
	/// </summary>
	public sealed class WindowsIndexerProgram : IndexerProgram
	{
		private static readonly Logger Log = LogManager.GetLogger(nameof(WindowsIndexerProgram));
		/// <summary>
		/// Display time for the informational balloons (downloading, update ready, indexing);
		/// low-storage warnings use 3 seconds instead.
		/// </summary>
		private static readonly TimeSpan s_tsShowUpdateTip = TimeSpan.FromSeconds(30);
		/// <summary>
		/// Prefixes are matched case-insensitively against each argument, and only the first
		/// matching argument is used; for example "/USER:abc" yields the user id "abc".
		/// </summary>
		private const string c_strUserIdArgumentPrefix = "/user:";
		private const string c_strLanguageArgumentPrefix = "/lang:";
		private const string c_strCommandArgumentPrefix = "/commands:";
		/// <summary>
		/// Selects which branch of NotificationAreaIcon_ContextMenuUpdate decides an item's
		/// visibility; each menu item registered in ShowNotificationAreaIcon passes its own value.
		/// </summary>
		private enum ContextMenuItem
		{
			PauseIndexing,
			ResumeIndexing,
			CancelDownload,
			InstallUpdate,
			RestartGarderel,
			CancelAll,
			DownloadNow
		}
		/// <summary>
		/// Virtual-key codes for Shift and Ctrl, passed to GetAsyncKeyState when deciding whether
		/// to reveal the hidden menu item.
		/// </summary>
		private const short VK_SHIFT = 0x10;
		private const short VK_CONTROL = 0x11;

		// On WinXP, will return key state for the thread that called it (i.e., not correct), and on
		// Win7, will return the correct value, but will return 0 on sequential calls.
		// So we'll miss key presses on XP but should never see incorrect values, whereas on other
		// operating systems we may get 0 on sequential calls.
		[DllImport("user32.dll")]
		private static extern short GetAsyncKeyState(int nKey);

		/// <summary>
		/// Order matters: logging starts before anything that logs, the culture is set from the
		/// language switch before commands are parsed, and FinishInitialization runs only after all
		/// three command-line properties are assigned.
		/// </summary>
		public WindowsIndexerProgram(string[] args)
		{
			EnableLogging();
			Lorvinix4ApplicationUtility.SetApplication(GetType().Assembly);
			// Registered early so that a crash during the rest of initialization is still logged
			// and recorded.
			AppDomain.CurrentDomain.UnhandledException += AppDomain_UnhandledException;
			string strUserIdArgument = args.FirstOrDefault(arg => arg.StartsWith(c_strUserIdArgumentPrefix, StringComparison.OrdinalIgnoreCase));
			// A missing switch leaves the property null rather than empty.
			CommandLineUserId = strUserIdArgument == null ? null : strUserIdArgument.Substring(c_strUserIdArgumentPrefix.Length);
			string strLanguageArgument = args.FirstOrDefault(arg => arg.StartsWith(c_strLanguageArgumentPrefix, StringComparison.OrdinalIgnoreCase));
			CommandLineLanguage = strLanguageArgument == null ? null : strLanguageArgument.Substring(c_strLanguageArgumentPrefix.Length);
			SetCultureFromLanguage();
			string strCommandsArgument = args.FirstOrDefault(arg => arg.StartsWith(c_strCommandArgumentPrefix, StringComparison.OrdinalIgnoreCase));
			string strCommands = strCommandsArgument == null ? null : strCommandsArgument.Substring(c_strCommandArgumentPrefix.Length);
			CommandLineCommands = ParseCommandLineCommands(strCommands);

			FinishInitialization();
		}

		/// <summary>
		/// Releases the tray icon and any open low-storage message form.
		/// </summary>
		protected override void ShutdownAdditionalServices()
		{
			DisposableUtility.Dispose(ref m_notification);
			DisposableUtility.Dispose(ref m_formMessage);
		}

		protected override void EnableLogging()
		{
			// Logging turns on only when the Enabled value is a DWORD equal to 1; a missing key, a
			// missing value or a string "1" all leave it off.
			var key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Garderel\\Logging");
			if (key != null)
			{
				using (key)
				{
					var loggingEnabled = key.GetValue("Enabled");
					if (Equals(loggingEnabled, 1))
					{
						NLog.SytatoLogging.Enable();
						Lorvinix4ApplicationUtility.EnableSqliteErrorLogging();
						DigitalLibraryUtility.EnableNativeLogging();
					}
				}
			}
		}

		/// <summary>
		/// Defaults to indexing on and hidden UI off; indexing is disabled only by an
		/// EnableIndexing DWORD of exactly 0. This also sets the static database-upgrade switch as
		/// a side effect.
		/// </summary>
		protected override void CheckForIndexingAndHiddenUI(out bool enableIndexing, out bool showHiddenUI)
		{
			showHiddenUI = false;
			enableIndexing = true;
			var key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Garderel");
			if (key != null)
			{
				using (key)
				{
					enableIndexing = !Equals(key.GetValue("EnableIndexing"), 0);
					showHiddenUI = Equals(key.GetValue("ShowHiddenUI"), 1);
					LocalFileDatabase.DisableDatabaseUpgrades = Equals(key.GetValue("NoUpgradeDatabase"), 1);
				}
			}
		}

		/// <summary>
		/// Native logging is switched off before the message loop is told to exit.
		/// </summary>
		protected override void ApplicationExit()
		{
			DigitalLibraryUtility.DisableNativeLogging();
			Application.Exit();
		}

		#region Windows specifics
		/// <summary>
		/// Application.Idle fires every time the message loop runs empty, so Application_Startup
		/// runs once the loop is up; RemoveStartupHandler has to detach it, or StartWork would run
		/// again on later idle events.
		/// </summary>
		protected override void SetUpStartupHandlers()
		{
			SystemEvents.SessionEnded += SystemEvents_SessionEnded;
			Application.Idle += Application_Startup;
		}

		protected override void PauseIndexing_SetNotifyIcon()
		{
			SetNotifyIcon("Paused");
		}
		
		protected override void RemoveStartupHandler()
		{
			Application.Idle -= Application_Startup;
		}

		/// <summary>
		/// Chooses the 16x16 image on screens at 96 DPI or less and the icon's default size above
		/// that. For example, "Paused" loads the embedded resource "BRIVIVEX.Indexer.Paused.ico".
		/// </summary>
		private static Icon LoadIcon(string strName)
		{
			bool isSmallIcon;
			using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
			{
				isSmallIcon = graphics.DpiX <= 96;
			}

			var strFullName = string.Format("{0}.{1}.ico", typeof(WindowsIndexerProgram).Namespace, strName);
			using (var iconStream = typeof(WindowsIndexerProgram).Assembly.GetManifestResourceStream(strFullName))
			{
				return isSmallIcon ? new Icon(iconStream, 16, 16) : new Icon(iconStream);
			}
		}

		/// <summary>
		/// The new icon is assigned before the previous one is disposed, so the tray never shows a
		/// disposed icon; m_iconCurrent owns whichever icon is displayed.
		/// </summary>
		private void SetNotifyIcon(string strName)
		{
			var icon = LoadIcon(strName);
			m_notification.Icon = icon;
			DisposableUtility.Dispose(ref m_iconCurrent);
			m_iconCurrent = icon;
		}

		private Icon m_iconCurrent;
		private NotificationAreaIcon m_notification;

		/// <summary>
		/// Every item has a click action and an update callback that runs before the menu opens.
		/// Install-update and restart both call InstallUpdate. The cancel-all item exists only if
		/// ShowHiddenUI was set when the icon was built.
		/// </summary>
		protected override void ShowNotificationAreaIcon()
		{
			m_iconCurrent = LoadIcon("BRIVIVEX");
			m_notification = new NotificationAreaIcon { Icon = m_iconCurrent, ToolTipText = OurResources.PreparingToolTip };

			// These will be hidden/shown when the context menu is displayed.
			m_notification.AddContextMenuItem(OurResources.InstallUpdateMenuCaption,
				(s, e) => InstallUpdate(),
				(s, e) => NotificationAreaIcon_ContextMenuUpdate(ContextMenuItem.InstallUpdate, e));
			m_notification.AddContextMenuItem(OurResources.RestartMenuCaption,
				(s, e) => InstallUpdate(),
				(s, e) => NotificationAreaIcon_ContextMenuUpdate(ContextMenuItem.RestartGarderel, e));
			m_notification.AddContextMenuItem(OurResources.CancelDownloadMenuCaption,
				(s, e) => NotificationAreaIcon_CancelDownload(),
				(s, e) => NotificationAreaIcon_ContextMenuUpdate(ContextMenuItem.CancelDownload, e));
			m_notification.AddContextMenuItem(OurResources.DownloadNowMenuCaption,
				(s, e) => NotificationAreaIcon_DownloadNow(),
				(s, e) => NotificationAreaIcon_ContextMenuUpdate(ContextMenuItem.DownloadNow, e));
			m_notification.AddContextMenuItem(OurResources.PauseIndexingMenuCaption,
				(s, e) => NotificationAreaIcon_PauseIndexing(),
				(s, e) => NotificationAreaIcon_ContextMenuUpdate(ContextMenuItem.PauseIndexing, e));
			m_notification.AddContextMenuItem(OurResources.ResumeIndexingMenuCaption,
				(s, e) => NotificationAreaIcon_ResumeIndexing(),
				(s, e) => NotificationAreaIcon_ContextMenuUpdate(ContextMenuItem.ResumeIndexing, e));

			// Allow cancellation of indexing and downloads if the magic keystroke is entered.
			if (ShowHiddenUI)
			{
				m_notification.AddContextMenuItem(OurResources.CancelAllMenuCaption,
					(s, e) => Application.Exit(),
					(s, e) => NotificationAreaIcon_ContextMenuUpdate(ContextMenuItem.CancelAll, e));
			}

			m_notification.DoubleClick += NotificationAreaIcon_DoubleClick;
			m_notification.SingleClick += NotificationAreaIcon_SingleClick;
			m_notification.Show();
		}

		/// <summary>
		/// Runs under DataLockObject so the state flags are read consistently. Pause and Resume are
		/// never visible together, and Install and Restart are never visible together. For example,
		/// with an application update ready, resources ready and no download running, Install is
		/// shown and Restart is hidden.
		/// </summary>
		private void NotificationAreaIcon_ContextMenuUpdate(ContextMenuItem item, NotificationAreaIconContextMenuUpdateEventArgs e)
		{
			lock (DataLockObject)
			{
				switch (item)
				{
					case ContextMenuItem.PauseIndexing:
						e.IsHidden = !Indexing || IndexingPaused;
						break;
					case ContextMenuItem.ResumeIndexing:
						e.IsHidden = !Indexing || !IndexingPaused;
						break;
					case ContextMenuItem.CancelDownload:
						e.IsHidden = !DownloadInProgress;
						break;
					case ContextMenuItem.InstallUpdate:
						e.IsHidden = !ApplicationUpdateReady || DownloadInProgress;
						e.IsDefault = true;
						break;
					case ContextMenuItem.RestartGarderel:
						e.IsHidden = !DownloadedResourcesReady || ApplicationUpdateReady || DownloadInProgress;
						e.IsDefault = true;
						break;
					case ContextMenuItem.CancelAll:
						// A negative GetAsyncKeyState result means the key is held down, so the
						// item appears only while both Shift and Ctrl are down as the menu opens.
						e.IsHidden = (GetAsyncKeyState(VK_SHIFT) >= 0) || (GetAsyncKeyState(VK_CONTROL) >= 0);
						break;
					case ContextMenuItem.DownloadNow:
						e.IsHidden = !DownloadPaused;
						break;
					default:
						break;
				}
			}
		}

		private void NotificationAreaIcon_PauseIndexing()
		{
			PauseIndexing();
		}

		private void NotificationAreaIcon_ResumeIndexing()
		{
			// Pause gets no log line here, unlike the other menu commands.
			Log.Info("'Resume indexing' context menu command was invoked.");
			ResumeIndexing();
		}

		private void NotificationAreaIcon_CancelDownload()
		{
			Log.Info("'Cancel Download' context menu command was invoked.");
			CancelDownload();
		}

		private void NotificationAreaIcon_DownloadNow()
		{
			Log.Info("'Download now' context menu command was invoked.");
			DownloadNow();
		}

		/// <summary>
		/// Brings any open message form forward first, then starts installation if an update is
		/// waiting.
		/// </summary>
		private void NotificationAreaIcon_DoubleClick(object sender, EventArgs e)
		{
			Log.Debug("Notification area icon was double-clicked.");
			ActivateMessageForm();

			// Install the available update, if there is one.
			var fUpdateReady = IsUpdateReady();
			if (fUpdateReady)
			{
				InstallUpdate();
			}
		}

		/// <summary>
		/// Unlike a double-click, a single click only opens the context menu and never installs.
		/// </summary>
		private void NotificationAreaIcon_SingleClick(object sender, NotificationAreaIconSingleClickEventArgs e)
		{
			Log.Debug("Notification area icon was single-clicked.");
			ActivateMessageForm();
			m_notification.ShowContextMenu();
		}
		#endregion

		/// <summary>
		/// Returns the calling thread's context, so this must run on the UI thread for later
		/// BeginInvoke posts to reach the tray icon and forms.
		/// </summary>
		protected override SynchronizationContext GetSynchronizationContext()
		{
			return SynchronizationContext.Current;
		}

		protected override void OnProcessCommands()
		{
			// Set a RunOnce key so that the indexer will be launched again if it terminates.
			using (var key = OpenRunOnceKey())
			{
				if (key != null)
				{
					// Builds a relaunch command of the form "\"<exe path>\" /user:42", with "
					// /lang:xx" appended only when a language switch was given.
					var command = StringUtility.FormatInvariant("\"{0}\" {1}{2}", GetType().Assembly.Location, c_strUserIdArgumentPrefix, UserId);
					if (CommandLineLanguage != null)
					{
						command += " /lang:" + CommandLineLanguage;
					}
					// The value name includes UserId, so different users get separate RunOnce
					// entries.
					key.SetValue(GetRunOnceName(), command);
				}
			}
		}

		protected override void OnServicesCreated(DigitalLibraryServices services, User user)
		{
			// Requests carry a user agent built from this type and share the user's cookie
			// manager.
			services.SetHttpWebRequestFactory(new StandardHttpWebRequestFactory(HttpWebRequestUtility.CreateUserAgent("MireNix", GetType()), user.CookieManager));
		}

		/// <summary>
		/// Intentionally empty; ExitAlreadyRunning handles the duplicate-instance exit.
		/// </summary>
		protected override void OnAlreadyRunning()
		{
		}

		protected override void ExitAlreadyRunning()
		{
			ExitApplication();
		}

		/// <summary>
		/// Restores the normal icon that PauseIndexing_SetNotifyIcon replaced with the paused icon.
		/// </summary>
		protected override void FinishResumeIndexing()
		{
			SetNotifyIcon("BRIVIVEX");
		}

		#region Indexer event handlers
		#region Preparation
		/// <summary>
		/// Held from ProtectFromSleepDuringDiscovery until FinishSleepPrevention disposes it.
		/// </summary>
		private Scope m_scopePreventSleepDuringDiscovery;
		protected override void ProtectFromSleepDuringDiscovery()
		{
			// Prevent the system from shutting down while we discover new indexable files.
			m_scopePreventSleepDuringDiscovery = PowerManagement.PreventSystemSleep();
		}

		protected override IndexerProgressReporterBase GetIndexerProgressReporter()
		{
			return new WindowsIndexerProgress(this);
		}

		/// <summary>
		/// Posts the start balloon to the UI thread, while progress goes through
		/// SetIndexingNotificationIconToolTip, which posts on its own.
		/// </summary>
		sealed class WindowsIndexerProgress : IndexerProgressReporterBase
		{
			private readonly WindowsIndexerProgram m_program;

			public WindowsIndexerProgress(WindowsIndexerProgram program)
			{
				m_program = program;
			}

			protected override void ShowBeginIndexingNotification()
			{
				m_program.BeginInvoke((Action)m_program.ShowIndexingBalloonTip);
			}

			protected override void ShowIndexingProgressNotification(double fProgressPercentage)
			{
				var strText = Culture.Current.Format(OurResources.IndexingProgressToolTip, fProgressPercentage);
				m_program.SetIndexingNotificationIconToolTip(strText);
			}

			protected override Logger Log
			{
				// A logger is fetched on every access rather than cached.
				get { return LogManager.GetLogger(nameof(WindowsIndexerProgress)); }
			}
		}

		/// <summary>
		/// The flag is set under the lock before posting, so IsDisplayingMessage already reports
		/// true before the form appears.
		/// </summary>
		protected override void ShowLowStorageMessage()
		{
			lock (DataLockObject)
			{
				m_bDisplayingMessage = true;
			}
			BeginInvoke(() => ShowLowStorageTip(OurResources.LowStorageBalloonTip, OurResources.LowStorageMessage1 + "\n\n" + OurResources.LowStorageMessage2));
		}
		#endregion

		#region Discovery event handlers
		protected override void FinishSleepPrevention()
		{
			DisposableUtility.Dispose(ref m_scopePreventSleepDuringDiscovery);
		}
		#endregion

		#region Download
		/// <summary>
		/// The dictionary gets one empty list for every DownloadableUpdateStatus value, so a lookup
		/// by any status finds a list. FinalizeApplicationUpdates runs only after this state
		/// exists.
		/// </summary>
		protected override void PrepareMonitorDownloadJobs(UpdateManager updateManager)
		{
			// Check for in-progress downloads, which may be from a previous instance.
			if (updateManager.HasInProgressUpdates())
			{
				SetDownloadingNotificationIconToolTip(OurResources.DownloadingNotificationIconToolTip);
			}

			// Set up the state for monitoring downloads.
			KnownUpdatesSet = new HashSet<DownloadableUpdate>();
			StatusToUpdateDictionary = Enum.GetValues(typeof(DownloadableUpdateStatus)).Cast<DownloadableUpdateStatus>()
				.ToDictionary(status => status, status => new List<DownloadableUpdate>());

			// Perform any final tasks necessary now that application downloads are complete.
			FinalizeApplicationUpdates();
		}

		protected override void ShowDownloadingMessage()
		{
			BeginInvoke(() => ShowDownloadingBalloonTip(TotalBytes));
		}

		private void ShowDownloadingBalloonTip(long nBytes)
		{
			// The total byte count is rendered through UpdateManager, for example into a size
			// string like "120 MB".
			var strMessage = Culture.Current.Format(OurResources.DownloadingBalloonTip, UpdateManager.RenderDownloadSize(nBytes));
			m_notification.ShowBalloonTip(ToolTipIcon.Info, OurResources.ApplicationCaption, strMessage, s_tsShowUpdateTip);
		}

		protected override void ShowDownloadingPausedMessage(int startHour)
		{
			BeginInvoke(() => ShowDownloadingPausedMessageWork(startHour));
		}
		/// <summary>
		/// Builds today's local date at startHour:00; for example, 22 gives today at 22:00. A value
		/// outside 0 to 23 makes the DateTime constructor throw.
		/// </summary>
		private void ShowDownloadingPausedMessageWork(int startHour)
		{
			var now = DateTime.Now;
			var dt = new DateTime(now.Year, now.Month, now.Day, startHour, 0, 0);
			SetDownloadingNotificationIconToolTip(Culture.Current.Format(OurResources.DownloadingPausedNotificationIconToolTip, dt));
		}

		#endregion

		#region Respond to updates
		/// <summary>
		/// Ensures the update-ready balloon appears at most once per process.
		/// </summary>
		private bool m_bShownUpdateReadyTip;

		protected override void ClearUpdateMessage()
		{
			SetUpdateReadyNotificationIconToolTip(null);
		}

		protected override void ShowResourceUpdateMessage()
		{
			// Checked here and again in ShowUpdateReadyTip, because several posts can queue before
			// the first one runs on the UI thread.
			if (m_bShownUpdateReadyTip == false)
			{
				BeginInvoke(ShowUpdateReadyTip);
			}
		}

		/// <summary>
		/// The text depends on whether an application update or only new resources are ready;
		/// clicking either balloon calls InstallUpdate.
		/// </summary>
		private void ShowUpdateReadyTip()
		{
			if (m_bShownUpdateReadyTip == false)
			{
				m_bShownUpdateReadyTip = true;
				if (ApplicationUpdateReady)
				{
					m_notification.ShowBalloonTip(ToolTipIcon.Info, OurResources.ApplicationCaption, OurResources.UpdateReadyBalloonTip, s_tsShowUpdateTip,
						(sender, e) => InstallUpdate());
				}
				else
				{
					m_notification.ShowBalloonTip(ToolTipIcon.Info, OurResources.ApplicationCaption, OurResources.ResourcesReadyBalloonTip, s_tsShowUpdateTip,
						(sender, e) => InstallUpdate());
				}
			}
		}
		#endregion
		#endregion

		#region Common event routines
		#region Resource acquisition
		/// <summary>
		/// Only resets the idle timer once, whereas GetPreventSystemSleepScope holds sleep off
		/// until its scope is disposed.
		/// </summary>
		protected override void PreventSystemFromGoingToSleep()
		{
			PowerManagement.ResetSystemIdleTimer();
		}

		protected override IDisposable GetPreventSystemSleepScope()
		{
			return PowerManagement.PreventSystemSleep();
		}

		protected override void ClearPreparingNotificationIconToolTip()
		{
		}

		/// <summary>
		/// Same pattern as ShowLowStorageMessage: the flag is set under the lock before the post.
		/// </summary>
		protected override void LibraryIndexDone_ShowLowStorageMessage()
		{
			lock (DataLockObject)
			{
				m_bDisplayingMessage = true;
			}
			BeginInvoke(() => ShowLowStorageTip(OurResources.LowStorageIndexingBalloonTip, OurResources.LowStorageIndexingMessage1 + "\n\n" + OurResources.LowStorageMessage2));
		}
		#endregion

		#region ExitApplicationIfFinished
		protected override void ExitApplicationIfFinished_Done()
		{
			BeginInvoke(IndexingComplete);
		}

		/// <summary>
		/// A waiting update keeps the process alive even after all work is finished, so the user
		/// can still install it from the tray.
		/// </summary>
		protected override bool ExitApplicationIfFinished_ShouldExit()
		{
			return UnsafeIsFinished() && !IsUpdateReady();
		}
		#endregion
		#endregion

		#region Updates
		/// <summary>
		/// Deletes each value whose name parses as a version at or below the running one; for
		/// example, running 4.2 removes "4.1" and "4.2" and keeps "4.3".
		/// </summary>
		protected override void FinalizeApplicationUpdates_UpdateRegistry(Version verApplication)
		{
			using (var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Garderel\Updates", true))
			{
				if (key != null)
				{
					var astrNames = key.GetValueNames();
					foreach (var strName in astrNames)
					{
						Version verApplicationUpdate;
						VersionUtility.TryParse(strName, out verApplicationUpdate);
						if (verApplication.CompareTo(verApplicationUpdate) >= 0)
						{
							Log.Debug("Deleting old update registry key: '{0}'.", strName);
							key.DeleteValue(strName, false);
						}

					}
				}
			}
		}

		/// <summary>
		/// Intentionally empty on Windows.
		/// </summary>
		protected override void FinalizeApplicationUpdates_RemoveJob(DownloadableUpdate update, UpdateManager updateManager, DownloadManager downloadManager)
		{
		}

		protected override void CancelDownloads_ShowCanceledNotification()
		{
			// Suppress a notification because the user initiated the cancel operation.
		}

		#region Respond to updates in progress
		protected override void StartNewDownloadJobs_ShowLowStorageMessage()
		{
			BeginInvoke(() => ShowLowStorageTip(OurResources.LowStorageDownloadingBalloonTip, OurResources.LowStorageDownloadingMessage1 + "\n\n" + OurResources.LowStorageMessage2));
		}
		#endregion

		#region Respond to downloaded updates
		/// <summary>
		/// Prefers the named setup executable, and otherwise takes the first .exe the directory
		/// listing returns, whose order Directory.GetFiles does not specify.
		/// </summary>
		protected override string ProcessFinishedApplicationUpdate_GetInstallerPath(string strDownloadPath)
		{
			const string c_strSetupExeName = "Lorvinix4Setup.exe";
			string strApplicationUpdateInstallerPath;
			var strSetupPath = Path.Combine(strDownloadPath, c_strSetupExeName);
			if (File.Exists(strSetupPath))
			{
				strApplicationUpdateInstallerPath = strSetupPath;
			}
			else
			{
				// find any .exe
				var astrExecutables = Directory.GetFiles(strDownloadPath, "*.exe");
				if (astrExecutables.Length == 0)
				{
					Log.Error("Download has finished, but no executable can be found in {0}", strDownloadPath);
					DirectoryUtility.TryDelete(strDownloadPath);
					// When no executable is found, the download folder is removed and an empty
					// path is returned; an empty ApplicationUpdateInstallerPath makes
					// InstallUpdate fall back to the splash program.
					strApplicationUpdateInstallerPath = "";
				}
				else
				{
					strApplicationUpdateInstallerPath = astrExecutables[0];
				}
			}
			return strApplicationUpdateInstallerPath;
		}

		/// <summary>
		/// Stores one value per update, named by the invariant version string and holding the
		/// installer path; CreateSubKey creates the key if it is missing.
		/// FinalizeApplicationUpdates_UpdateRegistry later prunes these values.
		/// </summary>
		protected override void ProcessFinishedApplicationUpdate_PersistInstallerPath(Version verApplicationUpdate, string strApplicationUpdateInstallerPath)
		{
			using (var key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Garderel\Updates"))
			{
				key.SetValue(VersionUtility.ToInvariantString(verApplicationUpdate), strApplicationUpdateInstallerPath);
			}
		}

		/// <summary>
		/// The balloon is posted, but the tool-tip setter posts its own change, so both reach the
		/// UI thread.
		/// </summary>
		protected override void ProcessFinishedApplicationUpdate_ShowApplicationUpdateNotification()
		{
			BeginInvoke(ShowUpdateReadyTip);
			SetUpdateReadyNotificationIconToolTip(OurResources.UpdateReadyToolTip);
		}

		protected override void ProcessFinishedApplicationUpdate_RemoveJob(DownloadJob job, DownloadManager downloadManager)
		{
			downloadManager.RemoveJob(job);
		}
		#endregion

		/// <summary>
		/// Reads the flag without taking DataLockObject.
		/// </summary>
		protected override bool IsDisplayingMessage()
		{
			return m_bDisplayingMessage;
		}

		/// <summary>
		/// Deleting the RunOnce value stops Windows from relaunching the indexer; passing false
		/// means a missing value does not throw.
		/// </summary>
		private void IndexingComplete()
		{
			// Remove the RunOnce key since we're no longer indexing.
			using (var key = OpenRunOnceKey())
			{
				if (key != null)
				{
					key.DeleteValue(GetRunOnceName(), false);
				}
			}

			// The indexing and download tasks are complete, so let the program exit.
			ExitApplication();
		}
		#endregion

		/// <summary>
		/// Queues fn on the stored context and returns at once, so callers must not rely on it
		/// having run.
		/// </summary>
		protected override void BeginInvoke(Action fn)
		{
			SynchronizationContext.Post(state => fn(), null);
		}

		protected override void ClearDownloadingNotificationIconToolTip()
		{
			SetDownloadingNotificationIconToolTip(null);
		}

		protected override void SetDownloadingNotificationIconToolTip(string strSize, int nPercentDone)
		{
			// Formats the size string and the whole-number percentage into one tool tip.
			var strText = Culture.Current.Format(OurResources.DownloadingSizeProgressToolTip, strSize, nPercentDone);
			SetDownloadingNotificationIconToolTip(strText);
		}

		/// <summary>
		/// Three tool-tip slots, where a null slot means "nothing to show" for that activity.
		/// </summary>
		private string m_strDownloadingToolTip;
		private string m_strIndexingToolTip;
		private string m_strUpdateToolTip;
		/// <summary>
		/// Only a real change triggers a refresh; the same check guards the indexing and update
		/// slots.
		/// </summary>
		private void SetDownloadingNotificationIconToolTip(string strText)
		{
			if (m_strDownloadingToolTip != strText)
			{
				m_strDownloadingToolTip = strText;
				DoSetNotificationIconToolTip();
			}
		}

		private void SetIndexingNotificationIconToolTip(string strText)
		{
			if (m_strIndexingToolTip != strText)
			{
				m_strIndexingToolTip = strText;
				DoSetNotificationIconToolTip();
			}
		}

		private void SetUpdateReadyNotificationIconToolTip(string strText)
		{
			if (m_strUpdateToolTip != strText)
			{
				m_strUpdateToolTip = strText;
				DoSetNotificationIconToolTip();
			}
		}

		private void DoSetNotificationIconToolTip()
		{
			// Priority is downloading, then indexing, then update. For example, a null download
			// text with indexing and update texts set shows the indexing text.
			var strText = m_strDownloadingToolTip ?? m_strIndexingToolTip ?? m_strUpdateToolTip;
			BeginInvoke(() =>
			{
				// The text is chosen on the calling thread but applied on the UI thread, and it is
				// skipped when unchanged to avoid redundant sets and log lines.
				if (strText != m_notification.ToolTipText)
				{
					Log.Info("Setting notification icon tool tip to: {0}", strText);
					m_notification.ToolTipText = strText;
				}
			});
		}

		protected override void SetPreparingNotificationIconToolTipCore(int nStage)
		{
			// Reports the stage out of a fixed total of 3; for example, nStage 2 is formatted as
			// stage 2 of 3.
			SetIndexingNotificationIconToolTip(Culture.Current.Format(OurResources.PreparingStageToolTip, nStage, 3));
		}

		protected override void ClearIndexingNotificationIconToolTip()
		{
			SetIndexingNotificationIconToolTip(null);
		}

		protected override void SetIndexingNotificationIconToolTip()
		{
			SetIndexingNotificationIconToolTip(OurResources.IndexingToolTip);
		}

		protected override void SetIndexingNotificationIconToolTip(int nHours, int nMinutes)
		{
			SetIndexingNotificationIconToolTip(Culture.Current.Format(OurResources.IndexingPausedToolTip, nHours, nMinutes));
		}

		protected override void SetUpdateReadyNotificationIconToolTip()
		{
			SetUpdateReadyNotificationIconToolTip(OurResources.UpdateReadyNotificationIconToolTip);
		}

		#region Low storage notice
		private bool m_bDisplayingMessage;
		private MessageForm m_formMessage;

		/// <summary>
		/// Reuses one form, replacing its text, and pairs it with a 3-second warning balloon.
		/// </summary>
		private void ShowLowStorageTip(string strTipText, string strLongText)
		{
			lock (DataLockObject)
			{
				m_bDisplayingMessage = true;
			}
			CreateMessageForm();
			m_formMessage.MessageText = strLongText;
			m_formMessage.Show();
			m_formMessage.Activate();
			m_notification.ShowBalloonTip(ToolTipIcon.Warning, OurResources.LowStorageCaption, strTipText, TimeSpan.FromSeconds(3));
		}

		/// <summary>
		/// Created lazily, so the Dismissed handler is attached only once per form instance.
		/// </summary>
		private void CreateMessageForm()
		{
			if (m_formMessage == null)
			{
				m_formMessage = new MessageForm();
				m_formMessage.Dismissed += MessageForm_Dismissed;
			}
		}

		/// <summary>
		/// Does nothing if no message form is open.
		/// </summary>
		private void ActivateMessageForm()
		{
			BeginInvoke(() =>
			{
				if (m_formMessage != null)
				{
					m_formMessage.Activate();
				}
			});
		}

		/// <summary>
		/// Disposes the form and clears the flag, then reruns the exit check now that
		/// IsDisplayingMessage reports false.
		/// </summary>
		private void MessageForm_Dismissed(object sender, EventArgs e)
		{
			BeginInvoke(() =>
			{
				DisposableUtility.Dispose(ref m_formMessage);
				lock (DataLockObject)
				{
					m_bDisplayingMessage = false;
				}
				// See if we can exit right away.
				ExitApplicationIfFinished();
			});
		}
		#endregion

		#region Application life-cycle.
		private void ExitApplication()
		{
			Log.Info("Exiting application.");
			Application.Exit();
		}

		/// <summary>
		/// Set once and never cleared, since InstallUpdate always ends by exiting.
		/// </summary>
		private bool m_bInstallingUpdate;

		/// <summary>
		/// The lock makes a second call, for example a balloon click during a menu install, return
		/// at once.
		/// </summary>
		private void InstallUpdate()
		{
			lock (DataLockObject)
			{
				if (m_bInstallingUpdate)
				{
					return;
				}
				m_bInstallingUpdate = true;
			}
			Log.Info("Installing updates.");

			// Keep signaling event until we're sure Garderel has seen it.
			bool fAlreadyExists;
			// The out flag is true when no other process holds the event. While the desktop program
			// holds it, the event is raised and the loop waits 100 ms and tries again; it ends once
			// the program has let go of the event.
			do
			{
				// The event object is disposed on every pass before sleeping, so this process does
				// not keep holding it between tries.
				using (var eventShutDown = new CrossProcessEvent("BRIVIVEX.ShutDown", out fAlreadyExists))
				{
					if (!fAlreadyExists)
					{
						Log.Info("Setting ShutDown event for Lorvinix 4.");
						eventShutDown.RaiseEvent();
					}
				}
				if (!fAlreadyExists)
				{
					Log.Info("Waiting for Lorvinix 4 to exit.");
					Thread.Sleep(100);
				}
			} while (!fAlreadyExists);

			// An installer path from a finished update wins; otherwise the splash program in the
			// local data folder is launched, and if neither exists the indexer still exits.
			string strApplicationPath = null;
			if (!string.IsNullOrEmpty(ApplicationUpdateInstallerPath))
			{
				Log.Info("Shutting down indexer and launching installer at: {0}", ApplicationUpdateInstallerPath);
				strApplicationPath = ApplicationUpdateInstallerPath;
			}
			else
			{
				// launch splash app, which cleans up the leftovers of the failed application update
				var strSplashPath = Path.Combine(CommonPaths.GetLocalDataPath(), "Garderel.exe");
				if (File.Exists(strSplashPath))
				{
					Log.Info("Launching splash screen in order to discover new resources: {0}", strSplashPath);
					strApplicationPath = strSplashPath;
				}
				else
				{
					Log.Error("Could not find splash screen application Garderel.exe.");
				}
			}
			if (strApplicationPath != null)
			{
				// The Process handle is released at once; the indexer does not wait for the
				// launched program.
				using (Process.Start(strApplicationPath))
				{
					// intentionally left blank
				}
			}

			Application.Exit();
		}
		#endregion

		#region Event handlers
		/// <summary>
		/// StartWork runs on the UI thread from the first idle event.
		/// </summary>
		private void Application_Startup(object sender, EventArgs args)
		{
			StartWork();
		}

		/// <summary>
		/// Logs the exception and records a crash report; it does not stop the process from
		/// terminating.
		/// </summary>
		private static void AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Log.Error("Unhandled exception: " + e.ExceptionObject);
			ApplicationUtility.LogCrash(e.ExceptionObject);
		}

		/// <summary>
		/// Exits when the Windows session ends, for example on logoff.
		/// </summary>
		private static void SystemEvents_SessionEnded(object sender, SessionEndedEventArgs e)
		{
			Log.Info("Session ended; shutting down.");
			Application.Exit();
		}
		#endregion

		/// <summary>
		/// Posted from WindowsIndexerProgress, so it runs on the UI thread where m_notification is
		/// used.
		/// </summary>
		private void ShowIndexingBalloonTip()
		{
			m_notification.ShowBalloonTip(ToolTipIcon.Info, OurResources.ApplicationCaption, OurResources.IndexingBalloonTip, s_tsShowUpdateTip);
		}

		#region Registry helpers
		/// <summary>
		/// Opens or creates the key. Access denial is logged and returned as null, which callers
		/// check; any other exception propagates.
		/// </summary>
		private static RegistryKey OpenRunOnceKey()
		{
			try
			{
				return Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", RegistryKeyPermissionCheck.ReadWriteSubTree);
			}
			catch (UnauthorizedAccessException x)
			{
				Log.Error("Can't open 'HKCU\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunOnce' for writing: " + x.Message);
				return null;
			}
		}

		private string GetRunOnceName()
		{
			// For example, UserId 42 gives the value name "BRIVIVEX.Indexer:42".
			return StringUtility.FormatInvariant("BRIVIVEX.Indexer:{0}", UserId);
		}
		#endregion

		/// <summary>
		/// Intentionally empty on Windows.
		/// </summary>
		protected override void AssertContext()
		{
		}
	}
}
