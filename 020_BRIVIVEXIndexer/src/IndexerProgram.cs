using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Linq.Expressions;
using Sytato.Utility;
using Sytato.Utility.Logging;
using System.ComponentModel;
using System.Windows.Forms;
using Sytato.Utility.Threading;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Statistics;
using Sytato.DigitalLibrary.Utility;
using Sytato.SearchEngine;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using Sytato.Globalization;
using BRIVIVEX.Indexer;
using System.Collections.ObjectModel;
using LicenseManager = Sytato.DigitalLibrary.LicenseManager;

namespace BRIVIVEX.Indexer
{
    /// <summary>
    /// ApplicationContext for the application.
    /// </summary>
    /// <remarks>
    /// This class maintains context for the Indexer process, which discovers and indexes resources.
    /// </remarks>
    public abstract class IndexerProgram : NotifyPropertyChangedBase, IDisposable
    {
        #region Fields

        /// <summary>
        /// Do not let the user download something if we have less than this much space left free.
        /// </summary>
        private const long c_nMinimumFreeDiskSpace = 1024 * 1024 * 1024;        // 1 GB

        /// <summary>
        /// The maximum number of concurrent downloads.
        /// </summary>
        private const int c_nMaxDownloads = 4;

        /// <summary>
        /// The name of the property that indicates whether we are currently downloading things.
        /// </summary>
        public static readonly string DownloadInProgressProperty = ExpressionUtility.GetPropertyName((IndexerProgram x) => x.DownloadInProgress);

        /// <summary>
        /// The name of the property that indicates whether downloading is paused or not.
        /// </summary>
        public static readonly string DownloadPausedProperty = ExpressionUtility.GetPropertyName((IndexerProgram x) => x.DownloadPaused);

        /// <summary>
        /// The name of the property that indicates whether indexing is paused or not.
        /// </summary>
        public static readonly string IndexingPausedProperty = ExpressionUtility.GetPropertyName((IndexerProgram x) => x.IndexingPaused);

        /// <summary>
        /// The name of the property that indicates whether we are currently indexing things.
        /// </summary>
        public static readonly string IndexingInProgressProperty = ExpressionUtility.GetPropertyName((IndexerProgram x) => x.IndexingInProgress);

        /// <summary>
        /// The logger we use to log status messages.
        /// </summary>
        private static readonly Logger Log = LogManager.GetLogger("IndexerProgram");

        /// <summary>
        /// The timespan to wait before automatically resuming indexing, if it's paused.
        /// </summary>
        private static readonly TimeSpan s_tsResumeIndexing = TimeSpan.FromHours(4);

        /// <summary>
        /// The interval we use to update the tooltip when indexing is paused.
        /// </summary>
        private static readonly TimeSpan s_tsResumeIndexingTickInterval = TimeSpan.FromMinutes(1);

        /// <summary>
        /// The object we use to lock when shutting down services.
        /// </summary>
        private readonly object m_objShutdownLock;

        /// <summary>
        /// The object we use to lock when manipulating our data.
        /// </summary>
        private readonly object m_objDataLock;

        /// <summary>
        /// The ID of this process.
        /// </summary>
        private readonly int m_nProcessId;

        #region From command line arguments

        /// <summary>
        /// true if this particular Indexer process should enable indexing.
        /// </summary>
        private bool m_bEnableIndexing;

        /// <summary>
        /// If true, show the 'pause indexing' and debug message commands the notification icon
        /// context menu. If false, don't.
        /// </summary>
        private bool m_bShowHiddenUI;

        /// <summary>
        /// The user name to run as, as specified on the command line.
        /// </summary>
        private string m_strCommandLineUserId;

        /// <summary>
        /// The language to run in, as specified on the command line.
        /// </summary>
        private string m_strCommandLineLanguage;

        /// <summary>
        /// The list of commands on the command-line, if any.
        /// </summary>
        private ReadOnlyCollection<IndexerProcessCommand> m_listCommandLineCommands;

        #endregion From command line arguments

        /// <summary>
        /// The SynchronizationContext used to invoke all asynchronous methods.
        /// </summary>
        private SynchronizationContext m_context;

        /// <summary>
        /// The EventWaitHandle we use to check if we are already running.
        /// </summary>
        private EventWaitHandle m_eventAlreadyRunning;

        /// <summary>
        /// The CrossProcessEvent sent when we should exit the process.
        /// </summary>
        private CrossProcessEvent m_eventShutDown;

        /// <summary>
        /// The CrossProcessEvent sent when we should exit. Per-user version of eventShutDown.
        /// </summary>
        private CrossProcessEvent m_eventShutDownForUser;

        /// <summary>
        /// The CrossProcessEvent we use to cue the process that they can read from the status memory.
        /// </summary>
        private CrossProcessEvent m_eventCheckStatus;

        /// <summary>
        /// The CrossProcessEvent other processes use to cue us that they have written a command for us.
        /// </summary>
        private CrossProcessEvent m_eventCheckCommand;

        /// <summary>
        /// The CrossProcessMemory we use to write our status to.
        /// </summary>
        private CrossProcessMemory m_memoryStatus;

        /// <summary>
        /// The CrossProcessMemory others use to write commands they want us to execute.
        /// </summary>
        private CrossProcessMemory m_memoryCommand;

        /// <summary>
        /// The DownloadProgressManager used to report our progress.
        /// </summary>
        private DownloadProgressManager m_dbProgress;

        /// <summary>
        /// The DigitalLibraryServices we use to manage resources, index, etc.
        /// </summary>
        private DigitalLibraryServices m_services;

        /// <summary>
        /// The WorkStateThreadOwner that downloads things.
        /// </summary>
        private WorkStateThreadOwner<DownloadData> m_threadDownload;

        /// <summary>
        /// The WorkStateThreadOwner that does resource discovery and indexing.
        /// </summary>
        private WorkStateThreadOwner<IndexThreadData> m_threadIndex;

        /// <summary>
        /// The IndexerStatus for downloading.
        /// </summary>
        /// <remarks>Must only be NotRunning, Downloading, BackgroundDownloading, or WaitingToDownload.</remarks>
        private IndexerStatus m_statusDownload;

        /// <summary>
        /// The IndexerStatus for resource discovery/indexing.
        /// </summary>
        /// <remarks>Must only be NotRunning, PreparingLibrary, or IndexingLibrary.</remarks>
        private IndexerStatus m_statusLibrary;

        /// <summary>
        /// true if we are waiting for discovery to finish.
        /// </summary>
        private bool m_bWaitingForDiscovery;

        /// <summary>
        /// An event that's set when the downloading thread should return from sleeping early because
        /// something has changed that it needs to be aware of.
        /// </summary>
        private EventWaitHandle m_eventNotifyDownloadThread;

        /// <summary>
        /// The object we pass to the Download thread.
        /// </summary>
        private DownloadData m_stateDownload;

        /// <summary>
        /// The UserManager that manages User objects.
        /// </summary>
        private UserManager m_userManager;

        /// <summary>
        /// The Timer we use to resume indexing after a fixed amount of time.
        /// </summary>
        private System.Threading.Timer m_timerResumeIndexing;

        /// <summary>
        /// The timespan we're waiting until we resume indexing.
        /// </summary>
        private TimeSpan m_tsResumeIndexingRemaining;

        /// <summary>
        /// The ID (your user name) of the currently logged-in user.
        /// </summary>
        private string m_strUserId;

        /// <summary>
        /// The full path to the installer for an update we are in the process of installing.
        /// </summary>
        /// <remarks>
        /// You should lock m_objDataLock before using this field.
        /// </remarks>
        private string m_strApplicationUpdateInstallerPath;

        /// <summary>
        /// Set to true when we have determined if we should download something.
        /// </summary>
        /// <remarks>
        /// This field is primarily used to determine if it's OK to exit, or if we should wait.
        /// </remarks>
        /// <remarks>
        /// You should lock m_objDataLock before using this field.
        /// </remarks>
        private bool m_bInitializedDownloading;

        /// <summary>
        /// Set to true when we've finished doing initial resource discovery.
        /// </summary>
        private bool m_bInitializedDiscovery;

        /// <summary>
        /// true if we are currently downloading things.
        /// </summary>
        /// <remarks>
        /// You should lock m_objDataLock before using this field.
        /// </remarks>
        private bool m_bDownloading;

        /// <summary>
        /// A flag used to ensure that if we fail to download a certain update, we don't show the message
        /// indicating this to you more than once.
        /// </summary>
        private bool m_bDownloadingFailedMessageShown;

        /// <summary>
        /// Set to true if downloading is paused because we're not between the OptIn times.
        /// </summary>
        private bool m_bDownloadPaused;

        /// <summary>
        /// true if we are currently indexing things.
        /// </summary>
        /// <remarks>
        /// You should lock m_objDataLock before using this field.
        /// </remarks>
        private bool m_bIndexing;

        /// <summary>
        /// true if indexing is currently paused.
        /// </summary>
        private bool m_bIndexingPaused;

        /// <summary>
        /// true if an application update is available.
        /// </summary>
        /// <remarks>
        /// You should lock m_objDataLock before using this field.
        /// </remarks>
        private bool m_bApplicationUpdateReady;

        /// <summary>
        /// true if a resource update is available.
        /// </summary>
        private bool m_bDownloadedResourcesReady;

        /// <summary>
        /// true if Indexer should only be concerned with downloading updates, and not
        /// doing resource discovery, KeyLink analysis, library catalog generation, or indexing.
        /// </summary>
        /// <remarks>
        /// You should lock m_objDataLock before using this field.
        /// </remarks>
        private bool m_bInDownloadOnlyMode;

        /// <summary>
        /// true if downloads are currently canceled.
        /// </summary>
        private bool m_bCancelDownloads;

        /// <summary>
        /// true if we should download without waiting for the configured download time.
        /// </summary>
        /// <remarks>
        /// You should lock DataLockObject before setting this flag.
        /// </remarks>
        private bool m_bIgnoreDownloadTime;

        /// <summary>
        /// The IndexerProgressReporter for updating our status while indexing.
        /// </summary>
        private IndexerProgressReporterBase m_progressReporter;

        /// <summary>
        /// The total number of bytes that need to be downloaded for the  updates we know about.
        /// </summary>
        private long m_nTotalBytes;

        /// <summary>
        /// The total number of bytes that we've downloaded so far.
        /// </summary>
        private long m_nDownloadedBytes;

        /// <summary>
        /// The HashSet of all of the updates we know about.
        /// </summary>
        private HashSet<DownloadableUpdate> m_setKnownUpdates;

        /// <summary>
        /// The dictionary we use to find a List of DownloadableUpdates for each DownloadableUpdateStatus.
        /// </summary>
        private Dictionary<DownloadableUpdateStatus, List<DownloadableUpdate>> m_dictStatusToUpdate;

        /// <summary>
        /// The state object during full-text indexing of a personal book, or null
        /// when it is either not in the middle of indexing it or has deleted its
        /// state for another reason, such as when we are told not to index
        /// personal books for this machine.
        /// </summary>
        /// <remarks>
        /// We use this as the state object for updating progress and for
        /// communication between calls to Pause, Resume, and Cancel.
        /// </remarks>
        private PersonalBookIndexingWorkState m_personalBookIndexingState;

        /// <summary>
        /// This is false by default, but we change it to true when the StopPersonalBookIndexing command
        /// is received.
        /// Until it changes back to false (with the receipt of the StartPersonalBookIndexing command), this
        /// flag keeps us from starting or resuming personal book indexing.
        /// </summary>
        private bool m_isPersonalBookIndexingProhibited;
        
        #endregion Fields

        #region Abstract Methods

        /// <summary>
        /// Enables logging of the current runtime environment.
        /// </summary>
        protected abstract void EnableLogging();

        /// <summary>
        /// Parses the command line to set the indexing and hidden UI flags accordingly.
        /// </summary>
        protected abstract void CheckForIndexingAndHiddenUI(out bool enableIndexing, out bool showHiddenUI);

        /// <summary>
        /// Closes the Indexer application.
        /// </summary>
        protected abstract void ApplicationExit();

        /// <summary>
        /// Hooks event handlers up to start Indexer once the user has logged in.
        /// </summary>
        protected abstract void SetUpStartupHandlers();

        /// <summary>
        /// Performs implementation-specific shutdown operations in Dispose().
        /// </summary>
        protected abstract void ShutdownAdditionalServices();

        /// <summary>
        /// Updates the GUI to indicate that indexing is paused.
        /// </summary>
        protected abstract void PauseIndexing_SetNotifyIcon();

        /// <summary>
        /// Removes the GUI's start-up handler.
        /// </summary>
        protected abstract void RemoveStartupHandler();

        /// <summary>
        /// Shows the Indexer's GUI in the notification area.
        /// </summary>
        protected abstract void ShowNotificationAreaIcon();

        /// <summary>
        /// Returns a SynchronizationContext that can be used to run code on the GUI thread.
        /// </summary>
        protected abstract SynchronizationContext GetSynchronizationContext();

        /// <summary>
        /// Process any commands embedded in the started Indexer.
        /// </summary>
        protected abstract void OnProcessCommands();

        /// <summary>
        /// Extended functionality performed after DigitalLibraryServices are created.
        /// </summary>
        protected abstract void OnServicesCreated(DigitalLibraryServices services, User user);

        /// <summary>
        /// Executes Indexer-specific code when processes are running; called from StartWork().
        /// </summary>
        protected abstract void OnAlreadyRunning();

        /// <summary>
        /// Executes already running logic.
        /// Exits the application.
        /// </summary>
        protected abstract void ExitAlreadyRunning();

        /// <summary>
        /// Called from ResumeIndexing to finish its work.
        /// To do any specific cleanup.
        /// </summary>
        protected abstract void FinishResumeIndexing();

        /// <summary>
        /// Calls up verification and prevention methods for the active operating system.
        /// </summary>
        protected abstract void ProtectFromSleepDuringDiscovery();

        /// <summary>
        /// Returns the IndexerProgressReporter for updating our status while indexing.
        /// </summary>
        protected abstract IndexerProgressReporterBase GetIndexerProgressReporter();

        /// <summary>
        /// Shows a message that there is not enough space to index.
        /// </summary>
        protected abstract void ShowLowStorageMessage();

        /// <summary>
        /// Allows computer to sleep uninterrupted again.
        /// </summary>
        protected abstract void FinishSleepPrevention();

        /// <summary>
        ///  Carries out several monitoring tasks regarding active jobs for resources.
        /// </summary>
        /// <param name="updateManager">Notification activity is posted regarding the currently selected update.</param>
        protected abstract void PrepareMonitorDownloadJobs(UpdateManager updateManager);

        /// <summary>
        /// Displays textual information that downloading is in progress.
        /// </summary>
        protected abstract void ShowDownloadingMessage();

        /// <summary>
        /// Removes the textual information regarding all updates.
        /// </summary>
        protected abstract void ClearUpdateMessage();

        /// <summary>
        /// Displays a message recognizing a resource has been updated.
        /// </summary>
        protected abstract void ShowResourceUpdateMessage();

        /// <summary>
        /// Displays a GUI message saying work has been paused until the specified start hour.
        /// </summary>
        /// <param name="startHour">The hour at which downloading/indexing will resume.</param>
        protected abstract void ShowDownloadingPausedMessage(int startHour);

        /// <summary>
        /// Sets up and executes necessary functions to prevent the computer from going to sleep.
        /// </summary>
        protected abstract void PreventSystemFromGoingToSleep();

        /// <summary>
        /// Returns an IDisposable object that represents a scope in which the system will stay awake (not sleep).
        /// </summary>
        protected abstract IDisposable GetPreventSystemSleepScope();

        /// <summary>
        /// Clears the icon's tooltip while preparing indexes.
        /// </summary>
        protected abstract void ClearPreparingNotificationIconToolTip();

        /// <summary>
        /// Shows a message that there is not enough space to index.
        /// </summary>
        protected abstract void LibraryIndexDone_ShowLowStorageMessage();

        /// <summary>
        /// The implementation-specific code in ExitApplicationIfFinished to execute
        /// when the work thread determines we should exit.
        /// </summary>
        protected abstract void ExitApplicationIfFinished_Done();

        /// <summary>
        /// The implementation-specific code in ExitApplicationIfFinished that determines
        /// whether we should exit.
        /// </summary>
        protected abstract bool ExitApplicationIfFinished_ShouldExit();

        /// <summary>
        /// Returns true if some message is open.  (Implementation-specific code.)
        /// </summary>
        protected abstract bool IsDisplayingMessage();

        /// <summary>
        /// Fire-and-forget call to the specified delegate on the GUI thread.
        /// </summary>
        /// <param name="fn">The delegate to invoke.</param>
        protected abstract void BeginInvoke(Action fn);

        /// <summary>
        /// Clears the downloading notification icon's tooltip.
        /// </summary>
        protected abstract void ClearDownloadingNotificationIconToolTip();

        /// <summary>
        /// Sets the downloading notification icon's tooltip.
        /// </summary>
        /// <param name="strSize">The size of the update download as a string.</param>
        /// <param name="nPercentDone">The percentage of the download that is done.</param>
        protected abstract void SetDownloadingNotificationIconToolTip(string strSize, int nPercentDone);

        /// <summary>
        /// Sets the preparing notification icon's tooltip.
        /// </summary>
        /// <param name="nStage">The integer stage number that is written in an implementation-specific
        /// way to the notification icon's tooltip on the GUI thread.</param>
        protected abstract void SetPreparingNotificationIconToolTipCore(int nStage);

        /// <summary>
        /// Clears the notification area icon tooltip.
        /// </summary>
        protected abstract void ClearIndexingNotificationIconToolTip();

        /// <summary>
        /// Sets the indexing notification area icon tooltip.
        /// </summary>
        protected abstract void SetIndexingNotificationIconToolTip();

        /// <summary>
        /// Sets the indexing notification area icon tooltip.
        /// </summary>
        /// <param name="nHours">The number of hours to wait before indexing automatically resumes.</param>
        /// <param name="nMinutes">The number of minutes to wait before indexing automatically resumes.</param>
        protected abstract void SetIndexingNotificationIconToolTip(int nHours, int nMinutes);

        /// <summary>
        /// Sets the update ready notification area icon tooltip.
        /// </summary>
        protected abstract void SetUpdateReadyNotificationIconToolTip();

        /// <summary>
        /// Do the behavior specific to the operating system for verifying that
        /// Indexer's entries in the registry have been updated for a version
        /// of the application that has just been downloaded on this
        /// particular machine.
        /// </summary>
        /// <param name="verApplication">The System.Version of the application.</param>
        protected abstract void FinalizeApplicationUpdates_UpdateRegistry(Version verApplication);

        /// <summary>
        /// Remove the DownloadJob associated with the given DownloadableUpdate.
        /// </summary>
        /// <param name="update">The DownloadableUpdate.</param>
        /// <param name="updateManager">The UpdateManager.</param>
        /// <param name="downloadManager">The DownloadManager.</param>
        protected abstract void FinalizeApplicationUpdates_RemoveJob(DownloadableUpdate update,
            UpdateManager updateManager, DownloadManager downloadManager);

        /// <summary>
        ///  Shows a message that the update has been canceled.
        /// </summary>
        protected abstract void CancelDownloads_ShowCanceledNotification();

        /// <summary>
        ///  Shows a message that there is insufficient room available to download.
        /// </summary>
        protected abstract void StartNewDownloadJobs_ShowLowStorageMessage();

        /// <summary>
        /// Gets the full path to the installer for this update.
        /// </summary>
        /// <param name="strDownloadPath">The full path to the download folder.</param>
        protected abstract string ProcessFinishedApplicationUpdate_GetInstallerPath(string strDownloadPath);

        /// <summary>
        /// Copy the installer to the persisted folder, and persist the path to it so that
        /// we can point the user to it the next time they log in or the next time their
        /// Windows session is restarted.
        /// </summary>
        /// <param name="verApplicationUpdate">The version of the application update that downloaded.</param>
        /// <param name="strApplicationUpdateInstallerPath">The full path to the installer for the application update.</param>
        protected abstract void ProcessFinishedApplicationUpdate_PersistInstallerPath(Version verApplicationUpdate, string strApplicationUpdateInstallerPath);

        /// <summary>
        /// Post a notification icon tool tip message about the application update being ready.
        /// </summary>
        protected abstract void ProcessFinishedApplicationUpdate_ShowApplicationUpdateNotification();

        /// <summary>
        /// Remove job for application update.
        /// </summary>
        protected abstract void ProcessFinishedApplicationUpdate_RemoveJob(DownloadJob job, DownloadManager downloadManager);

        /// <summary>
        /// Throws if the current thread is inconsistent with the context appropriate threading model.
        /// </summary>
        [Conditional("DEBUG")]
        protected abstract void AssertContext();

        #endregion Abstract Methods

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the class IndexerProgram.
        /// </summary>
        protected IndexerProgram()
        {
            m_objShutdownLock = new object();
            m_objDataLock = new object();

            // Process is disposable; only the ID is kept.
            using (Process process = Process.GetCurrentProcess())
            {
                m_nProcessId = process.Id;
            }
        }

        /// <summary>
        /// Finish the initialization process.
        /// </summary>
        protected void FinishInitialization()
        {
            CheckForIndexingAndHiddenUI(out m_bEnableIndexing, out m_bShowHiddenUI);
            m_eventShutDown = IndexerProcess.CreateShutDownEvent();
            // The machine-wide shutdown event is hooked up here. The per-user event is hooked up
            // in StartWork once the user is known.
            m_eventShutDown.EventRaised += ((s, e) =>
            {
                Log.Info("Received shut down event.");
                this.ApplicationExit();
            });

            this.SetUpStartupHandlers();
        }

        /// <summary>
        /// Sets the culture based on the name passed on the command line.
        /// </summary>
        /// <remarks>
        /// This has to be called immediately in the entry method, otherwise parts of indexer that
        /// use resources will get the wrong culture.
        /// </remarks>
        protected void SetCultureFromLanguage()
        {
            // A null language leaves the current culture unchanged.
            if (m_strCommandLineLanguage != null)
            {
                Culture.Current = Culture.Create(new LanguageName(m_strCommandLineLanguage));
                Culture.Current.ApplyToCurrentThread();
                OurResources.Culture = Culture.Current.ResourceCultureInfo;
            }
        }

        /// <summary>
        /// Validate and parse the command-line commands into IndexerProcessCommands.
        /// </summary>
        /// <returns>The IndexerProcessCommands.</returns>
        protected ReadOnlyCollection<IndexerProcessCommand> ParseCommandLineCommands(string commandsValue)
        {
            List<IndexerProcessCommand> list = new List<IndexerProcessCommand>();

            // A null or empty string gives an empty collection.
            if (!StringUtility.IsNullOrEmpty(commandsValue))
            {
                foreach (string commandString in commandsValue.Split(','))
                {
                    IndexerProcessCommand command = IndexerProcessCommand.Nothing;
                    int nCommandInt;
                    // Parsing uses the invariant culture, so the command numbers do not depend on
                    // the user's locale.
                    if (int.TryParse(commandString, NumberStyles.Integer, Culture.Invariant.FormatCultureInfo, out nCommandInt))
                    {
                        command = (IndexerProcessCommand)nCommandInt;
                    }

                    // Text that does not parse stays Nothing, and IsValidCommand rejects Nothing.
                    if (IsValidCommand(command))
                    {
                        list.Add(command);
                    }
                    else
                    {
                        Log.Error("Invalid command in argument: [{0}], command string: [{1}], command: {2}", commandsValue, commandString, command);
                        // Parsing stops at the first invalid entry. Valid commands before it are
                        // kept and everything after it is dropped. For example, in "a,b,c" where b
                        // is invalid, only a is kept.
                        break;
                    }
                }
            }

            return list.AsReadOnly();
        }
        #endregion Constructor

        #region Public properties

        /// <summary>
        /// Gets a value indicating whether we are currently downloading things or not.
        /// </summary>
        /// <value>true if we are currently downloading things; false otherwise.</value>
        public bool DownloadInProgress
        {
            get { return m_bDownloading; }
            private set { this.SetPropertyField(DownloadInProgressProperty, value, ref m_bDownloading); }
        }

        /// <summary>
        /// Gets a value indicating whether or not downloading is paused.
        /// </summary>
        public bool DownloadPaused
        {
            get { return m_bDownloadPaused; }
            private set { this.SetPropertyField(DownloadPausedProperty, value, ref m_bDownloadPaused); }
        }
        /// <summary>
        /// Gets or sets a value indicating whether or not indexing is paused.
        /// </summary>
        public bool IndexingPaused
        {
            get { return m_bIndexingPaused; }
            set { this.SetPropertyField(IndexingPausedProperty, value, ref m_bIndexingPaused); }
        }

        /// <summary>
        /// Gets a value indicating whether we are currently indexing things or not.
        /// </summary>
        /// <value>true if we are currently indexing things; false otherwise.</value>
        public bool IndexingInProgress
        {
            get { return m_bIndexing; }

            private set { this.SetPropertyField(IndexingInProgressProperty, value, ref m_bIndexing); }
        }
        #endregion Public properties

        #region IDisposable Implementation

        /// <summary>
        /// Tears down all of the services started by StartServices.
        /// </summary>
        public void Dispose()
        {
            ShutdownServices();
        }

        /// <summary>
        /// Tears down services
        /// </summary>
        private void ShutdownServices()
        {
            lock (m_objShutdownLock)
            {
                Log.Info("Canceling work.");
                // Work is cancelled before the threads and services are disposed, so the threads
                // are not still running against disposed objects.
                this.CancelIndexing();
                this.CancelDownloadThread();

                Log.Info("Shutting down services.");
                DisposableUtility.Dispose(ref m_eventShutDownForUser);
                DisposableUtility.Dispose(ref m_eventShutDown);
                DisposableUtility.Dispose(ref m_threadIndex);
                DisposableUtility.Dispose(ref m_progressReporter);
                DisposableUtility.Dispose(ref m_threadDownload);
                DisposableUtility.Dispose(ref m_eventAlreadyRunning);
                DisposableUtility.Dispose(ref m_eventNotifyDownloadThread);
                DisposableUtility.Dispose(ref m_dbProgress);
                DisposableUtility.Dispose(ref m_userManager);
                DisposableUtility.Dispose(ref m_services);

                // The command memory was created together with its event, and only by the first
                // instance for this user.
                if (m_eventCheckCommand != null)
                {
                    DisposableUtility.Dispose(ref m_eventCheckCommand);
                    DisposableUtility.Dispose(ref m_memoryCommand);
                }

                if (m_eventCheckStatus != null)
                {
                    // NotRunning is published before the status memory is released, so other
                    // processes see that this process has stopped rather than its last state.
                    this.SetDownloadStatus(IndexerStatus.NotRunning);
                    this.SetLibraryStatus(IndexerStatus.NotRunning);
                    DisposableUtility.Dispose(ref m_eventCheckStatus);
                    DisposableUtility.Dispose(ref m_memoryStatus);
                }

                DisposableUtility.Dispose(ref m_timerResumeIndexing);
                
                this.ShutdownAdditionalServices();
            }
        }
        #endregion IDisposable Implementation

        #region PauseIndexing

        /// <summary>
        /// Cancels indexing.
        /// </summary>
        public void CancelIndexing()
        {
            if (m_progressReporter != null)
            {
                m_progressReporter.Stop();
            }

            if (m_threadIndex != null)
            {
                m_threadIndex.Cancel();
            }

            if (m_services != null)
            {
                this.FinishDiscovery();
                m_services.ResourceManager.StopResourceDiscovery();
            }

            this.IndexingInProgress = false;
        }

        /// <summary>
        /// Cancels the download thread if it's running.
        /// </summary>
        private void CancelDownloadThread()
        {
            if (m_threadDownload != null)
            {
                m_threadDownload.Cancel();
            }

            if (m_eventNotifyDownloadThread != null)
            {
                m_eventNotifyDownloadThread.Set();
            }
        }

        /// <summary>
        /// Set the timer that will trigger an automatic resume later.
        /// </summary>
        protected void PauseIndexing_SetTimer()
        {
            // The first tick fires immediately (due time zero) and subtracts one interval, so one
            // extra minute is added here. The countdown therefore starts at 241 minutes, the first
            // tooltip shows 4:00, and the resume happens on the tick at 240 minutes, which is
            // exactly four hours after the pause.
            m_tsResumeIndexingRemaining = s_tsResumeIndexing + s_tsResumeIndexingTickInterval;
            m_timerResumeIndexing = new System.Threading.Timer(ResumeIndexingTimer_Callback, null, TimeSpan.Zero, s_tsResumeIndexingTickInterval);
        }

        /// <summary>
        /// Pauses all indexing.
        /// </summary>
        /// <remarks>
        /// The delegate for the context menu command that pauses indexing.
        /// </remarks>
        public void PauseIndexing()
        {
            Log.Info("'Pause indexing' context menu command was invoked.");

            this.PauseIndexing_SetNotifyIcon();

            // The timer and the paused flag are changed together under the data lock, which the
            // timer callback also takes.
            lock (DataLockObject)
            {
                PauseIndexing_SetTimer();

                this.IndexingPaused = true;

                if (m_bWaitingForDiscovery)
                {
                    Services.ResourceManager.PauseResourceDiscovery();
                }

                if (m_threadIndex != null)
                {
                    ThreadIndex.Pause();
                }

                if (m_progressReporter != null)
                {
                    ProgressReporter.Pause();
                }
            }
        }
        #endregion PauseIndexing

        /// <summary>
        /// Starts scanning the computer and consuming resources.
        /// </summary>
        public void StartWork()
        {
            // Determine which process we are supposed to be running as.
            m_userManager = UserManager.CreateCommon();

            var lastUser = m_userManager.GetLastUser();
            if (lastUser == null)
            {
                // There is no user to run for, so the process cannot continue.
                throw new ApplicationException("No user has logged in.");
            }

            // Set the current user in the utility.
            Lorvinix4ApplicationUtility.SetCurrentUser(lastUser);

            // Log the version of Indexer that's running along with the operating system version.
            string strOsVersion = Environment.OSVersion.VersionString;

            Log.Info("Starting application ({0}, version {1} on {2}). Pid: {3}",
                Lorvinix4ApplicationUtility.ProductVersion,
                ApplicationUtility.FormatVersionString(Assembly.GetExecutingAssembly().GetName().Version),
                strOsVersion,
                m_nProcessId);

            if (this.CommandLineLanguage != null)
            {
                Log.Info("Using language {0}", this.CommandLineLanguage);
            }

            // The process has started up, so remove the start-up handler now.
            this.RemoveStartupHandler();

            // Show the Indexer icon in the notification area.
            this.ShowNotificationAreaIcon();

            // Save the ID of the user we are running for.
            m_strUserId = lastUser.Id;

            m_eventShutDownForUser = IndexerProcess.CreateShutDownEvent(m_strUserId);
            m_eventShutDownForUser.EventRaised += ((s, e) =>
            {
                Log.Info("Received user-specific shut down event.");
                this.ApplicationExit();
            });

            m_context = GetSynchronizationContext();

            // Create EventWaitHandle and state data for the download thread.
            m_eventNotifyDownloadThread = new AutoResetEvent(false);
            m_stateDownload = new DownloadData();
            m_threadDownload = new WorkStateThreadOwner<DownloadData>(
                MonitorDownloadJobs,
                "DownloadMonitor",
                ThreadPriority.Lowest);

            m_threadIndex = new WorkStateThreadOwner<IndexThreadData>(
                UpdateResourceManagerClients,
                "UpdateLibraryCatalog",
                ThreadPriority.Lowest);

            // Check for being run for the wrong user.
            if (m_strCommandLineUserId != null &&
                m_strCommandLineUserId != m_strUserId)
            {
                Log.Info("Indexer was requested to run for a user other than the last logged-in user; exiting now.");
                ApplicationExit();
                return;
            }

            // If this version is too old to run for this particular user,
            // then we refuse to do anything.  We exit the process if this is the case.
            var fIsVersionPermitted = this.VerifyApplicationVersion(lastUser);
            if (!fIsVersionPermitted)
            {
                this.ApplicationExit();
                return;
            }

            // This is a special event that we create exactly once per user.
            bool bFirstInstanceOfUser;
            // bFirstInstanceOfUser is true only for the process that created the per-user event.
            // Only that process creates the shared status and command channels.
            m_eventAlreadyRunning = IndexerProcess.CreateAlreadyRunningEvent(m_strUserId, out bFirstInstanceOfUser);

            if (bFirstInstanceOfUser)
            {
                // If we could create the events, we are the only process of this type running.
                m_eventCheckStatus = IndexerProcess.CreateCheckStatusEvent(m_strUserId);
                m_memoryStatus = IndexerProcess.CreateStatusMemory(m_strUserId);
                this.SetStatus(IndexerStatus.Initializing);

                // Register for command events from other processes.
                m_eventCheckCommand = IndexerProcess.CreateCheckCommandEvent(m_strUserId);
                m_memoryCommand = IndexerProcess.CreateCommandMemory(m_strUserId);

                m_eventCheckCommand.EventRaised += ((s, e) =>
                {
                    Log.Info("Received check command event; processing command.");
                    ProcessCommands();
                });

                // Process any command line commands (if any), then any commands already written.
                Log.Info("Processing existing commands.");
                // Command-line commands run before any commands already waiting in shared memory.
                // Both run before the services exist, so a download-only request takes effect
                // before discovery can start.
                ProcessCommandLineCommands();
                ProcessCommands();

                this.SetLibraryStatus(IndexerStatus.PreparingLibrary);
                this.OnProcessCommands();

                // Create and start the necessary services.
                Log.Info("Creating digital library services.");
                m_services = DigitalLibraryServices.CreateForUser(lastUser);

                OnServicesCreated(m_services, lastUser);

                // Finished - continue the thread processing.
                m_threadDownload.Start(m_stateDownload);
                return;
            }

            // Another Indexer process (or the same process somehow) is already running;
            // this process will exit.
            OnAlreadyRunning();

            Log.Info("Already running, so we'll exit now.");
            ExitAlreadyRunning();
        }

        /// <summary>
        /// Queries the command line for any commands and executes those.
        /// </summary>
        private void ProcessCommandLineCommands()
        {
            foreach (IndexerProcessCommand command in m_listCommandLineCommands)
            {
                ExecuteCommand(command);
            }
        }

        /// <summary>
        /// Sets the product status relating to downloads to the Indexer and
        /// runs the appropriate scripts.
        /// </summary>
        /// <param name="status">The IndexerStatus for downloading.</param>
        private void SetDownloadStatus(IndexerStatus status)
        {
            // Only download-side values are accepted, so download and library status stay
            // separate.
            Verify.IsTrue(status == IndexerStatus.NotRunning ||
                status == IndexerStatus.Downloading ||
                status == IndexerStatus.BackgroundDownloading ||
                status == IndexerStatus.WaitingToDownload);

            lock (m_objDataLock)
            {
                // The status is written and other processes are signalled only when the value
                // actually changes.
                if (m_statusDownload != status)
                {
                    m_statusDownload = status;
                    this.SetStatus();
                }
            }
        }

        /// <summary>
        /// Sets the product status relating to resource discovery and indexing to the Indexer and
        /// runs the appropriate scripts.
        /// </summary>
        /// <param name="status">The IndexerStatus for resource discovery/indexing.</param>
        protected void SetLibraryStatus(IndexerStatus status)
        {
            Verify.IsTrue(status == IndexerStatus.NotRunning ||
                status == IndexerStatus.PreparingLibrary ||
                status == IndexerStatus.IndexingLibrary);

            lock (m_objDataLock)
            {
                if (m_statusLibrary != status)
                {
                    m_statusLibrary = status;
                    this.SetStatus();
                }
            }
        }

        /// <summary>
        /// Sets the product status to the value of the download or library status, or possible
        /// to the download status being the paramount status if we are indexing and downloading.
        /// 
        /// It figures out what the status should be based on these criteria, then invokes the
        /// overload of this method that takes an IndexerStatus.
        /// </summary>
        private void SetStatus()
        {
            // Downloading takes priority over everything else. Otherwise any running library
            // status (PreparingLibrary or IndexingLibrary) wins. Otherwise the download status is
            // used, which may be BackgroundDownloading, WaitingToDownload or NotRunning. For
            // example, BackgroundDownloading plus IndexingLibrary reports IndexingLibrary, while
            // Downloading plus IndexingLibrary reports Downloading.
            IndexerStatus statusCombined = (m_statusDownload == IndexerStatus.Downloading) ? m_statusDownload :
                                            ((m_statusLibrary != IndexerStatus.NotRunning) ? m_statusLibrary : m_statusDownload);
            this.SetStatus(statusCombined);
            // Other processes are signalled only after the shared memory has been written, so when
            // they wake they read the new value.
            m_eventCheckStatus.RaiseEvent();
        }
        /// <summary>
        /// Sets the product status to the value of the parameter and runs the appropriate scripts.
        /// </summary>
        /// <param name="status">The product status.</param>
        protected void SetStatus(IndexerStatus status)
        {
            // Before the first-instance setup, or after shutdown, there is no shared memory and
            // the status is simply not published.
            if (m_memoryStatus == null)
            {
                return;
            }

            // We write our status (a uint) and our process ID (an int) as a single 64-bit value.
            Log.Info("Setting status to {0}", status);
            using (m_memoryStatus.Lock())
            {
                // The status (low 32 bits) and this process's ID (high 32 bits) are packed into
                // one 64-bit value, so a reader sees both from a single write. For example, status
                // 3 with process ID 0x1A2B gives 0x00001A2B00000003. BitConverter follows machine
                // byte order, which is little-endian on Windows, so the status occupies the first
                // four bytes.
                m_memoryStatus.SetBytes(BitConverter.GetBytes((uint)status | ((ulong)m_nProcessId << 32)));
            }
        }

        /// <summary>
        /// Resumes indexing if it is paused.
        /// </summary>
        /// <remarks>
        /// The delegate for the context menu command that resumes indexing.
        /// </remarks>
        public void ResumeIndexing()
        {
            Log.Info("'Resume indexing' context menu command was invoked.");

            lock (m_objDataLock)
            {
                // Disposing the timer stops the automatic resume. ResumeIndexing is also what the
                // timer itself calls when the countdown ends.
                DisposableUtility.Dispose(ref m_timerResumeIndexing);

                this.SetIndexingNotificationIconToolTip();

                if (m_bWaitingForDiscovery)
                {
                    m_services.ResourceManager.ResumeResourceDiscovery();
                }

                if (m_threadIndex != null)
                {
                    m_threadIndex.Resume();
                }

                if (m_progressReporter != null)
                {
                    m_progressReporter.Resume();
                }

                this.IndexingPaused = false;
            }

            // Do any specialized cleanup.
            this.FinishResumeIndexing();
        }

        /// <summary>
        /// Starts an immediate check of the download schedule.
        /// </summary>
        /// <remarks>
        /// The delegate for the "Download Now" context menu command that starts an immediate download check.
        /// </remarks>
        public void DownloadNow()
        {
            this.IgnoreDownloadTime();
        }

        /// <summary>
        /// Cancels all in-progress downloads.
        /// </summary>
        /// <remarks>
        /// The delegate for the context menu command that cancels all in-progress downloads.
        /// </remarks>
        public void CancelDownload()
        {
            lock (DataLockObject)
            {
                this.DownloadsCanceled = true;
            }
            // Waking the download thread makes the cancel take effect now instead of after the
            // current sleep.
            m_eventNotifyDownloadThread.Set();
        }

        /// <summary>
        /// Checks the application version for a user and ensures it is permitted to run.
        /// </summary>
        /// <param name="user">The user to verify for.</param>
        /// <returns>true if the user's application version is permitted to run; false otherwise.</returns>
        protected bool VerifyApplicationVersion(User user)
        {
            var fIsPermitted = true;
            string strIgnore;

            var fVersionResult = Lorvinix4ApplicationUtility.VerifyApplicationVersion(user, out strIgnore);

            // The explanation text that comes out is not used; only the pass/fail result matters.
            if (!fVersionResult)
            {
                Log.Info("Indexer is too old to run for this user; exiting now.");
                fIsPermitted = false;
            }
            return fIsPermitted;
        }

        /// <summary>
        /// Starts searching for available resources.
        /// </summary>
        private void StartDiscovery()
        {
            if (!this.IsInDownloadOnlyMode())
            {
                this.SetLibraryStatus(IndexerStatus.PreparingLibrary);

                this.ProtectFromSleepDuringDiscovery();

                if (m_services.ResourceManager.StartResourceDiscovery())
                {
                    this.SetPreparingNotificationIconToolTip(1);

                    Log.Info("Resource discovery started.");

                    // The handlers are attached only when StartResourceDiscovery succeeded.
                    // FinishDiscovery detaches them only when m_bWaitingForDiscovery was set.
                    m_services.ResourceManager.ScanningCompleted += ResourceManager_ScanningCompleted;
                    m_services.ResourceManager.PropertyChanged += ResourceManager_PropertyChanged;

                    // Discovery may already have finished by the time the handlers are attached.
                    // The code only waits for a change notification if discovery is still running
                    // now.
                    if (m_services.ResourceManager.IsDiscovering)
                    {
                        lock (m_objDataLock)
                        {
                            m_bWaitingForDiscovery = true;
                        }
                    }
                }

                // These flags are set even if discovery did not start, so the exit check can still
                // pass.
                lock (m_objDataLock)
                {
                    m_bInitializedDiscovery = true;
                    this.IndexingInProgress = true;
                    m_progressReporter = this.GetIndexerProgressReporter();
                }
            }

            // In download-only mode m_bWaitingForDiscovery stays false, so the code goes straight
            // to DoneDiscovering, which still starts the index thread.
            if (!m_bWaitingForDiscovery)
            {
                DoneDiscovering();
            }
        }
                
        /// <summary>
        /// Called when resources are discovered.  Handler for PropertyChanged event from
        /// Library Resource Manager.
        /// </summary>
        private void ResourceManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Must invoke asynchronously to avoid deadlock with IsDiscovering.
            BeginInvoke(() =>
            {
                if (m_bWaitingForDiscovery && !m_services.ResourceManager.IsDiscovering)
                {
                    DoneDiscovering();
                }
            });
        }
        
		/// <summary>
		/// Called by Resource Manager when it has finished scanning for electronic resources.
		/// </summary>
        private void ResourceManager_ScanningCompleted(object sender, ResourceManagerScanningCompletedEventArgs e)
        {
            if (e.Result == ResourceManagerScanResult.OutOfDiskSpace)
            {
                ShowLowStorageMessage();
            }
        }

        /// <summary>
        /// Resource discovery is finished; start indexing.
        /// </summary>
        private void DoneDiscovering()
        {
            Log.Info("Resource discovery finished.");
            this.FinishDiscovery();
            // The index thread always starts after discovery has been marked finished.
            // CancelIndexing also calls FinishDiscovery, which makes it safe to call even when no
            // discovery is running.
            m_threadIndex.Start(null);

            // Finished - allow the system to go to sleep again.
            FinishSleepPrevention();
        }

        /// <summary>
        /// Marks discovery as complete and unregisters any event handlers related to discovery.
        /// </summary>
        private void FinishDiscovery()
        {
            bool bDiscoveryStopped;

            lock (m_objDataLock)
            {
                // The flag is read and cleared in one locked step, so the handlers are detached
                // only once even if several callers arrive together.
                bDiscoveryStopped = m_bWaitingForDiscovery;
                m_bWaitingForDiscovery = false;
            }

            if (bDiscoveryStopped)
            {
                m_services.ResourceManager.PropertyChanged -= ResourceManager_PropertyChanged;
                m_services.ResourceManager.ScanningCompleted -= ResourceManager_ScanningCompleted;
            }
        }

        /// <summary>
        /// Waits until it is time to download, as configured in the preferences.
        /// </summary>
        /// <param name="state">Object containing whether the thread should be terminated or not.</param>
        /// <param name="bStartedDiscovery">Set to true when discovery has been started.</param>
        private void WaitUntilDownloadTime(IWorkState state, ref bool bStartedDiscovery)
        {
            bool fShouldWait = true;

            // Wait until we're supposed to download, or there is nothing to download.
            while (fShouldWait && !state.Canceled &&
                    !m_bIgnoreDownloadTime &&
                    (m_dictStatusToUpdate[DownloadableUpdateStatus.Downloading].Any() ||
                    m_dictStatusToUpdate[DownloadableUpdateStatus.Available].Any() ||
                    m_dictStatusToUpdate[DownloadableUpdateStatus.Queued].Any()))
            {
                bool bCancelDownloads;
                lock (m_objDataLock)
                {
                    bCancelDownloads = m_bCancelDownloads;
                }

                if (bCancelDownloads)
                {
                    CancelDownloads();
                    break;
                }

                // Preferences are reopened on every pass, so a schedule change made elsewhere is
                // used after the next wake-up.
                UpdateManagerPreferences managerPrefs = m_services.LocalUserPreferences.OpenPreferences<UpdateManagerPreferences>();
                bool bDownloadOptIn = managerPrefs.OptIn;
                int nStartDownloadHour = managerPrefs.StartDownloadHour;
                int nStopDownloadHour = managerPrefs.StopDownloadHour;

                // If we are supposed to be downloading everything, or
                // start/stop hours are the same, we consider it shouldn't wait.
                if (!bDownloadOptIn || (nStartDownloadHour == nStopDownloadHour))
                {
                    break;
                }

                // The window length in hours wraps past midnight. A start of 9 and a stop of 17
                // gives 8 hours; a start of 22 and a stop of 6 gives (6 + 24) - 22 = 8 hours.
                // Equal hours never reach this line, because the check above breaks out of the
                // loop first.
                int nDownloadingHours = nStopDownloadHour > nStartDownloadHour ?
                                        nStopDownloadHour - nStartDownloadHour :
                                        (nStopDownloadHour + 24) - nStartDownloadHour;

                DateTime dtNow = DateTime.Now;
                DateTime dtStartDownloadingForToday = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, nStartDownloadHour, 0, 0);
                TimeSpan tsDownloadTimeSpan = TimeSpan.FromHours(nDownloadingHours);

                // We shouldn't wait any more if we are during in the time period to download.
                if ((dtNow < dtStartDownloadingForToday) &&
                    (dtNow < dtStartDownloadingForToday.AddDays(-1) + tsDownloadTimeSpan))
                {
                    // Yesterday is within the download period, so let's start downloading from yesterday.
                    dtStartDownloadingForToday = dtStartDownloadingForToday.AddDays(-1);
                }

                // If the time is beyond today's planned downloading time, plan downloading for tomorrow,
                // and cancel the current downloads.
                if (dtNow > (dtStartDownloadingForToday + tsDownloadTimeSpan))
                {
                    dtStartDownloadingForToday = dtStartDownloadingForToday.AddDays(1);
                    Log.Info("WaitUntilDownloadTime: Outside of downloading time window, canceling current downloads, new download time: {0}", dtStartDownloadingForToday);
                    CancelDownloads();
                }

                // Waiting continues only while the current time is before the computed start.
                // Anywhere inside the window ends the loop and lets downloads begin.
                fShouldWait = dtNow < dtStartDownloadingForToday;
                if (fShouldWait)
                {
                    TimeSpan tsSleepUntilDownload = dtStartDownloadingForToday - dtNow;
                    if (tsSleepUntilDownload > TimeSpan.Zero)
                    {
                        Log.Info("WaitUntilDownloadTime: Waiting to download for {0:0.##} hours", tsSleepUntilDownload.TotalHours);
                        this.ShowDownloadingPausedMessage(nStartDownloadHour);

                        lock (m_objDataLock)
                        {
                            this.DownloadPaused = true;
                        }

                        this.SetDownloadStatus(IndexerStatus.WaitingToDownload);

                        // Discovery is started during the wait so that library work is not held up
                        // until the download window opens. bStartedDiscovery is passed by ref so
                        // the caller does not start it a second time.
                        if (!bStartedDiscovery && !state.Canceled)
                        {
                            bStartedDiscovery = true;
                            BeginInvoke(StartDiscovery);
                        }

                        // The AutoResetEvent wakes this sleep early whenever a command, a cancel
                        // or shutdown sets it. The loop then re-reads the preferences and the
                        // flags, so a changed schedule takes effect straight away.
                        m_eventNotifyDownloadThread.WaitOne(tsSleepUntilDownload);
                    }
                }
            }

            lock (m_objDataLock)
            {
                // The paused flag is cleared however the loop exits, whether through cancel, the
                // window opening or "download now".
                this.DownloadPaused = false;
            }
        }

        /// <summary>
        /// The thread method for Download Monitor.
        /// </summary>
        /// <param name="state">Object containing whether the thread should be terminated or not.</param>
        /// <param name="data">The data to operate on.</param>
        private void MonitorDownloadJobs(IWorkState state, DownloadData data)
        {
            Log.Debug("Download Monitor thread starting.");
            bool fFirstIteration = true;
            bool bStartedDiscovery = false;
            bool bFirstBlockingJobFound = false;

            UpdateManager updateManager = m_services.UpdateManager;
            this.PrepareMonitorDownloadJobs(updateManager);

            // A latest revision number of 0 makes the thread block discovery until the downloads
            // have been installed. While this is set, the download-time window is not consulted,
            // so the updates download immediately.
            bool bShouldBlockDiscoveryToInstall = m_services.ResourceManager.GetLatestRevisionNumber() == 0;

            while (!state.Canceled)
            {
                // Updates that are already known are skipped inside AddUpdate, so re-listing the
                // in-progress updates on every pass does not count their bytes twice.
                foreach (DownloadableUpdate update in updateManager.GetInProgressUpdates())
                {
                    AddUpdate(update);
                }

                // Any cancel request is applied before download jobs are checked or started, so
                // cancelled jobs are not picked up again on the same pass.
                CancelDownloads();

                CheckDownloadingUpdates();

                if (!bShouldBlockDiscoveryToInstall)
                {
                    WaitUntilDownloadTime(state, ref bStartedDiscovery);
                }

                if (!state.Canceled)
                {
                    StartNewDownloadJobs();
                }
                else
                {
                    Log.Info("Download was canceled.  Not starting download jobs.");
                }

                bool bBlockingGarderel = m_dictStatusToUpdate[DownloadableUpdateStatus.Downloading].Any();
                if (!bFirstBlockingJobFound)
                {
                    // Show a message up in the upper-right corner of the screen saying that we're downloading.
                    if (bBlockingGarderel && !bFirstBlockingJobFound && TotalBytes > 0 && !bShouldBlockDiscoveryToInstall)
                    {
                        bFirstBlockingJobFound = true;
                        this.ShowDownloadingMessage();
                    }
                }

                // At this call the second argument is the install-blocking flag.
                this.SetDownloadStatus(bBlockingGarderel, bShouldBlockDiscoveryToInstall, ref fFirstIteration);

                // Permanently pretend there weren't any Downloading messages, because
                // the resources should be up-to-date already. Installing the updates
                // is a convenience so we don't have to remind you that we need to download
                // more, it's not a necessary piece of work.
                if (bShouldBlockDiscoveryToInstall && !bBlockingGarderel)
                {
                    bShouldBlockDiscoveryToInstall = false;
                    m_bDownloadedResourcesReady = false;
                }

                if (!bShouldBlockDiscoveryToInstall && !bStartedDiscovery && !state.Canceled)
                {
                    bStartedDiscovery = true;
                    BeginInvoke(StartDiscovery);
                }

                // Do this after starting discovery so that if we had to wait for fresh scanning
                // then it'll have been in progress before we do the check.
                if (!bBlockingGarderel)
                {
                    ClearDownloadingNotificationIconToolTip();
                    if (!state.Canceled && IsWaitingToDiscoverResources())
                    {
                        bool bCreatedNew;
                        // The named cross-process event is created and then disposed at once.
                        // bCreatedNew is true only when no other process held that name open, and
                        // that is what the code below treats as the application no longer running.
                        using (var shutDownEvent = new CrossProcessEvent("BRIVIVEX.ShutDown", out bCreatedNew))
                        {
                        }

                        if (bCreatedNew)
                        {
                            Log.Info("Was waiting to install updates, but Lorvinix 4 is no longer running; starting discovery.");

                            lock (m_objDataLock)
                            {
                                m_bInDownloadOnlyMode = false;
                                // These fields are set directly instead of through the properties,
                                // so no property-changed notification is raised for them here.
                                m_bIndexing = true;
                                m_bDownloadedResourcesReady = false;
                            }

                            ClearUpdateMessage();

                            bStartedDiscovery = true;
                            BeginInvoke(StartDiscovery);
                        }
                        else
                        {
                            ShowResourceUpdateMessage();
                        }
                    }
                    else
                    {
                        // This thread determined it should exit, so do exit.
                        ExitApplicationIfFinished();
                    }
                }

                // Become retired to the bench for a while.
                m_eventNotifyDownloadThread.WaitOne(bBlockingGarderel ? TimeSpan.FromSeconds(1) : TimeSpan.FromSeconds(15));
            }
        }

        /// <summary>
        /// Called every m_tsResumeIndexingTickInterval to update the tooltip of the notifier icon.
        /// </summary>
        /// <param name="state">State information for the callback; ignored.</param>
        private void ResumeIndexingTimer_Callback(object state)
        {
            lock (DataLockObject)
            {
                m_tsResumeIndexingRemaining -= s_tsResumeIndexingTickInterval;

                // If more than four hours have elapsed, resume indexing.
                if (m_tsResumeIndexingRemaining < TimeSpan.FromMinutes(.5))
                {
                    Log.Info("Automatically resuming indexing after four hours.");
                    // ResumeIndexing locks the same object again. A Monitor lock is re-entrant on
                    // one thread, so this does not deadlock.
                    ResumeIndexing();
                }
                else
                {
                    int nHours, nMinutes;
                    GetHoursMinutes(m_tsResumeIndexingRemaining, out nHours, out nMinutes);
                    this.SetIndexingNotificationIconToolTip(nHours, nMinutes);
                }
            }
        }

        /// <summary>
        /// Gets the hours and minutes from the specified timespan.
        /// </summary>
        /// <param name="ts">The timespan.</param>
        /// <param name="nHours">The then number of hours in the timespan.</param>
        /// <param name="nMinutes">The then number of minutes in the timespan.</param>
        private static void GetHoursMinutes(TimeSpan ts, out int nHours, out int nMinutes)
        {
            // Minutes are rounded to the nearest whole minute before splitting. For example, 89.6
            // minutes becomes 90, giving 1 hour and 30 minutes.
            int nTotalMinutes = (int)(ts.TotalMinutes + .5);
            nHours = nTotalMinutes / 60;
            nMinutes = nTotalMinutes % 60;
        }

        #region Helper functions

        /// <summary>
        /// Adds the specified update to the proper part of our data structures.
        /// </summary>
        /// <param name="update">The update to add.</param>
        private void AddUpdate(DownloadableUpdate update)
        {
            // The HashSet ensures an update is listed once and its size counted once.
            if (m_setKnownUpdates.Add(update))
            {
                Log.Debug("Adding update - {0} - {1}.", update.Title, update.Status);
                m_dictStatusToUpdate[update.Status].Add(update);
                if (update.Status == DownloadableUpdateStatus.Downloading ||
                    update.Status == DownloadableUpdateStatus.Queued)
                {
                    // Only Downloading and Queued updates add to the byte total.
                    m_nTotalBytes += update.Size;
                }
            }
        }

        /// <summary>
        /// Sets the download status for the Indexer.
        /// </summary>
        /// <param name="bDownloading">Set to true if we are downloading; false otherwise.</param>
        /// <param name="bBlockingGarderel">Set to true if we are downloading something we're depending on; false otherwise.</param>
        /// <param name="bFirstTime">Set to true on the first iteration of the method; should be false otherwise.</param>
        private void SetDownloadStatus(bool bDownloading, bool bBlockingGarderel, ref bool bFirstTime)
        {
            lock (m_objDataLock)
            {
                // On the first pass the progress is reported with zero bytes as long as there is
                // anything to download. This creates the progress database before any job has
                // produced progress.
                if (bFirstTime && m_nTotalBytes != 0)
                {
                    this.ReportDownloadProgress(0);
                }

                // Not downloading maps to NotRunning. When downloading, the second flag chooses
                // between Downloading and BackgroundDownloading, and SetStatus lets Downloading
                // take priority over the library status.
                this.SetDownloadStatus(bDownloading ? (bBlockingGarderel ? IndexerStatus.Downloading :
                                                        IndexerStatus.BackgroundDownloading) :
                                        IndexerStatus.NotRunning);

                m_bDownloading = bDownloading;
                if (bFirstTime)
                {
                    // m_bInitializedDownloading is one of the conditions UnsafeIsFinished needs
                    // before the process is allowed to exit.
                    m_bInitializedDownloading = true;
                    bFirstTime = false;
                }

                // When downloading is active, prevent the system from going into sleep mode.
                if (bDownloading)
                {
                    // Sleep prevention is requested again on every pass where downloading is
                    // active.
                    this.PreventSystemFromGoingToSleep();
                }
            }

        }

        /// <summary>
        /// Sets the current download progress in the DownloadProgressManager database and the progress bar.
        /// </summary>
        /// <param name="nDownloadingBytes">The number of bytes downloaded in all in-progress updates.</param>
        private void ReportDownloadProgress(long nDownloadingBytes)
        {

            if (m_dbProgress == null)
            {
                // The database lives in the temp folder and has one file per user ID, so different
                // users do not share progress.
                string strDownloadProgressDatabasePath = Path.Combine(Path.GetTempPath(), StringUtility.FormatInvariant("DownloadProgress-{0}.db", m_strUserId));
                Log.Info("Creating download database and Progress record: total download bytes: {0:n0}", m_nTotalBytes);
                m_dbProgress = new DownloadProgressManager(strDownloadProgressDatabasePath);
                m_dbProgress.CreateProgress(OurResources.DownloadProgressInitializing, 1, m_nTotalBytes);
            }

            long nTotal = m_nDownloadedBytes + nDownloadingBytes;
            // The percentage is computed from both the finished bytes and the bytes of jobs still
            // running. For example, 300 MB done out of 1,200 MB gives 25.
            int nPercentDone = (int)(nTotal * 100 / m_nTotalBytes);
            string strSize = UpdateManager.RenderDownloadSize(m_nTotalBytes);
            string strCurrentProgress = Culture.Current.Format(OurResources.DownloadingSizeProgress, strSize, nPercentDone);
            Log.Debug("Setting download progress: '{0}', {1:n0} of {2:n0} bytes.", strCurrentProgress, nTotal, m_nTotalBytes);
            m_dbProgress.SetProgress(strCurrentProgress, 0, 1, nTotal, m_nTotalBytes);
            this.SetDownloadingNotificationIconToolTip(strSize, nPercentDone);
        }

        /// <summary>
        /// The thread method for Update, which makes sure the indices are in-line with resource updates.
        /// </summary>
        /// <param name="state">Object containing whether the thread should be terminated or not.</param>
        /// <param name="data">The data to operate on.</param>
        private void UpdateResourceManagerClients(IPausableWorkState state, IndexThreadData data)
        {
            // In download-only mode, we are only concerned with downloading updates, and not
            // with resource discovery or indexing.
            if (!this.IsInDownloadOnlyMode())
            {
                // The system is kept awake only for the duration of the catalog and index work.
                using (this.GetPreventSystemSleepScope())
                {
                    DoUpdateResourceManagerClients(state, data);
                }
            }

            // The reporter is stopped and the library status reset even in download-only mode or
            // after a cancel, so the shared status never shows stale indexing.
            if (m_progressReporter != null)
            {
                m_progressReporter.Stop();
            }
            SetLibraryStatus(IndexerStatus.NotRunning);

            ClearIndexingNotificationIconToolTip();
            DoneUpdatingResourceManagerClients();
        }

        /// <summary>
        /// The internal worker method for UpdateResourceManagerClients.
        /// </summary>
        /// <param name="state">Object containing whether the thread should be terminated or not.</param>
        /// <param name="data">The data to operate on.</param>
        private void DoUpdateResourceManagerClients(IPausableWorkState state, IndexThreadData data)
        {
            // Each stage is followed by a pause and cancel checkpoint, so a pause holds between
            // stages and a cancel skips the remaining ones.
            state.WaitWhilePaused();
            if (state.Canceled)
            {
                return;
            }

            this.SetPreparingNotificationIconToolTip(2);

            using (LogUtility.TimedInfo(Log, "Updating Library Catalog from Resource Manager."))
            {
                m_services.LibraryCatalog.UpdateFromResourceManager(m_services.ResourceManager, state);
            }

            state.WaitWhilePaused();
            if (state.Canceled)
            {
                return;
            }

            this.SetPreparingNotificationIconToolTip(3);

            using (LogUtility.TimedInfo(Log, "Updating KeyLink Manager from Library Catalog."))
            {
                m_services.KeyLinkManager.UpdateFromLibraryCatalog(state);
            }

            state.WaitWhilePaused();
            if (state.Canceled)
            {
                return;
            }

            using (LogUtility.TimedInfo(Log, "Updating Reverse Interlinear Manager from Library Catalog."))
            {
                m_services.ReverseInterlinearManager.UpdateFromLibraryCatalog(state);
            }

            // Resource updates waiting to install are checked after the catalog is refreshed, so
            // newly discovered resource versions are taken into account.
            using (LogUtility.TimedInfo(Log, "Checking resource updates that are waiting to be installed."))
            {
                ProcessResourceUpdatesToInstall();
            }

            // When indexing is disabled for this process, the catalog, KeyLink and interlinear
            // updates still run, but no index is built.
            if (m_bEnableIndexing)
            {
                // Index the various libraries (Bible, Library, Personal Book).
                state.WaitWhilePaused();
                if (state.Canceled)
                {
                    return;
                }

                this.SetIndexingNotificationIconToolTip();
                this.SetLibraryStatus(IndexerStatus.IndexingLibrary);

                this.ClearPreparingNotificationIconToolTip();

                IndexData[] indexes = new IndexData[]
                {
                    new IndexData(m_services.BibleIndex, "Bible Index"),
                    new IndexData(m_services.LibraryIndex, "Library Index"),
                    new IndexData(m_services.PersonalBookIndex, "Personal Book Index"),
                };

                foreach (IndexData indexData in indexes)
                {
                    using (LogUtility.TimedInfo(Log, "Updating {0} from Resource Manager.", indexData.Name))
                    {
                        int nNumCurrentDocuments;
                        int nNumTotalDocuments;
                        indexData.Index.UpdateFromResourceManager(m_services.LibraryCatalog, m_services.ResourceManager,
                            m_services.ReverseInterlinearManager, state, out nNumCurrentDocuments, out nNumTotalDocuments);

                        // An index is built if it has current documents or reports that it needs
                        // an update, even when the document count is zero.
                        indexData.ShouldIndex = nNumCurrentDocuments != 0 ||
                            indexData.Index.NeedsUpdateFromResourceManager(m_services.ResourceManager);

                        IIndexerProgress indexerProgress;
                        m_progressReporter.AddIndexerProgress(nNumCurrentDocuments, nNumTotalDocuments, out indexerProgress);

                        indexData.IndexerProgress = indexerProgress;
                    }
                }

                if (indexes.Any(i => i.ShouldIndex))
                {
                    m_progressReporter.Start();

                    using (var waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset))
                    {
                        using (LogUtility.TimedInfo(Log, "Indexing."))
                        {
                            Action<int, LibraryIndexCreationResult> indexNext = null;
                            // Building the indexes is an asynchronous chain. Each BuildAfterUpdate
                            // callback starts the next index, and the first result other than
                            // Success ends the chain. For example, if the Library index returns
                            // OutOfDiskSpace, the Personal Book index is not attempted.
                            indexNext = (n, r) =>
                            {
                                // Keep going until current indexing is done or all indexes have been tried.
                                if (r == LibraryIndexCreationResult.Success && n < indexes.Length)
                                {
                                    lock (m_objDataLock)
                                    {
                                        // The personal book state is cleared at each step, so a
                                        // StopPersonalBookIndexing command only cancels the state
                                        // that belongs to the personal book build.
                                        m_personalBookIndexingState = null;
                                    }

                                    IndexData indexData = indexes[n];

                                    bool bShouldIndex = true;
                                    IPausableWorkState workStateForIndexing = state;

                                    // Is this the personal book index? then we must stop if
                                    // it's been prohibited by the StopPersonalBookIndexing command.
                                    if (indexData.Index == m_services.PersonalBookIndex)
                                    {
                                        lock (m_objDataLock)
                                        {
                                            // The personal book index runs under its own wrapper
                                            // state. Cancelling that wrapper stops only this build
                                            // and leaves the shared state untouched.
                                            m_personalBookIndexingState = new PersonalBookIndexingWorkState(state);
                                            workStateForIndexing = m_personalBookIndexingState;

                                            if (m_isPersonalBookIndexingProhibited)
                                            {
                                                Log.Info("Will not start Personal Book indexing (because the StopPersonalBookIndexing command was received).");
                                                bShouldIndex = false;
                                            }
                                        }
                                    }

                                    if (bShouldIndex)
                                    {
                                        indexData.Index.BuildAfterUpdate(m_services.ResourceManager, m_services.ReverseInterlinearManager,
                                            m_services.LibraryCatalog, workStateForIndexing, indexData.IndexerProgress,
                                            result => indexNext(n + 1, result));
                                    }
                                    else
                                    {
                                        // When personal book indexing is prohibited, the chain
                                        // continues with Cancelled. Since this is the last index,
                                        // that ends the chain and the wait handle is set.
                                        indexNext(n + 1, LibraryIndexCreationResult.Cancelled);
                                    }
                                }
                                else
                                {
                                    LibraryIndex_Done(state, r);
                                    waitHandle.Set();
                                }
                            };

                            // Start the above loop.
                            indexNext(0, LibraryIndexCreationResult.Success);

                            // Wait for the callback to call waitHandle.Set().
                            Log.Info("Waiting for library indexing to finish.");
                            // This worker thread blocks until the chain signals that it is done,
                            // because the callbacks may run on other threads. The handle is
                            // disposed only after that.
                            waitHandle.WaitOne();
                        }
                    }
                }

                state.WaitWhilePaused();
            }
        }

        /// <summary>
        /// The method called when indexing finishes.
        /// </summary>
        /// <param name="state">Object containing whether the thread should be terminated or not.</param>
        /// <param name="result">The result of doing the indexing.</param>
        private void LibraryIndex_Done(IWorkState state, LibraryIndexCreationResult result)
        {
            // Only running out of disk space produces a message; any other non-success result ends
            // without one.
            if (result == LibraryIndexCreationResult.OutOfDiskSpace)
            {
                LibraryIndexDone_ShowLowStorageMessage();
            }
        }

        /// <summary>
        /// Update status flags to indicate we aren't indexing anything anymore, and let the
        /// main thread try and exit again.
        /// </summary>
        private void DoneUpdatingResourceManagerClients()
        {
            lock (m_objDataLock)
            {
                m_bIndexing = false;
            }

            // Every finished index run tries to exit, so the process ends once downloads are also
            // finished.
            ExitApplicationIfFinished();
        }

        /// <summary>
        /// Returns true if we're sitting around waiting for Discovery to find an updated resource for
        /// us.
        /// </summary>
        private bool IsWaitingToDiscoverResources()
        {
            bool fWaiting;

            lock (m_objDataLock)
            {
                // "Waiting to discover" means all work is finished and resource updates are ready,
                // but no application update is pending.
                fWaiting = this.UnsafeIsFinished() && m_bDownloadedResourcesReady && !m_bApplicationUpdateReady;
            }

            return fWaiting;
        }

        /// <summary>
        /// Check to see if it's ok for the application to exit.  If so, wrap up and
        /// close the app.
        /// </summary>
        public void ExitApplicationIfFinished()
        {
            bool fIsFinished;

            lock (m_objDataLock)
            {
                fIsFinished = this.ExitApplicationIfFinished_ShouldExit();
            }

            if (fIsFinished)
            {
                // All done and safe to exit.
                Log.Info("All background tasks have completed; exiting application.");
                this.ExitApplicationIfFinished_Done();
            }
        }
        /// <summary>
        /// Returns true if Indexer is finished and can exit the application.
        /// </summary>
        /// <remarks>
        /// You should lock m_objDataLock around this function, since it inspects our variables.
        /// </remarks>
        protected bool UnsafeIsFinished()
        {
            // The process may exit only once discovery has started or download-only mode is on,
            // the first download pass has been made, and neither downloading nor indexing is
            // active.
            if ((m_bInitializedDiscovery || m_bInDownloadOnlyMode)
                && m_bInitializedDownloading && !m_bDownloading && !m_bIndexing)
            {
                // While a message is on screen the process stays running.
                if (!IsDisplayingMessage())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if there is an update ready and we're not currently downloading.
        /// </summary>
        protected bool IsUpdateReady()
        {
            bool fIsUpdateReady;

            lock (m_objDataLock)
            {
                // An update counts as ready only while nothing is downloading.
                fIsUpdateReady = (m_bApplicationUpdateReady || m_bDownloadedResourcesReady) && !m_bDownloading;
            }

            return fIsUpdateReady;
        }

        /// <summary>
        /// This is the general interface to set the notification icon tool tip we use while
        /// preparing the library.
        /// </summary>
        /// <param name="nStage">The current stage of the process.</param>
        protected void SetPreparingNotificationIconToolTip(int nStage)
        {
            this.SetPreparingNotificationIconToolTipCore(nStage);
        }

        /// <summary>
        /// Finalizes download updates.
        /// </summary>
        /// <remarks>
        /// Finds application updates in progress which are not newer than the running application,
        /// deletes their download folders, marks them as installed and removes their download jobs.
        /// </remarks>
        protected void FinalizeApplicationUpdates()
        {
            Version verApplication = Assembly.GetExecutingAssembly().GetName().Version;
            UpdateManager updateManager = m_services.UpdateManager;
            DownloadManager downloadManager = m_services.DownloadManager;

            foreach (DownloadableUpdate update in updateManager.GetInProgressUpdates().Where(u => u.Type == DownloadableUpdateType.Application).ToList())
            {
                // The Version constructor throws if SourceVersion is not a valid version string.
                Version verUpdate = new Version(update.SourceVersion);
                Log.Debug("Comparing update {0} to current version {1}", verUpdate, verApplication);
                // Application updates at or below the running version are treated as already
                // installed, and their downloads are cleaned up.
                if (verUpdate <= verApplication)
                {
                    string strDownloadFolder = updateManager.GetDownloadFolder(update);
                    Log.Debug("Deleting old update download folder: {0}.", strDownloadFolder);
                    if (!DirectoryUtility.TryDelete(strDownloadFolder))
                    {
                        Log.Error("Couldn't delete '{0}'.", strDownloadFolder);
                    }

                    ChangeUpdateStatus(update, DownloadableUpdateStatus.Installed);
                    FinalizeApplicationUpdates_RemoveJob(update, updateManager, downloadManager);
                }
            }

            FinalizeApplicationUpdates_UpdateRegistry(verApplication);
        }

        /// <summary>
        /// Checks all downloading jobs; if any have finished, they are removed and the update is moved
        /// from the Downloading state to the WaitingToInstall state.  If the job had failed, the update is marked as failed.
        /// </summary>
        private void CheckDownloadingUpdates()
        {
            DownloadManager downloadManager = m_services.DownloadManager;
            long nDownloadingBytes = 0;
            // The list is copied because ChangeUpdateStatus removes items from the live
            // Downloading list while it is being walked.
            List<DownloadableUpdate> listDownloadingUpdates =
                new List<DownloadableUpdate>(m_dictStatusToUpdate[DownloadableUpdateStatus.Downloading]);
            foreach (DownloadableUpdate update in listDownloadingUpdates)
            {
                // If the download job is gone, there is an error, or we are done, we remove the
                // download job, update our flags, etc.
                DownloadJob job = m_services.UpdateManager.GetDownloadJob(downloadManager, update);
                bool bFailed = false;
                if (job != null)
                {
                    DownloadStatus status = job.GetStatus();
                    // Unknown is handled the same way as Failed: the job and its folder are
                    // removed and the update is marked failed.
                    if (status == DownloadStatus.Failed || status == DownloadStatus.Unknown)
                    {
                        Log.Warn("The download job '{0}' for update '{1}', downloading to '{2}' has status '{3}'; removing the job.",
                            job.Name, update.Title, job.DownloadFolder, status);

                        RemoveAndDeleteJob(downloadManager, job);
                        RecordDownloadStatistic(status, update.Type);
                        bFailed = true;
                    }
                    else if (status == DownloadStatus.Finished)
                    {
                        Log.Info("The download job '{0}' for update '{1}', downloading to '{2}' has finished.",
                            job.Name, update.Title, job.DownloadFolder);

                        this.ChangeUpdateStatus(update, DownloadableUpdateStatus.WaitingToInstall);

                        // Finished bytes move from the running count into the downloaded total, so
                        // the percentage keeps counting them after the job is gone.
                        m_nDownloadedBytes += update.Size;
                        if (update.Type == DownloadableUpdateType.Application)
                        {
                            ProcessFinishedApplicationUpdate(update);
                        }
                        else if (update.Type == DownloadableUpdateType.ResourceNew ||
                            update.Type == DownloadableUpdateType.ResourceExisting ||
                            update.Type == DownloadableUpdateType.ResourceExistingPatch)
                        {
                            this.ProcessFinishedResourceUpdate(update);
                        }
                        else
                        {
                            // Update types other than the handled ones stop the download thread
                            // here.
                            throw new InvalidOperationException(StringUtility.FormatInvariant("update.Type value ({0}) is not supported.", update.Type));
                        }
                    }
                    else
                    {
                        DownloadProgress progress = job.GetProgress();
                        // A missing byte count is treated as zero.
                        nDownloadingBytes += progress.DownloadedBytes.GetValueOrDefault();
                    }
                }
                else
                {
                    Log.Error("Couldn't find download job for update '{0}'; assuming it failed.", update.Title);
                    bFailed = true;
                }

                if (bFailed)
                {
                    this.SetUpdateAsFailed(update);
                }
            }

            // Keep track of the progressive download progress.
            if (listDownloadingUpdates.Any())
            {
                ReportDownloadProgress(nDownloadingBytes);
            }
        }

        /// <summary>
        /// Marks update as failed.
        /// </summary>
        /// <param name="update">Update to modify.</param>
        private void SetUpdateAsFailed(DownloadableUpdate update)
        {
            this.ChangeUpdateStatus(update, DownloadableUpdateStatus.Failed);
            // Failed updates count as downloaded so that the percentage can still reach 100.
            m_nDownloadedBytes += update.Size;
        }

        /// <summary>
        /// Change the status of the given update, and move it to the correct list in m_dictStatusToUpdate.
        /// </summary>
        /// <param name="update">The update whose status changes.</param>
        /// <param name="newStatus">The new status of the update.</param>
        protected void ChangeUpdateStatus(DownloadableUpdate update, DownloadableUpdateStatus newStatus)
        {
            // This records whether the update already counted toward the total bytes (Downloading
            // or Queued) before the change.
            bool bWasState = update.Status == DownloadableUpdateStatus.Downloading || update.Status == DownloadableUpdateStatus.Queued;

            // The update is removed from its old status list first, so it is never listed under
            // two statuses.
            if (!m_dictStatusToUpdate[update.Status].Remove(update))
            {
                Log.Warn("Update '{0}' wasn't found in list for status {1}.", update.Title, update.Status);
            }

            if (newStatus == DownloadableUpdateStatus.Installed)
            {
                update.SetIsInstalled();
            }
            else if (!update.TrySetStatus(newStatus))
            {
                Log.Warn("Couldn't change status of update '{0}' to {1}; current status is {2}.",
                    update.Title, newStatus, update.Status);
            }

            // The update is re-listed only if the new status actually took effect.
            if (update.Status == newStatus)
            {
                m_dictStatusToUpdate[update.Status].Add(update);

                bool bIsState = update.Status == DownloadableUpdateStatus.Downloading || update.Status == DownloadableUpdateStatus.Queued;
                // Bytes are added only when an update moves into Downloading or Queued from
                // another status. Moving from Queued to Downloading does not count its size twice.
                if (!bWasState) // Previously not downloading
                {
                    if (bIsState) // Started downloading
                    {
                        lock (m_objDataLock)
                        {
                            m_nTotalBytes += update.Size;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes a download job from the download manager and then deletes the actual downloaded content.
        /// </summary>
        /// <param name="downloadManager">The downloader that should remove the job.</param>
        /// <param name="job">The job to remove.</param>
        private static void RemoveAndDeleteJob(DownloadManager downloadManager, DownloadJob job)
        {
            downloadManager.RemoveJob(job);
            if (!DirectoryUtility.TryDelete(job.DownloadFolder))
            {
                Log.Warn("The download folder '{0}' could not be deleted.", job.DownloadFolder);
            }
        }

        /// <summary>
        /// Cancels all currently downloading jobs.
        /// </summary>
        private void CancelDownloads()
        {
            lock (m_objDataLock)
            {
                // The flag is consumed here, so one cancel request runs only once.
                if (!m_bCancelDownloads)
                {
                    return;
                }

                m_bCancelDownloads = false;
            }

            DownloadManager downloadManager = m_services.DownloadManager;

            List<DownloadableUpdate> listDownloadingUpdates =
                new List<DownloadableUpdate>(m_dictStatusToUpdate[DownloadableUpdateStatus.Downloading]);
            Log.Info("Canceling {0} downloading updates.", listDownloadingUpdates.Count);

            // The notification is skipped when there are only queued updates.
            if (listDownloadingUpdates.Count != 0)
            {
                // Only show the message if we actually are canceling something.
                this.CancelDownloads_ShowCanceledNotification();
            }

            foreach (DownloadableUpdate update in listDownloadingUpdates)
            {
                DownloadJob job = m_services.UpdateManager.GetDownloadJob(downloadManager, update);
                if (job != null)
                {
                    Log.Info("Removing download job {0}.", job.Name);
                    RemoveAndDeleteJob(downloadManager, job);
                }

                // Cancelled updates return to Available, so a later pass can queue them again.
                this.ChangeUpdateStatus(update, DownloadableUpdateStatus.Available);
            }

            List<DownloadableUpdate> listQueuedUpdates =
                new List<DownloadableUpdate>(m_dictStatusToUpdate[DownloadableUpdateStatus.Queued]);

            Log.Info("Canceling {0} queued updates.", listQueuedUpdates.Count);

            foreach (DownloadableUpdate update in listQueuedUpdates)
            {
                this.ChangeUpdateStatus(update, DownloadableUpdateStatus.Available);
            }

            // The counters are reset because every tracked download has just been cancelled.
            lock (m_objDataLock)
            {
                m_nDownloadedBytes = 0;
                m_nTotalBytes = 0;
                this.DownloadInProgress = false;
            }
        }

        /// <summary>
        /// Starts any necessary new downloads based on the capacity in the DownloadManager.
        /// </summary>
        private void StartNewDownloadJobs()
        {
            // These are the live lists, and ChangeUpdateStatus and SetUpdateAsFailed shrink the
            // queued one. Every branch below removes the update from the Queued list, which is
            // what lets the loop end.
            List<DownloadableUpdate> listDownloadingUpdates = m_dictStatusToUpdate[DownloadableUpdateStatus.Downloading];
            List<DownloadableUpdate> listQueuedUpdates = m_dictStatusToUpdate[DownloadableUpdateStatus.Queued];

            // At most four downloads run at once.
            while (listDownloadingUpdates.Count < c_nMaxDownloads && listQueuedUpdates.Count > 0)
            {
                Log.Info("There are {0} updates downloading (out of a maximum of {1}); starting a new job (from {2} queued updates).",
                    listDownloadingUpdates.Count, c_nMaxDownloads, listQueuedUpdates.Count);

                DownloadManager downloadManager = m_services.DownloadManager;

                // Take the last queued update.
                DownloadableUpdate update = listQueuedUpdates.Last();
                // The status is refreshed because it may have changed outside this process since
                // the update was queued.
                update.RefreshStatus();
                if (update.Status == DownloadableUpdateStatus.Queued)
                {
                    // At least 1 GB must remain free after the download. For example, with 1.5 GB
                    // free, a 600 MB update would leave 0.9 GB, so it is marked failed.
                    if (DirectoryUtility.GetAvailableFreeSpace(m_services.UpdateManager.GetDownloadFolder(update)) - (long)update.Size <
                        c_nMinimumFreeDiskSpace)
                    {
                        Log.Warn("Insufficient disk space; will not download '{0}' ({1:n0} bytes).", update.Title, update.Size);
                        this.SetUpdateAsFailed(update);
                        // The low-storage message is shown at most once for the life of this
                        // process, even if several updates fail.
                        if (!m_bDownloadingFailedMessageShown)
                        {
                            m_bDownloadingFailedMessageShown = true;
                            this.StartNewDownloadJobs_ShowLowStorageMessage();
                        }
                    }
                    else
                    {
                        DownloadJob downloadJob = m_services.UpdateManager.CreateDownloadJob(downloadManager, update);
                        if (!downloadManager.StartJob(downloadJob))
                        {
                            Log.Warn("Couldn't start new download job '{0}'.", downloadJob.Name);
                            SetUpdateAsFailed(update);
                        }
                        else
                        {
                            this.ChangeUpdateStatus(update, DownloadableUpdateStatus.Downloading);
                        }
                    }
                }
                else
                {
                    Log.Warn("Expected the status of '{0}' to be Queued, but it was {1}.",
                        update.Title, update.Status);

                    // Updates that are no longer Queued count as done, and are moved to the list
                    // for their real status.
                    m_nDownloadedBytes += update.Size;
                    m_dictStatusToUpdate[DownloadableUpdateStatus.Queued].Remove(update);
                    m_dictStatusToUpdate[update.Status].Add(update);
                }
            }
        }

        /// <summary>
        /// Called when an application update is finished downloading.
        /// </summary>
        /// <param name="update">The finished application update.</param>
        protected void ProcessFinishedApplicationUpdate(DownloadableUpdate update)
        {
            Verify.IsNotNull(update);
            Verify.IsTrue(update.Status == DownloadableUpdateStatus.WaitingToInstall);
            Verify.IsTrue(update.Type == DownloadableUpdateType.Application);
            UpdateManager updateManager = m_services.UpdateManager;
            DownloadManager downloadManager = m_services.DownloadManager;
            Verify.IsNotNull(updateManager);
            Verify.IsNotNull(downloadManager);
            DownloadJob job = updateManager.GetDownloadJob(downloadManager, update);
            Log.Debug("ProcessFinishedApplicationUpdate. job name is {0}, status is {1}", job.Name, job.GetStatus());
            Verify.IsNotNull(job);
            Verify.IsTrue(job.GetStatus() == DownloadStatus.Finished);
            Version verApplicationUpdate = new Version(update.SourceVersion);
            Log.Info("An update to version {0} has finished downloading; showing tip.", verApplicationUpdate);
            
            string strDownloadFolder = job.DownloadFolder;
            this.ProcessFinishedApplicationUpdate_RemoveJob(job, downloadManager);

            m_strApplicationUpdateInstallerPath = this.ProcessFinishedApplicationUpdate_GetInstallerPath(strDownloadFolder);
            // An empty installer path means the update is not announced and is not marked ready.
            if (m_strApplicationUpdateInstallerPath.Length > 0)
            {
                this.ProcessFinishedApplicationUpdate_PersistInstallerPath(verApplicationUpdate, m_strApplicationUpdateInstallerPath);

                lock (m_objDataLock)
                {
                    m_bApplicationUpdateReady = true;
                }

                this.ProcessFinishedApplicationUpdate_ShowApplicationUpdateNotification();
            }
        }

        /// <summary>
        /// Called when a resource update is finished downloading.
        /// </summary>
        /// <param name="update">The finished resource update.</param>
        private void ProcessFinishedResourceUpdate(DownloadableUpdate update)
        {
            Verify.IsNotNull(update);
            Verify.IsTrue(update.Type == DownloadableUpdateType.ResourceNew ||
                update.Type == DownloadableUpdateType.ResourceExisting ||
                update.Type == DownloadableUpdateType.ResourceExistingPatch);
            UpdateManager updateManager = m_services.UpdateManager;
            DownloadManager downloadManager = m_services.DownloadManager;
            DownloadJob job = updateManager.GetDownloadJob(downloadManager, update);
            if (update.Status == DownloadableUpdateStatus.WaitingToInstall)
            {
                if (job != null)
                {
                    if (job.GetStatus() != DownloadStatus.Finished)
                    {
                        Log.Error("Error processing finished resource update: Expected status Finished but recieved status: {0}", job.GetStatus());
                    }

                    string strDownloadedResourcePath = GetDownloadedResourceFolder(update);
                    // CreateDirectory does nothing if the folder already exists.
                    Directory.CreateDirectory(strDownloadedResourcePath);

                    if (update.Type == DownloadableUpdateType.ResourceExistingPatch)
                    {
                        ProcessFinishedResourcePatch(update, m_services.LicenseManager, m_services.ResourceManager, job, strDownloadedResourcePath);
                    }
                    else
                    {
                        RecordDownloadStatistic(DownloadStatus.Finished, update.Type);
                        ProcessFinishedResource(job, strDownloadedResourcePath);
                    }

                    // The job and its folder are removed after the files have been moved out.
                    RemoveAndDeleteJob(m_services.DownloadManager, job);

                    Log.Info("Setting Require Discovery.");
                    // Requiring discovery makes the next discovery pick up the moved files.
                    m_services.ResourceManager.RequireDiscovery();

                    bool bApplicationUpdateReady;
                    lock (m_objDataLock)
                    {
                        m_bDownloadedResourcesReady = true;
                        bApplicationUpdateReady = m_bApplicationUpdateReady;
                    }

                    // A pending application update keeps its own tooltip and is not replaced by
                    // the resource one.
                    if (!bApplicationUpdateReady)
                    {
                        SetUpdateReadyNotificationIconToolTip();
                    }
                }
            }
            else
            {
                Log.Warn("Download finished for update '{0}' but its status is {1}.",
                    update.Source, update.Status);

                if (job != null)
                {
                    RemoveAndDeleteJob(downloadManager, job);
                }
            }
        }

        /// <summary>
        /// Copy the given update to the given downloaded resources folder.
        /// </summary>
        /// <param name="job">The download job.</param>
        /// <param name="downloadedResourceFolderPath">The path to the download folder.</param>
        private static void ProcessFinishedResource(DownloadJob job, string downloadedResourceFolderPath)
        {
            // Move the resource to the appropriate folder.
            string downloadFolder = job.DownloadFolder;
            foreach (string resourcePath in Directory.GetFiles(downloadFolder))
            {
                MoveResourceFile(downloadedResourceFolderPath, resourcePath);
            }
        }

        /// <summary>
        /// Promote or patch the downloaded resource patch.
        /// </summary>
        /// <param name="update">The download update.</param>
        /// <param name="job">The download job.</param>
        /// <param name="downloadedResourceFolderPath">The path of the download folder.</param>
        private void ProcessFinishedResourcePatch(DownloadableUpdate update, LicenseManager licenseManager,
            ResourceManager resourceManager, DownloadJob job, string downloadedResourceFolderPath)
        {
            if (!this.TryApplyResourcePatch(update, licenseManager, resourceManager, job, downloadedResourceFolderPath))
            {
                // If we were unable to patch this resource, queue up the
                // new version of this resource for download instead.
                DownloadableUpdate fallbackUpdate = update.GetFallbackUpdate();
                // The fallback is registered first, so it is in the right list before its status
                // changes. Queuing it adds its size to the total unless it was already Queued or
                // Downloading.
                this.AddUpdate(fallbackUpdate);
                this.ChangeUpdateStatus(update, DownloadableUpdateStatus.Superseded);
                this.ChangeUpdateStatus(fallbackUpdate, DownloadableUpdateStatus.Queued);
            }
        }

        /// <summary>
        /// Patch a resource with a downloaded resource patch.
        /// </summary>
        /// <param name="update">The download update.</param>
        /// <param name="licenseManager">The resource license manager.</param>
        /// <param name="resourceManager">The resource manager.</param>
        /// <param name="job">The download job.</param>
        /// <param name="downloadedResourceFolderPath">The path of the download folder.</param>
        /// <returns>true if the resource is successfully patched; false otherwise.
        /// Moves the resource file to the appropriate folder.
        /// </returns>
        private bool TryApplyResourcePatch(DownloadableUpdate update, LicenseManager licenseManager,
            ResourceManager resourceManager, DownloadJob job, string downloadedResourceFolderPath)
        {
            string strResourcePath = resourceManager.GetResourceLocation(update.Source);
            // A missing or unknown resource file is treated as no resource. PatchResource then
            // receives null and builds the file from the patch alone.
            if (string.IsNullOrEmpty(strResourcePath) || !File.Exists(strResourcePath))
            {
                strResourcePath = null;
            }

            string[] download = Directory.GetFiles(job.DownloadFolder);
            // Exactly one file must be present in the download folder. Any other count is treated
            // as a patch failure, and the full update is used instead.
            if (download.Length != 1)
            {
                Log.Warn("Expected 1 downloaded file in '{0}'; found {1} files.", job.DownloadFolder, download.Length);
                return false;
            }

            string strPatchPath = download[0];

            string strCombinedPath;
            if (strResourcePath == null)
            {
                // When there is no existing resource, the output name comes from the patch file
                // name with its last seven characters removed.
                strCombinedPath = Path.GetFileName(strPatchPath);
                strCombinedPath = strCombinedPath.Substring(0, strCombinedPath.Length - 7);
            }
            else
            {
                strCombinedPath = Path.GetFileName(strResourcePath);
            }

            // The patched file is written inside the download folder, so it is removed along with
            // the job if the move does not happen.
            strCombinedPath = Path.Combine(job.DownloadFolder, strCombinedPath);

            bool bResourceExists = !(strResourcePath == null);

            using (LogUtility.TimedInfo(Log, "Patching {0} with {1}.",
                bResourceExists ? Path.GetFileName(strResourcePath) : "(empty)", strPatchPath))
            {
                if (ResourceUtility.PatchResource(licenseManager, strResourcePath, strPatchPath, strCombinedPath))
                {
                    FileUtility.TryDelete(strPatchPath);
                    MoveResourceFile(downloadedResourceFolderPath, strCombinedPath);
                    RecordDownloadPatchStatistic(bResourceExists, true);
                    return true;
                }
                else
                {
                    Log.Warn("Resource patching failed.");
                    RecordDownloadPatchStatistic(bResourceExists, false);
                    return false;
                }
            }
        }

        /// <summary>
        /// Move the resource file path to the specified folder, overwriting any resource with the same name
        /// already in that folder.
        /// </summary>
        /// <param name="downloadedResourceFolderPath">The path to the download folder.</param>
        /// <param name="resourcePath">The path to the resource.</param>
        private static void MoveResourceFile(string downloadedResourceFolderPath, string resourcePath)
        {
            string strDownloadedResourcePath = Path.Combine(downloadedResourceFolderPath, Path.GetFileName(resourcePath));

            Log.Info("Moving resource from '{0}' to '{1}'.", resourcePath, strDownloadedResourcePath);

            // Delete the existing resource file if it exists.
            if (FileUtility.TryDelete(strDownloadedResourcePath))
            {
                // File.Move fails when the target exists, so the old file is deleted first. If
                // deletion fails, the new file stays where it is.
                File.Move(resourcePath, strDownloadedResourcePath); // fails if destFileName is an existing file.
            }
            else
            {
                Log.Error("Couldn't move resource from '{0}' to '{1}'.", resourcePath, strDownloadedResourcePath);
            }
        }

        /// <summary>
        /// Processes updates that are in WaitingToInstall, to inspect
        /// the state of the resources and see if they are already at the newest version.
        /// </summary>
        private void ProcessResourceUpdatesToInstall()
        {
            // The list is copied because ChangeUpdateStatus changes the live WaitingToInstall
            // list.
            List<DownloadableUpdate> listWaitingToInstall = new List<DownloadableUpdate>(m_dictStatusToUpdate[DownloadableUpdateStatus.WaitingToInstall]);
            foreach (var update in listWaitingToInstall.Where(u =>
                u.Type == DownloadableUpdateType.ResourceNew ||
                u.Type == DownloadableUpdateType.ResourceExisting ||
                u.Type == DownloadableUpdateType.ResourceExistingPatch))
            {
                Log.Info("Checking resource ID '{0}' for update '{1}' to see if version '{2}' is available.",
                    update.Source, update.Title, update.SourceVersion);

                DownloadableUpdateStatus? newStatus = null;

                // If the resource has been hidden, mark it as installed unconditionally.
                if (m_services.ResourceManager.IsResourceHidden(update.Source))
                {
                    Log.Info("Resource '{0}' has been hidden; marking update as installed.", update.Title);
                    newStatus = DownloadableUpdateStatus.Installed;
                }
                else
                {
                    Resource resource;
                    using (m_services.ResourceManager.OpenResource(update.Source, out resource))
                    {
                        if (resource != null)
                        {
                            // This is an ordinal string comparison, not a numeric one: an
                            // installed version that sorts at or after the update's version counts
                            // as installed.
                            if (string.CompareOrdinal(resource.Version, update.SourceVersion) >= 0)
                            {
                                Log.Info("Marking resource update '{0}' as installed.", update.Title);
                                newStatus = DownloadableUpdateStatus.Installed;
                            }
                            else
                            {
                                Log.Info("Leaving resource update '{0}' as WaitingToInstall. Resource Version: {1}, Update SourceVersion: {2}",
                                         update.Title, resource.Version, update.SourceVersion);
                            }
                        }
                        else if (!Directory.Exists(this.GetDownloadedResourceFolder(update)))
                        {
                            Log.Warn("Resource update '{0}' is WaitingToInstall but resource could not be found at {1}.",
                                        update.Title, this.GetDownloadedResourceFolder(update));
                        }
                    }
                }

                // Updates that are left unchanged keep their download folders.
                if (newStatus != null)
                {
                    this.ChangeUpdateStatus(update, newStatus.Value);

                    // Delete the temp folder we used to put them in.
                    string strDownloadFolder = this.GetDownloadedResourceFolder(update);
                    if (!DirectoryUtility.TryDelete(strDownloadFolder))
                    {
                        Log.Error("Couldn't delete resource download folder '{0}'.", strDownloadFolder);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves the name of the downloaded resource folder.
        /// </summary>
        /// <returns>Folder path for resource download.</returns>
        private string GetDownloadedResourceFolder(DownloadableUpdate update)
        {
            Verify.IsTrue(update.Type == DownloadableUpdateType.ResourceNew ||
                          update.Type == DownloadableUpdateType.ResourceExisting ||
                          update.Type == DownloadableUpdateType.ResourceExistingPatch);

            string strResourceId = update.Source;
            // Characters that are not valid in file names are replaced with '_' so that any
            // resource ID can serve as a folder name. For example, on Windows "a:b" becomes "a_b".
            var sb = new StringBuilder(strResourceId);
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                sb.Replace(c, '_');
            }

            return Path.Combine(m_services.ResourceManager.GetDownloadedResourcesFolder().FullName, sb.ToString());
        }

        /// <summary>
        /// Saves statistics for the downloaded job.
        /// </summary>
        /// <param name="status">DownloadJob status.</param>
        /// <param name="type">The type of the update.</param>
        private void RecordDownloadStatistic(DownloadStatus status, DownloadableUpdateType type)
        {
            if (Lorvinix4ApplicationUtility.IsBetaVersion)
            {
                // Only Failed and Finished are counted, and only in beta builds.
                if (status == DownloadStatus.Failed || status == DownloadStatus.Finished)
                {
                    var downloadStatistics = m_services.LocalUserPreferences.OpenPreferences<DownloadStatisticsPreferences>();

                    if (status == DownloadStatus.Failed)
                    {
                        downloadStatistics.DownloadFailureCount += 1;
                    }
                    else if (type == DownloadableUpdateType.ResourceNew)
                    {
                        downloadStatistics.NewResourceDownloadSuccessCount += 1;
                    }
                    else if (type == DownloadableUpdateType.ResourceExisting)
                    {
                        downloadStatistics.ExistingResourceDownloadSuccessCount += 1;
                    }
                    else
                    {
                        // Only new and existing resources are recorded as successes. Any other
                        // type that arrives with Finished throws.
                        throw new InvalidOperationException(StringUtility.FormatInvariant("Unexpected combination: {0} {1}", status, type));
                    }

                    downloadStatistics.Commit();
                }
            }
        }

        /// <summary>
        /// Saves statistics for the patched job.
        /// </summary>
        /// <remarks>
        /// (Beta-only).
        /// </remarks>
        /// <param name="existingResource">true if we are updating an existing resource; false otherwise.</param>
        /// <param name="patchSuccess">true if we succeeded in patching the resource; false
        /// otherwise.</param>
        private void RecordDownloadPatchStatistic(bool existingResource, bool patchSuccess)
        {
            if (Lorvinix4ApplicationUtility.IsBetaVersion)
            {
                var downloadStatistics = m_services.LocalUserPreferences.OpenPreferences<DownloadStatisticsPreferences>();
                if (existingResource && patchSuccess)
                {
                    downloadStatistics.ExistingResourcePatchSuccessCount += 1;
                }
                else if (existingResource)
                {
                    downloadStatistics.ExistingResourcePatchFailureCount += 1;
                }
                else if (patchSuccess)
                {
                    downloadStatistics.NewResourcePatchSuccessCount += 1;
                }
                else
                {
                    downloadStatistics.NewResourcePatchFailureCount += 1;
                }

                downloadStatistics.Commit();
            }
        }

        /// <summary>
        /// Called to see if anything has been written to the command memory.
        /// </summary>
        private void ProcessCommands()
        {
            byte[] bytes;
            using (m_memoryCommand.Lock())
            {
                bytes = m_memoryCommand.GetBytes();
                // The memory is cleared while still locked, so every command is read once and a
                // writer cannot add to it in between.
                if (bytes.Length != 0)
                {
                    m_memoryCommand.SetBytes(new byte[0]);
                }
            }

            int index = 0;
            // Each command is a 4-byte Int32. For example, 9 bytes hold two commands plus a 1-byte
            // remainder, which is logged and dropped.
            while (index < bytes.Length)
            {
                if (bytes.Length - index < 4)
                {
                    Log.Warn("Received command of length {0}; ignoring.", bytes.Length - index);
                    return;
                }

                IndexerProcessCommand command = (IndexerProcessCommand)BitConverter.ToInt32(bytes, index);
                index += 4;

                Log.Info("Next command is {0}.", command);

                // An unknown value stops the processing, and the rest of the buffer is discarded,
                // since it was already cleared above.
                if (!IsValidCommand(command))
                {
                    Log.Warn("Unknown command ({0}); ignoring all remanining data.", command);
                    return;
                }

                this.ExecuteCommand(command);
            }
        }

        /// <summary>
        /// Returns true if the specified IndexerProcessCommand is valid, but doesn't check the
        /// context in which it is valid or not.
        /// </summary>
        /// <param name="command">The command to check.</param>
        private static bool IsValidCommand(IndexerProcessCommand command)
        {
            return command == IndexerProcessCommand.EnterDownloadOnlyMode ||
                command == IndexerProcessCommand.UpdateDownloadTime ||
                command == IndexerProcessCommand.IgnoreDownloadTime ||
                command == IndexerProcessCommand.StopPersonalBookIndexing ||
                command == IndexerProcessCommand.StartPersonalBookIndexing;
        }

        /// <summary>
        /// Executes the given command.
        /// </summary>
        /// <param name="command">The command to execute.</param>
        private void ExecuteCommand(IndexerProcessCommand command)
        {
            switch (command)
            {
                case IndexerProcessCommand.EnterDownloadOnlyMode:
                    this.SetDownloadOnlyMode();
                    break;
                case IndexerProcessCommand.UpdateDownloadTime:
                    this.UpdateDownloadTime();
                    break;
                case IndexerProcessCommand.IgnoreDownloadTime:
                    this.IgnoreDownloadTime();
                    break;
                case IndexerProcessCommand.StopPersonalBookIndexing:
                    this.StopPersonalBookIndexing();
                    break;
                case IndexerProcessCommand.StartPersonalBookIndexing:
                    this.StartPersonalBookIndexing();
                    break;
                default:
                    // This is reached only by values that IsValidCommand rejects. Both callers
                    // check that first.
                    throw new ArgumentException(StringUtility.FormatInvariant("Unknown command: {0}", command), "command");
            }
        }

        /// <summary>
        /// Switches Indexer to the sole purpose of downloading updates.
        /// </summary>
        private void SetDownloadOnlyMode()
        {
            Log.Info("Entering download-only mode.");

            bool fCancelDiscoveryEtc;
            lock (m_objDataLock)
            {
                fCancelDiscoveryEtc = m_bWaitingForDiscovery || m_bIndexing;
                // Marking downloading as active keeps UnsafeIsFinished false, so the process does
                // not exit while switching modes. The download thread later sets the real value.
                m_bDownloading = true;
            }

            // Cancelling happens outside the lock, because CancelIndexing takes the data lock
            // itself.
            if (fCancelDiscoveryEtc)
            {
                Log.Info("Discovery or indexing was running; canceling it.");
                this.CancelIndexing();
            }

            lock (m_objDataLock)
            {
                m_bInDownloadOnlyMode = true;
            }
        }

        /// <summary>
        /// Updates the time for downloading.
        /// </summary>
        /// <remarks>This can happen because the user updates the download time in preferences,
        /// which will cause the command to be sent and the update to happen.</remarks>
        private void UpdateDownloadTime()
        {
            Log.Info("Updating download time.");
            m_eventNotifyDownloadThread.Set();
        }

        /// <summary>
        /// Begins downloads of all remaining required items.
        /// </summary>
        private void IgnoreDownloadTime()
        {
            Log.Info("Ignoring download time.");
            lock (m_objDataLock)
            {
                m_bIgnoreDownloadTime = true;
                // Setting the event wakes the download thread, which sees the flag and stops
                // waiting for the window.
                m_eventNotifyDownloadThread.Set();
            }
        }

        /// <summary>
        /// Stop indexing of the documents for the current personal book file if it's in the
        /// middle of indexing.  If it's not in the middle of indexing, skip indexing fulltext
        /// of the documents for any personal book that it starts indexing.
        /// </summary>
        private void StopPersonalBookIndexing()
        {
            lock (m_objDataLock)
            {
                if (m_personalBookIndexingState != null)
                {
                    // Cancelling stops only the personal book build that is currently running. The
                    // flag below also stops any later ones.
                    m_personalBookIndexingState.Cancel();
                }
                    
                m_isPersonalBookIndexingProhibited = true;
            }
        }

        /// <summary>
        /// Stop skipping indexing of the documents for any personal books, and
        /// try to start the indexing thread again.
        /// </summary>
        private void StartPersonalBookIndexing()
        {
            lock (m_objDataLock)
            {
                m_isPersonalBookIndexingProhibited = false;
            }

            // TryStart is used because the index thread may already be running. The prohibition
            // flag is cleared first, so a new run builds the personal book index.
            m_threadIndex.TryStart(null);
        }

        /// <summary>
        /// Gets a value indicating whether Indexer should only be concerned with downloading
        /// updates, and not doing resource discovery, KeyLink analysis, library catalog generation, or indexing.
        /// </summary>
        private bool IsInDownloadOnlyMode()
        {
            bool bResult;
            lock (m_objDataLock)
            {
                bResult = m_bInDownloadOnlyMode;
            }
            return bResult;
        }

        #endregion Helper functions

        #region Protected properties

        /// <summary>
        /// Gets a value indicating whether or not to show the hidden UI commands.
        /// </summary>
        /// <remarks>
        /// For internal testing and debugging use only.
        /// </remarks>
        protected bool ShowHiddenUI
        {
            get
            {
                return m_bShowHiddenUI;
            }
        }

        /// <summary>
        /// The object that should be locked when the Indexer describes its
        /// internal data and subclasses need to coordinate.
        /// </summary>
        protected object DataLockObject
        {
            get { return m_objDataLock; }
        }

        /// <summary>
        /// Gets a value indicating whether or not we are currently indexing.
        /// </summary>
        protected bool Indexing
        {
            get { return m_bIndexing; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether an application update is ready or not.
        /// </summary>
        /// <remarks>
        /// You should lock DataLockObject before accessing this value.
        /// </remarks>
        protected bool ApplicationUpdateReady
        {
            get { return m_bApplicationUpdateReady; }
            set { m_bApplicationUpdateReady = value; }
        }
        /// <summary>
        /// Gets a value indicating whether resource updates are ready or not.
        /// </summary>
        protected bool DownloadedResourcesReady
        {
            get { return m_bDownloadedResourcesReady; }
        }

        /// <summary>
        /// Gets a value indicating whether we are waiting for discovery to finish or not.
        /// </summary>
        protected bool WaitingForDiscovery
        {
            get { return m_bWaitingForDiscovery; }
        }

        /// <summary>
        /// The DigitalLibraryServices object.
        /// </summary>
        protected IDigitalLibraryServices Services
        {
            get { return m_services; }
        }

        /// <summary>
        /// The WorkStateThreadOwner that indexes and discovers resources.
        /// </summary>
        protected WorkStateThreadOwner<IndexThreadData> ThreadIndex
        {
            get { return m_threadIndex; }
        }

        /// <summary>
        /// The IndexerProgressReporter for updating our status while indexing.
        /// </summary>
        protected IndexerProgressReporterBase ProgressReporter
        {
            get { return m_progressReporter; }
        }

        /// <summary>
        /// Gets or sets whether downloads are currently canceled.
        /// </summary>
        /// <remarks>
        /// The value can only be set to true.
        /// </remarks>
        public bool DownloadsCanceled
        {
            get { return m_bCancelDownloads; }
            set
            {
                // Only true is accepted. The flag goes back to false only in CancelDownloads, once
                // the cancel has been carried out.
                if (!value)
                {
                    throw new ArgumentException("value should only be true.");
                }

                lock (m_objDataLock)
                {
                    if (!m_bCancelDownloads)
                    {
                        m_bCancelDownloads = value;
                    }
                }
            }
        }

        /// <summary>
        /// The ID of the last logged-in user.
        /// </summary>
        protected string UserId
        {
            get { return m_strUserId; }
        }

        /// <summary>
        /// The set of updates we know about.
        /// </summary>
        protected HashSet<DownloadableUpdate> KnownUpdatesSet
        {
            get { return m_setKnownUpdates; }
            set { m_setKnownUpdates = value; }
        }

        /// <summary>
        /// Gets the dictionary that maps DownloadableUpdateStatus to a list of updates.
        /// </summary>
        protected Dictionary<DownloadableUpdateStatus, List<DownloadableUpdate>> StatusToUpdateDictionary
        {
            get { return m_dictStatusToUpdate; }
            set { m_dictStatusToUpdate = value; }
        }

        /// <summary>
        /// Gets the number of bytes to download.
        /// </summary>
        protected long TotalBytes
        {
            get { return m_nTotalBytes; }
        }

        /// <summary>
        /// Gets the synchronization context for the application.
        /// </summary>
        protected SynchronizationContext SynchronizationContext
        {
            get { return m_context; }
        }

        /// <summary>
        /// Gets the path to the pending Application installer.
        /// </summary>
        protected string ApplicationUpdateInstallerPath
        {
            get
            {
                return m_strApplicationUpdateInstallerPath;
            }
        }

        /// <summary>
        /// The userId to run the Indexer as, or null for the last user logged on.
        /// </summary>
        protected string CommandLineUserId
        {
            get { return m_strCommandLineUserId; }
            set { m_strCommandLineUserId = value; }
        }

        /// <summary>
        /// The name of the language version to run the Indexer as.
        /// </summary>
        protected string CommandLineLanguage
        {
            get { return m_strCommandLineLanguage; }
            set { m_strCommandLineLanguage = value; }
        }

        /// <summary>
        /// The commands sent on the command line, if any.
        /// </summary>
        protected ReadOnlyCollection<IndexerProcessCommand> CommandLineCommands
        {
            get { return m_listCommandLineCommands; }
            set { m_listCommandLineCommands = value; }
        }
        
        #endregion Protected properties
        #region Inner Classes

        /// <summary>
        /// The object we pass to the Download Monitor thread.
        /// </summary>
        private sealed class DownloadData
        {
        }

        /// <summary>
        /// The object we pass to the Update thread.
        /// </summary>
        protected sealed class IndexThreadData
        {
        }

        /// <summary>
        /// Information about an index, so we can index it.
        /// </summary>
        private sealed class IndexData
        {
            private readonly LibraryIndex m_index;
            private readonly string m_name;

            /// <summary>
            /// Initializes a new instance of the IndexData class.
            /// </summary>
            /// <param name="index">The LibraryIndex.</param>
            /// <param name="name">The name of the index; used when logging the status of the indexer.</param>
            public IndexData(LibraryIndex index, string name)
            {
                m_index = index;
                m_name = name;
            }

            /// <summary>
            /// Gets the LibraryIndex we are indexing.
            /// </summary>
            public LibraryIndex Index
            {
                get { return m_index; }
            }

            /// <summary>
            /// Gets the name of the index; used when logging the status of the indexer.
            /// </summary>
            public string Name
            {
                get { return m_name; }
            }

            /// <summary>
            /// Gets or sets a value indicating whether the index should be indexed or not.
            /// </summary>
            public bool ShouldIndex { get; set; }

            /// <summary>
            /// Gets or sets an indexer progress value for the indexing.
            /// </summary>
            public IIndexerProgress IndexerProgress { get; set; }
        }

        #endregion Inner Classes
    }
}
