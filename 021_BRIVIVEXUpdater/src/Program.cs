/*
 * Takes the path of one downloaded file, copies it into the local data folder's Shared area, and
 * then stops and relaunches Lorvinix 4 when the copy went ahead. Main builds the context, and the
 * constructor reads the argument and opens two named cross-process events. The message loop runs
 * only when the argument was valid. The real work runs once, on the first Idle event, and then
 * exits the loop. m_nExitCode carries the result to Main: 0 for success, 1 for a missing source
 * file, 2 for a wrong argument count.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Windows;
using Microsoft.Win32;
using Sytato.DigitalLibrary;
using Sytato.Utility.Logging;
using BRIVIVEX.Indexer;
using Sytato.Utility;
using Sytato.Utility.Threading;
using Logger = Sytato.Utility.Logging.Logger;
using Application = System.Windows.Forms.Application;

#pragma warning disable 612

namespace BRIVIVEX.Updater
{
	sealed class Program: ApplicationContext
	{
		public Program(string[] args)
		{
			using(var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Lorvinix4\Logging"))
			{
				// Equals compares boxed values, so only an integer 1 turns logging on; a string
				// "1" does not.
				if(key != null && Equals(key.GetValue("Enabled"), 1))
					NLog.SytatoLogging.Enable();
			}

			// This runs after the registry check, so the handler is attached only if that check
			// enabled error logging.
			if(Log.IsErrorEnabled)
				AppDomain.CurrentDomain.UnhandledException += AppDomain_UnhandledException;
			Log.Info("Initializing.");
			if(args.Length == 1)
			{
				m_strDownloadFilePath = args[0];
				Log.Info("Processing downloaded script {0}.", m_strDownloadFilePath);
			}
			else
			{
				Log.Error("Invalid number of arguments, expected one file path.");
				// A nonzero code makes Main skip Application.Run, so Application_Startup never
				// runs.
				m_nExitCode = 2;
			}

			// Both out flags are kept, and Application_Startup reads them later. A false flag
			// makes the code treat that process as running and signal it.
			m_cpeShutDownLorvinix4 = new CrossProcessEvent("BRIVIVEX.ShutDown", out m_bLorvinix4NotRunning);
			m_cpeShutDownLorvinix4Indexer = new CrossProcessEvent("BRIVIVEX.Indexer.ShutDown", out m_bLorvinix4IndexerNotRunning);
			// The work is deferred to the first Idle so that it runs inside the message loop,
			// where the message box and Application.Exit can work.
			Application.Idle += Application_Startup;
		}

		// Called once, when the app has initialized.
		private void Application_Startup(object sender, EventArgs args)
		{
			Log.Info("Starting application (version {0}).", Assembly.GetExecutingAssembly().GetName().Version.ToString());
			// Idle fires over and over, so the handler unsubscribes at once to run only one time.
			Application.Idle -= Application_Startup;
			// This stays null only when the source is missing. Then m_nExitCode is 1, so the
			// launch path that combines it is never reached.
			string strBasePath = null;
			// If the file to process exists...
			if(File.Exists(m_strDownloadFilePath))
			{
				strBasePath = CommonPaths.GetLocalDataPath();
				var	strDestinationDirectory = Path.Combine(strBasePath, "Shared");

				// Determine if this is a manifest file by checking the extension.
				var strExtension = Path.GetExtension(m_strDownloadFilePath);
				string strDestinationFilename = null;
				// The switch matches case-sensitively. For example, "a.lbsupd" goes to
				// Shared\Downloads\a.lbsupd, "a.lbslic" goes to Shared\UserLicenses.dat, and
				// "a.LBSLIC" falls to the default branch.
				switch(strExtension)
				{
					case ".lbsupd":
						Log.Info("Moving script with extension '{0}' to Lorvinix4\\Shared\\Downloads.", strExtension);
						strDestinationDirectory = Path.Combine(strDestinationDirectory, "Downloads");
						break;
					case ".lbslic":
						Log.Info("Moving script with extension '{0}' to Lorvinix4\\Shared.", strExtension);
						strDestinationFilename = "UserLicenses.dat";
						break;
					default:
						Log.Warn("Moving script with unrecognized extension '{0}' to Lorvinix4\\Shared\\Downloads.", strExtension);
						strDestinationDirectory = Path.Combine(strDestinationDirectory, "Downloads");
						break;
				}

				// Copy the file to the destination directory.
				Directory.CreateDirectory(strDestinationDirectory);
				var	strDestinationFilePath = Path.Combine(strDestinationDirectory, strDestinationFilename ?? Path.GetFileName(m_strDownloadFilePath));
				// If the destination file already exists, make sure it's writeable, then delete it.
				if(!FileUtility.TryDelete(strDestinationFilePath))
					Log.Error("Failed to delete '{0}'.", strDestinationFilePath);
				// A failed delete is only logged, so this overwriting copy is still tried. An
				// exception here is not caught.
				File.Copy(m_strDownloadFilePath, strDestinationFilePath, true);
			}
			else
			{
				Log.Error("Source file not found: {0}", m_strDownloadFilePath);
				m_nExitCode = 1;
			}

			if(m_nExitCode == 0)
			{
				// Stop Lorvinix 4.
				bool bShutdown = true;
				// When the flag is true there is no prompt, and bShutdown stays true.
				if(!m_bLorvinix4NotRunning)
				{
					Log.Info("Lorvinix 4 is running, asking permission to shut it down.");
					bShutdown = System.Windows.MessageBox.Show(OurResources.ShutDownLorvinix4, OurResources.ShutDownLorvinix4Caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
					if(bShutdown)
					{
						Log.Info("Raising Lorvinix 4 cross process shutdown event.");
						m_cpeShutDownLorvinix4.RaiseEvent();
					}
				}

				// Answering No skips both the indexer stop and the relaunch.
				if(bShutdown)
				{
					// Stop the Lorvinix 4 Indexer.
					if(!m_bLorvinix4IndexerNotRunning)
					{
						// Find the last logged in user. If we find one, block until the Lorvinix 4
						// Indexer is finished stopping.
						using(var userManager = UserManager.CreateCommon())
						{
							// With no last user, the indexer is only signalled through the event,
							// with no blocking stop.
							var	user = userManager.GetLastUser();
							if(user != null)
							{
								Log.Info("Stopping indexer for user '{0}'.", user.Id);
								// Calling EndStopForUser right after Begin blocks until the stop
								// for this user completes.
								var	ar = IndexerProcess.BeginStopForUser(user, null, null);
								IndexerProcess.EndStopForUser(ar);
							}
						}

						Log.Info("Raising Lorvinix 4 Indexer cross process shutdown event.");
						m_cpeShutDownLorvinix4Indexer.RaiseEvent();
					}

					// Launch Lorvinix 4.
					var	strLorvinix4ExecutablePath = Path.Combine(strBasePath, "Lorvinix4.exe");
					Log.Info("Launching Lorvinix 4 from '{0}.", strLorvinix4ExecutablePath);
					// The using releases the Process object at once and does not wait for the
					// launched program.
					using(Process.Start(strLorvinix4ExecutablePath))
					{
					}
				}
			}

			Log.Info("Exiting application.");
			// This ends Application.Run, so Main returns m_nExitCode.
			Application.Exit();
		}

		static void AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Log.Error("Unhandled exception: " + e.ExceptionObject);
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if(disposing)
				{
					// Get rid of managed resources.
					DisposableUtility.Dispose(ref m_cpeShutDownLorvinix4);
					// Each field is disposed by ref, and base.Dispose still runs in finally if
					// either dispose throws.
					DisposableUtility.Dispose(ref m_cpeShutDownLorvinix4Indexer);
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		static readonly Logger Log = LogManager.GetLogger("Program");
		int m_nExitCode = 0;
		readonly string m_strDownloadFilePath;
		CrossProcessEvent m_cpeShutDownLorvinix4;
		CrossProcessEvent m_cpeShutDownLorvinix4Indexer;

		readonly bool m_bLorvinix4NotRunning;
		readonly bool m_bLorvinix4IndexerNotRunning;

		[STAThread]
		static int Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			var program = new Program(args);
			if(program.m_nExitCode == 0)
				Application.Run(program);
			Log.Info("Application done.");
			return program.m_nExitCode;
		}
	}
}
