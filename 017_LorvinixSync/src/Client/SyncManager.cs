/*
 * Runs each registered sync client in turn on one background thread, using two timers to decide
 * when: a one-shot soon timer set by client upload and download requests, retries and repairs, and
 * a repeating download interval. Callers add clients, then call Start. Stop ends the thread after
 * its current round, while Dispose cancels it and waits for it to finish. Requests that arrive
 * before a round are merged into one purpose for that round. The timers, state and purpose are
 * shared with the thread under m_lock, and Monitor.Pulse on it wakes the thread to recheck its
 * wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Sytato.Utility;
using Sytato.Utility.Logging;
using Sytato.Utility.Net;
using Sytato.Utility.Threading;

namespace Lorvinix.Sync.Client
{
    public sealed class SyncManager : DisposableService
    {
        /// <summary>
        /// Only the lock, collections and defaults are set here; the per-client counters, the
        /// completion event and the thread are built in Start from the clients added by then.
        /// </summary>
        public SyncManager()
        {
            m_clients = new List<SyncClient>();
            m_failedClients = new HashSet<SyncClient>();
            m_lock = new object();
            m_syncDownloadInterval = DefaultSyncDownloadInterval;
            m_syncUploadDelay = DefaultSyncUploadDelay;
            m_webExceptionRetryDelay = DefaultWebConnectRetryDelay;
            m_webExceptionRetryAttempts = DefaultWebExceptionRetryAttempts;
            // A client sync taking longer than this is logged at info level.
            m_syncTimeReportingThreshold = TimeSpan.FromSeconds(5);
        }

        /// <summary>
        /// Delay before the retry round that is scheduled after a retryable connection failure.
        /// </summary>
        public TimeSpan WebConnectRetryDelay
        {
            get
            {
                lock (m_lock)
                    return m_webExceptionRetryDelay;
            }
            set
            {
                lock (m_lock)
                    m_webExceptionRetryDelay = value;
            }
        }

        /// <summary>
        /// Number of consecutive connection failures a client may have, counted since its last sync
        /// that got through, before they stop being retried. With 10, failures one to ten each
        /// schedule a retry and the eleventh does not.
        /// </summary>
        public int WebExceptionRetryAttempts
        {
            get
            {
                lock (m_lock)
                {
                    return m_webExceptionRetryAttempts;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_webExceptionRetryAttempts = value;
                }
            }
        }

        public TimeSpan? SyncDownloadInterval
        {
            get { lock (m_lock) return m_syncDownloadInterval; }
            // Replaces the interval timer so the new period starts now, or removes it when null so
            // periodic downloads stop; the pulse wakes the sync thread so it recomputes its wait
            // instead of sleeping on the old timeout.
            set { lock (m_lock) { m_syncDownloadInterval = value; m_syncIntervalTimeoutTimer = m_syncDownloadInterval.HasValue ? new TimeoutTimer(m_syncDownloadInterval.Value) : null; Monitor.Pulse(m_lock); } }
        }

        public TimeSpan SyncUploadDelay
        {
            get { lock (m_lock) return m_syncUploadDelay; }
            // Used for upload requests from clients that give no delay of their own.
            set { lock (m_lock) m_syncUploadDelay = value; }
        }

        public SyncManagerState State
        {
            get { lock (m_lock) return m_state; }
        }

        /// <summary>
        /// Allowed only while Inactive, because once started the sync thread iterates m_clients
        /// without locking.
        /// </summary>
        public void AddClient(SyncClient client)
        {
            if (m_state != SyncManagerState.Inactive)
                throw new InvalidOperationException("Clients must be added before starting.");
            Log.Info("Adding sync client: {0}", client);
            m_clients.Add(client);
            // Each client's requests reach the handlers below, which schedule the next round
            // through SyncSoon.
            client.SyncUploadRequested += ClientOnSyncUploadRequested;
            client.SyncDownloadRequested += ClientOnSyncDownloadRequested;
        }

        /// <summary>
        /// Works only once, since nothing in this class returns the state to Inactive. The
        /// per-client counters are built from the clients registered now.
        /// </summary>
        public void Start()
        {
            if (m_state != SyncManagerState.Inactive)
                throw new InvalidOperationException("Sync manager must be inactive before starting.");

            m_state = SyncManagerState.Idle;
            RaiseStateChanged();

            Log.Info("Starting sync manager thread.");
            m_workState = new OurWorkState();
            m_clientToNumberOfTrysWithWebConnectErrors = m_clients.ToDictionary(x => x, x => 0);
            m_serviceUnavailableClients = m_clients.ToDictionary(x => x, x => false);
            m_threadCompleted = new ManualResetEvent(false);
            // The first periodic download is due one interval after starting, not at once.
            m_syncIntervalTimeoutTimer = m_syncDownloadInterval.HasValue ? new TimeoutTimer(m_syncDownloadInterval.Value) : null;
            m_thread = new Thread(SyncManagerThread) { Name = GetType().Name };
            m_thread.Start();
        }

        /// <summary>
        /// A zero delay makes the soon timer time out at once, so the thread syncs as soon as it is
        /// free.
        /// </summary>
        public void SyncNow(SyncPurpose purpose)
        {
            this.SyncSoon(TimeSpan.Zero, purpose);
        }

        /// <summary>
        /// Only wakes the thread. A round already under way runs to its end, and then the thread
        /// sees the flag and exits, setting State to Stopped.
        /// </summary>
        public void Stop()
        {
            Log.Info("Stopping sync manager.");

            lock (m_lock)
            {
                m_isStopped = true;
                Monitor.Pulse(m_lock);
            }
        }

        /// <summary>
        /// Takes effect on the next round, whatever triggers it, because this neither sets a timer
        /// nor wakes the thread. That round runs as Refresh, since merging with Refresh always
        /// gives Refresh, and it checks each client for mismatches.
        /// </summary>
        public void DetectMismatchesOnNextSync(SyncMismatchBehavior mismatchBehavior)
        {
            lock (m_lock)
            {
                m_mismatchBehavior = mismatchBehavior;
                m_purpose = SyncPurpose.Refresh;
            }
        }

        /// <summary>
        /// If the thread was started, this cancels first so that client syncs and the loop stop,
        /// then pulses so a waiting thread wakes to see the cancel, and then blocks until the
        /// thread sets the completion event. Handlers are detached only after the thread has
        /// finished.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (m_threadCompleted != null)
                    {
                        Log.Info("Dispose: Cancelling sync manager thread.");
                        m_workState.Cancel();
                        lock (m_lock)
                            Monitor.Pulse(m_lock);
                        Log.Info("Dispose: Waiting for sync manager thread to terminate.");
                        m_threadCompleted.WaitOne();
                        DisposableUtility.Dispose(ref m_threadCompleted);
                    }

                    foreach (SyncClient client in m_clients)
                    {
                        client.SyncUploadRequested -= ClientOnSyncUploadRequested;
                        client.SyncDownloadRequested -= ClientOnSyncDownloadRequested;
                    }

                    m_clients.Clear();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public event EventHandler<GenericEventArgs<SyncManagerState>> StateChanged;
        public event EventHandler<GenericEventArgs<Exception>> ExceptionHandled;

        /// <summary>
        /// Requests that arrive before Start are ignored, because the completion event is created
        /// there. An Idle or Error manager becomes Pending, and the new purpose is merged into any
        /// purpose still pending. The timer restarts unless it has already timed out: a timer with
        /// 6 s left, hit by a request with a 10 s delay, now waits 10 s, while a timer that has
        /// already timed out is kept so its due round isn't postponed.
        /// </summary>
        private void SyncSoon(TimeSpan timeSpan, SyncPurpose purpose)
        {
            if (m_threadCompleted != null)
            {
                Log.Debug("SyncSoon: {0}", timeSpan);

                bool raiseStateChanged = false;
                lock (m_lock)
                {
                    if (m_state == SyncManagerState.Idle || m_state == SyncManagerState.Error)
                    {
                        m_state = SyncManagerState.Pending;
                        raiseStateChanged = true;
                    }
                    m_purpose = !m_purpose.HasValue ? purpose : SyncPurposeUtility.Merge(m_purpose.Value, purpose);
                    if (m_syncSoonTimeoutTimer == null || !m_syncSoonTimeoutTimer.TimedOut)
                        m_syncSoonTimeoutTimer = new TimeoutTimer(timeSpan);
                    Monitor.Pulse(m_lock);
                }

                // Raised after the lock is released, so handlers run without holding m_lock.
                if (raiseStateChanged)
                    RaiseStateChanged();
            }
        }

        private void ClientOnSyncUploadRequested(object sender, EventArgs e)
        {
            // A client's own upload delay wins, and null falls back to the manager's delay (10 s
            // by default). Repeated uploads within the delay keep restarting it, so a burst of
            // uploads becomes one round.
            SyncSoon(((SyncClient)sender).SyncUploadDelay ?? SyncUploadDelay, SyncPurpose.Upload);
        }

        private void ClientOnSyncDownloadRequested(object sender, EventArgs e)
        {
            // Downloads are requested with no delay.
            SyncNow(SyncPurpose.Download);
        }

        /// <summary>
        /// Each pass waits for a reason to sync, takes the pending purpose and mismatch setting
        /// under the lock, syncs the clients outside the lock, and then sets the resulting state.
        /// The loop ends on Stop or on cancellation.
        /// </summary>
        private void SyncManagerThread()
        {
            Log.Info("Sync manager thread started.");
            while (!m_workState.Canceled)
            {
                SyncPurpose purpose;
                SyncMismatchBehavior? mismatchBehavior;
                lock (m_lock)
                {
                    // Sleeps until the manager is stopped or cancelled, or until either timer
                    // times out; any Pulse ends a wait early so the conditions and timeout are
                    // checked again.
                    while (!m_isStopped && !m_workState.Canceled && (m_syncSoonTimeoutTimer == null || !m_syncSoonTimeoutTimer.TimedOut) && (m_syncIntervalTimeoutTimer == null || !m_syncIntervalTimeoutTimer.TimedOut))
                    {
                        // Waits for whichever timer ends first: 120000 ms left on the interval and
                        // 10000 on the soon timer gives 10000, and a missing timer counts as
                        // Int32.MaxValue.
                        int timeout = Math.Min(m_syncIntervalTimeoutTimer == null ? Int32.MaxValue : m_syncIntervalTimeoutTimer.RemainingMilliseconds, m_syncSoonTimeoutTimer == null ? Int32.MaxValue : m_syncSoonTimeoutTimer.RemainingMilliseconds);
                        Monitor.Wait(m_lock, timeout);
                    }
                    if (m_isStopped || m_workState.Canceled)
                        break;

                    // Clearing the soon timer lets requests made during this round create a new
                    // one, which marks a further round as due.
                    m_syncSoonTimeoutTimer = null;
                    m_state = SyncManagerState.Syncing;
                    mismatchBehavior = m_mismatchBehavior;
                    m_mismatchBehavior = null;

                    // An interval due within a second is folded into this round as a Download
                    // instead of starting another round right after. E.g. a pending Upload with
                    // 500 ms left on the interval becomes Upload merged with Download, which is
                    // Normal. Clearing the timer lets it be recreated once the round ends.
                    if (m_syncIntervalTimeoutTimer != null && m_syncIntervalTimeoutTimer.RemainingMilliseconds < 1000)
                    {
                        m_syncIntervalTimeoutTimer = null;
                        m_purpose = !m_purpose.HasValue ? SyncPurpose.Download : SyncPurposeUtility.Merge(m_purpose.Value, SyncPurpose.Download);
                    }

                    // Clearing m_purpose here keeps purposes requested during the round for the
                    // next one.
                    purpose = m_purpose ?? SyncPurpose.Normal;
                    m_purpose = null;
                }
                RaiseStateChanged();

                bool hadErrors = false;

                Dictionary<string, TimeSpan> syncTimes = new Dictionary<string, TimeSpan>();
                Log.Info("Requesting sync on all sync clients");
                
                // Clients run one after another in the order they were added, and a failure in one
                // is recorded without stopping the rest.
                foreach (SyncClient client in m_clients)
                {
                    // Clients recorded after a non-retryable WebException or an unexpected
                    // exception are skipped on every later round, since nothing in this class
                    // removes them, and they still count as errors for the round.
                    if (m_failedClients.Contains(client))
                    {
                        Log.Warn("Not syncing client due to previous fatal error: {0}", client);
                        hadErrors = true;
                    }
                    else
                    {
                        try
                        {
                            var clientResult = client.Sync(purpose, m_workState);
                            // Only a sync that got through clears the count of connection failures.
                            m_clientToNumberOfTrysWithWebConnectErrors[client] = 0;

                            if (clientResult.ElapsedTime != null)
                            {
                                LogTimedInfoIfPastTheshold(clientResult.ElapsedTime.Value, client);
                                // Keyed by ShortName for the summary line, so clients that share a
                                // short name keep only the last time.
                                syncTimes[client.ShortName] = clientResult.ElapsedTime.Value;
                            }

                            // Item-level errors leave the client in the rotation; they only make
                            // the round end in Error when no other round is pending.
                            if (clientResult.UploadErrorCount != 0 || clientResult.DownloadErrorCount != 0)
                            {
                                Log.Error("Sync client errors: {0} upload, {1} download", clientResult.UploadErrorCount, clientResult.DownloadErrorCount);
                                hadErrors = true;
                            }

                            // Runs only in the round that took the setting from
                            // DetectMismatchesOnNextSync, once per client after that client's
                            // sync.
                            if (mismatchBehavior != null)
                            {
                                SyncMismatchBehavior behavior = mismatchBehavior.Value;

                                using (LogUtility.TimedInfo(Log, "Detecting mismatches: {0}", behavior))
                                {
                                    if (client.DetectMismatches(m_workState, behavior, new MismatchReporter(client)))
                                    {
                                        // Client had mismatches.  If we are repairing, then sync again to see
                                        // if we can fix them.
                                        if (behavior == SyncMismatchBehavior.Repair)
                                            SyncNow(SyncPurpose.Refresh);
                                    }
                                }
                            }
                        }
                        catch (SyncClientException ex)
                        {
                            // Retried only when this wraps a WebServiceException that wraps a
                            // WebException with a retryable status and the client still has
                            // retries left. The client stays in the rotation either way.
                            bool shouldRetry = false;

                            var webServiceException = ex.InnerException as WebServiceException;
                            if (webServiceException != null)
                            {
                                var webException = webServiceException.InnerException as WebException;
                                if (webException != null)
                                {
                                    shouldRetry = this.ShouldRetrySyncForWebException(webException, client);
                                }
                            }

                            // A retry schedules a RetryErrors round after the retry delay and
                            // records no error for this round.
                            if (shouldRetry)
                            {
                                SyncSoon(m_webExceptionRetryDelay, SyncPurpose.RetryErrors);
                            }
                            else
                            {
                                hadErrors = true;

                                var exception = ex as ServiceUnavailableException;
                                
                                if (exception != null)
                                {
                                    this.m_serviceUnavailableClients[client] = true;
                                }
                                else
                                {
                                    this.m_serviceUnavailableClients[client] = false;
                                }

                                RaiseExceptionHandled(ex, client);
                            }
                        }
                        catch (WebException e)
                        {
                            // A bare WebException is retried the same way, but when its status
                            // isn't retryable or the retries are used up, the client is dropped
                            // from later rounds.
                            if (ShouldRetrySyncForWebException(e, client))
                            {
                                SyncSoon(m_webExceptionRetryDelay, SyncPurpose.RetryErrors);
                            }
                            else
                            {
                                m_failedClients.Add(client);
                                hadErrors = true;
                                RaiseExceptionHandled(e, client);
                            }
                        }
                        catch (Exception e)
                        {
                            // Don't catch critical exceptions
                            if (e is OutOfMemoryException || e is ThreadAbortException || e is StackOverflowException)
                                throw;

                            // Any other exception also drops the client from later rounds.
                            m_failedClients.Add(client);
                            hadErrors = true;
                            RaiseExceptionHandled(e, client);
                        }

                        this.m_serviceUnavailableClients[client] = false;

                        // A cancel from Dispose stops the round between clients, and the check
                        // below then ends the loop too.
                        if (m_workState.Canceled)
                            break;
                    }
                }

                // Only clients that reported an elapsed time appear in the summary.
                var timingsString = StringUtility.Join(syncTimes.Select(x => StringUtility.FormatInvariant("{0} : {1}", x.Key, TimeSpanUtility.FormatForLogging(x.Value))), ", ");
                Log.Info("Finished requesting sync on all sync clients. Summary of elapsed times: {0}", timingsString);

                if (m_workState.Canceled)
                    break;

                lock (m_lock)
                {
                    // A soon timer set during the round by upload requests, retries or a repair
                    // means another round is due, so the state is Pending even after errors;
                    // otherwise errors give Error, and a clean round gives Idle. The interval
                    // timer is rebuilt from the current interval only if this round used it, so
                    // the next periodic download falls one interval after this round ends.
                    m_state = m_syncSoonTimeoutTimer != null ? SyncManagerState.Pending : hadErrors ? SyncManagerState.Error : SyncManagerState.Idle;
                    if (m_syncIntervalTimeoutTimer == null)
                        m_syncIntervalTimeoutTimer = m_syncDownloadInterval.HasValue ? new TimeoutTimer(m_syncDownloadInterval.Value) : null;
                }
                RaiseStateChanged();
            }

            // Reached on Stop or cancellation. Setting the event afterwards releases Dispose,
            // which waits on it.
            lock (m_lock)
                m_state = SyncManagerState.Stopped;
            RaiseStateChanged();
            m_threadCompleted.Set();

            Log.Info("Sync manager thread terminated.");
        }

        /// <summary>
        /// Only the listed statuses count. Each such failure raises the client's count before it is
        /// compared with the allowed attempts, so the count keeps rising past the limit until a
        /// sync gets through and resets it.
        /// </summary>
        private bool ShouldRetrySyncForWebException(WebException e, SyncClient client)
        {
            if (WebExceptionStatusesToRetry.Contains(e.Status))
            {
                m_clientToNumberOfTrysWithWebConnectErrors[client] = m_clientToNumberOfTrysWithWebConnectErrors[client] + 1;
                if (m_clientToNumberOfTrysWithWebConnectErrors[client] <= m_webExceptionRetryAttempts)
                {
                    Log.Info("Sync failed for {0} with connection error. Retry attempt number {1} will begin in {2:ss} seconds", client.ShortName, m_clientToNumberOfTrysWithWebConnectErrors[client], m_webExceptionRetryDelay);
                    return true;
                }
            }
            return false;
        }

        private void LogTimedInfoIfPastTheshold(TimeSpan elapsed, SyncClient client)
        {
            if (elapsed > m_syncTimeReportingThreshold)
                Log.Info("Syncing client: {0} took {1}", client, TimeSpanUtility.FormatForLogging(elapsed));
        }

        /// <summary>
        /// Reads m_state once so the logged value and the raised value agree.
        /// </summary>
        private void RaiseStateChanged()
        {
            SyncManagerState state = m_state;
            Log.Debug("StateChanged: {0}", state);
            EventHandlerUtility.Raise(StateChanged, this, new GenericEventArgs<SyncManagerState>(state));
        }

        /// <summary>
        /// Writes to both the application log and this class's logger, then passes the exception to
        /// ExceptionHandled subscribers.
        /// </summary>
        private void RaiseExceptionHandled(Exception e, SyncClient client)
        {
            ApplicationUtility.LogException(e, "Exception while syncing client: " + client);
            Log.Error("ExceptionHandled: {0}", e);
            EventHandlerUtility.Raise(ExceptionHandled, this, e);
        }

        public static readonly TimeSpan DefaultWebConnectRetryDelay = TimeSpan.FromSeconds(10);
        public static readonly int DefaultWebExceptionRetryAttempts = 10;
        /// <summary>
        /// Only these statuses lead to a retry, and a WebException with any other status is treated
        /// as final.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyCollection<WebExceptionStatus> WebExceptionStatusesToRetry = ListUtility.CreateReadOnlyCollection(WebExceptionStatus.ConnectFailure, WebExceptionStatus.SendFailure, WebExceptionStatus.ConnectionClosed, WebExceptionStatus.ReceiveFailure, WebExceptionStatus.NameResolutionFailure);

        public static readonly TimeSpan DefaultSyncDownloadInterval = TimeSpan.FromMinutes(5);
        public static readonly TimeSpan DefaultSyncUploadDelay = TimeSpan.FromSeconds(10);
        private static readonly Logger Log = LogManager.GetLogger("SyncManager");

        /// <summary>
        /// Shared with every client sync and mismatch check. The flag is volatile so a Cancel from
        /// the disposing thread is seen by the sync thread without locking.
        /// </summary>
        private sealed class OurWorkState : IWorkState
        {
            public void Cancel()
            {
                m_canceled = true;
            }

            public bool Canceled
            {
                get { return m_canceled; }
            }

            private volatile bool m_canceled;
        }

        /// <summary>
        /// Writes mismatches found during one client's detection as indented error log entries.
        /// Each scope pushes a header, and the first mismatch in a scope prints that header and
        /// replaces it with null. Later mismatches in the same scope then skip the header while
        /// keeping the same indent.
        /// </summary>
        private sealed class MismatchReporter : ISyncMismatchReporter
        {
            public MismatchReporter(SyncClient client)
            {
                m_client = client;
                m_headers = new Stack<string>();
            }

            public IDisposable BeginScopedReporting(string item)
            {
                m_headers.Push(item);
                return Scope.Create(() => m_headers.Pop());
            }

            public void OnMismatch(string clientItem, string serverItem)
            {
                if (m_headers.Count > 0 && m_headers.Peek() != null)
                {
                    WriteMessage("Extended mismatch found for item. (client: " + m_client + ")" + Environment.NewLine + GetIndent() + m_headers.Pop());
                    m_headers.Push(null);
                }

                // When one side is missing, only the other is printed; when both are present, each
                // is printed on its own indented line.
                if (clientItem == null)
                    WriteMessage("Mismatch: client item missing; see server item below. (client: " + m_client + ")" + Environment.NewLine + GetIndent() + Truncate(serverItem));
                else if (serverItem == null)
                    WriteMessage("Mismatch: server item missing; see client item below. (client: " + m_client + ")" + Environment.NewLine + GetIndent() + Truncate(clientItem));
                else
                    WriteMessage("Mismatch: client and server items don't match; see client and server items below (client: " + m_client + ")" + Environment.NewLine + GetIndent() + Truncate(clientItem) + Environment.NewLine + GetIndent() + Truncate(serverItem));
            }

            private void WriteMessage(string message)
            {
                // The first line gets its indent here; continuation lines carry the indent the
                // caller added.
                string messageWithIndent = GetIndent() + message;
                ApplicationUtility.LogError(messageWithIndent);
                Log.Error(messageWithIndent);
            }

            private String GetIndent()
            {
                // Four spaces per open scope, so two nested scopes give 8 spaces.
                return new String(' ', m_headers.Count * 4);
            }

            private static string Truncate(string text)
            {
                // A 12000-character item logs its first 10000 characters followed by "...".
                return text.Length > 10000 ? text.Substring(0, 10000) + "..." : text;
            }

            readonly SyncClient m_client;
            readonly Stack<string> m_headers;
        }

        private readonly object m_lock;
        private SyncManagerState m_state;
        private readonly List<SyncClient> m_clients;
        private readonly HashSet<SyncClient> m_failedClients;
        private TimeSpan? m_syncDownloadInterval;
        private TimeSpan m_syncUploadDelay;
        private SyncMismatchBehavior? m_mismatchBehavior;

        private Thread m_thread;
        private OurWorkState m_workState;
        private ManualResetEvent m_threadCompleted;
        /// <summary>
        /// Set by SyncSoon and cleared when a round starts, so a non-null timer after a round means
        /// another round was requested.
        /// </summary>
        private TimeoutTimer m_syncSoonTimeoutTimer;
        private TimeoutTimer m_syncIntervalTimeoutTimer;
        private bool m_isStopped;
        /// <summary>
        /// Purpose for the next round, or null when none is pending; merged by SyncSoon and taken,
        /// then cleared, when a round starts.
        /// </summary>
        private SyncPurpose? m_purpose;
        private TimeSpan m_syncTimeReportingThreshold;
        private TimeSpan m_webExceptionRetryDelay;
        /// <summary>
        /// Consecutive connection failures per client, reset to zero after each sync call that
        /// returns.
        /// </summary>
        private Dictionary<SyncClient, int> m_clientToNumberOfTrysWithWebConnectErrors;
        private Dictionary<SyncClient, bool> m_serviceUnavailableClients;

        private int m_webExceptionRetryAttempts;
    }
}
