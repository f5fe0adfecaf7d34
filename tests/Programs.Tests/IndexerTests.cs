/*
 * These end-to-end tests run the indexer program against a temporary user folder that Host sets
 * up. Each test queues resources and offers, lets the program work, then checks Library.txt, the
 * states in Updates.txt and the tray menu captions read through IndexerRun. Each test makes a new
 * Host with a suffixed user ID, so no two tests share files or names. The process tests drive
 * IndexerProcess and its shared-memory command queue instead of the tray. The command-line test
 * builds a program without running it and reads its parsed settings by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using BRIVIVEX.Indexer;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Utility;
using Sytato.Utility.Threading;
using Xunit;

namespace Programs.Tests
{
	public class IndexerTests
	{
		[Fact]
		public void RunDownloadsIndexesAndEnds()
		{
			Host host = new Host("u1");
			// The first line of a resource file is its version. In every expected index line the
			// third field equals the count of whitespace-separated words, first line included. For
			// example, ESV's offered text is "2" plus six words, giving ESV|2|7.
			host.Resource("NIV", "3\nAnd God said");
			host.Resource("ESV", "1\nIn the beginning");
			host.Offer("ResourceExisting", "ESV", "2", "2\nIn the beginning was the Word");

			// With nothing to wait for, the run downloads the offer, indexes and ends by itself
			// within the default 30 seconds.
			Assert.True(new IndexerRun("/user:" + host.UserId, "/lang:en-US").WaitForExit());

			Assert.Equal("Installed", host.Update("ESV"));
			Assert.Equal("ESV|2|7\nNIV|3|4", host.Read("Index/Library.txt").Replace("\r", ""));
			// The progress file sits in the system temp folder and carries the suffixed user ID in
			// its name.
			Assert.StartsWith("Downloading 1 KB: 100% done|", File.ReadAllText(Path.Combine(Path.GetTempPath(), "DownloadProgress-" + host.UserId + ".db")));

			// another user's indexer ends at once and does nothing
			host.Resource("KJV", "1\nThe");
			// The ID here does not match the user named in LastUser.txt.
			Assert.True(new IndexerRun("/user:other").WaitForExit());
			// KJV was added before the second run; its absence shows that run did no indexing.
			Assert.DoesNotContain("KJV", host.Read("Index/Library.txt"));
		}

		[Fact]
		public void TrayPausesResumesAndInstallsTheUpdate()
		{
			Host host = new Host("u2");
			host.Resource("A", "1\nalpha beta");
			string blocking = Path.Combine(host.User, "Resources", "B.txt");
			// A FIFO named like a resource blocks any reader until something writes to it, which
			// holds discovery in place while the menu is checked.
			Assert.Equal(0, Wait.Run("mkfifo", blocking));
			string marker = Path.Combine(host.Root, "installed");
			// The offered application is a shell script named as the setup program; running it
			// creates the marker file.
			host.Offer("Application", "Lorvinix4", "9.0", "#!/bin/sh\ntouch '" + marker + "'\n", "Lorvinix4Setup.exe");
			IndexerRun run = new IndexerRun("/user:" + host.UserId);

			// the update downloads, then discovery starts and can't get past the FIFO
			Assert.True(Wait.For(() => run.Menu().Contains("Pause indexing")));
			// While the update waits and indexing runs, the menu shows both items in this order.
			Assert.Equal(new[] { "Install update", "Pause indexing" }, run.Menu());
			run.Click("Pause indexing");
			Assert.Equal(new[] { "Install update", "Resume indexing" }, run.Menu());
			// discovery is in the FIFO or, paused, before it: the FIFO (opened both ways, at once) feeds a reader in it,
			// and a file takes its place in one rename for the reads after
			using (StreamWriter fifo = new StreamWriter(new FileStream(blocking, FileMode.Open, FileAccess.ReadWrite)))
			{
				File.WriteAllText(Path.Combine(host.Root, "B.txt"), "1\ngamma");
				File.Replace(Path.Combine(host.Root, "B.txt"), blocking, null);
				fifo.Write("1\ngamma");
			}
			// For two seconds after the FIFO is fed, no index appears, so the pause holds.
			Assert.False(Wait.For(() => host.Read("Index/Library.txt") != null, 2));

			run.Click("Resume indexing");
			// Resuming lets discovery finish; B is read as "1\ngamma", giving 2 words.
			Assert.True(Wait.For(() => host.Read("Index/Library.txt") == "A|1|3\nB|1|2"));
			// The program is still running a second after indexing ends; it ends after the install
			// click below.
			Assert.False(run.WaitForExit(1));

			// The downloaded setup lands under Downloads in a folder named type-id-version, and it
			// needs the execute bit before it can run as a script.
			Assert.Equal(0, Wait.Run("chmod", "+x " + Path.Combine(host.User, "Downloads", "Application-Lorvinix4-9.0", "Lorvinix4Setup.exe")));
			run.Click("Install update");
			Assert.True(run.WaitForExit());
			// The marker shows the setup script ran after the program ended.
			Assert.True(Wait.For(() => File.Exists(marker)));
		}

		[Fact]
		public void TrayDownloadsNowAndRestartsTheRunningDesktopProgram()
		{
			Host host = new Host("u6");
			// Downloads wait for a later hour, so the tray offers only "Download now".
			host.CloseDownloadWindow();
			host.Offer("ResourceNew", "C", "1", "1\ngamma");
			string marker = Path.Combine(host.Root, "restarted");
			string desktop = Path.Combine(host.Root, "Lorvinix4", "Garderel.exe");
			// The desktop program is a script; the marker shows it was started again.
			File.WriteAllText(desktop, "#!/bin/sh\ntouch '" + marker + "'\n");
			Assert.Equal(0, Wait.Run("chmod", "+x " + desktop));

			// the running desktop program holds the shut-down event and lets go when it is raised
			CrossProcessEvent shutDown = new CrossProcessEvent("BRIVIVEX.ShutDown");
			// Disposing the event when it is raised lets go of it, as a closing desktop program
			// would.
			shutDown.EventRaised += (s, e) => shutDown.Dispose();
			IndexerRun run = new IndexerRun("/user:" + host.UserId);

			Assert.True(Wait.For(() => run.Menu().SequenceEqual(new[] { "Download now" })));
			run.Click("Download now");
			Assert.True(Wait.For(() => run.Menu().SequenceEqual(new[] { "Restart Lorvinix 4" })));
			// After the download the resource waits to be installed, and the menu offers the
			// restart.
			Assert.Equal("WaitingToInstall", host.Update("C"));
			run.Click("Restart Lorvinix 4");
			Assert.True(run.WaitForExit());
			Assert.True(Wait.For(() => File.Exists(marker)));
		}

		[Fact]
		public void TrayCancelsTheDownload()
		{
			Host host = new Host("u7");
			host.CloseDownloadWindow();
			// Listening on port 0 picks a free port; stopping the listener frees it for the HTTP
			// server.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint) probe.LocalEndpoint).Port + "/";
			probe.Stop();

			// a download that never ends: the server sends the first bytes and stalls
			HttpListener server = new HttpListener();
			server.Prefixes.Add(url);
			server.Start();
			Task.Run(() =>
			{
				while (true)
				{
					HttpListenerContext context = server.GetContext();
					// The response promises 1,000,000 bytes but sends only 1000 and is never
					// closed, so the download never completes; HEAD requests get only the headers.
					context.Response.ContentLength64 = 1000000;
					if (context.Request.HttpMethod == "HEAD")
						context.Response.Close();
					else
						context.Response.OutputStream.Write(new byte[1000], 0, 1000);
				}
			});
			// Updates.txt is written by hand because this offer's source is an HTTP URL, not a
			// file under the host folder.
			File.WriteAllText(Path.Combine(host.User, "Updates.txt"), "ResourceNew|D|1|Queued|" + url + "D.txt\n");
			// Command 3 is IgnoreDownloadTime, as the command-line test shows, so the download
			// starts even though the window is closed.
			IndexerRun run = new IndexerRun("/user:" + host.UserId, "/commands:3");

			Assert.True(Wait.For(() => run.Menu().Contains("Cancel download")));
			run.Click("Cancel download");
			Assert.True(run.WaitForExit());
			// Cancelling puts the update back to Available rather than leaving it queued.
			Assert.Equal("Available", host.Update("D"));
			server.Close();
		}

		[Fact]
		public void IndexerProcessStartsCommandsAndWatchesTheIndexer()
		{
			Host host = new Host("u3");
			host.Resource("A", "1\nalpha");
			host.CloseDownloadWindow();
			host.Offer("ResourceNew", "B", "1", "1\nbeta");

			User user = new User(host.UserId);
			using (DigitalLibraryServices services = DigitalLibraryServices.CreateForUser(user))
			using (IndexerProcess process = new IndexerProcess(user, services))
			{
				// the download waits for its hour; the command starts it
				Assert.True(Wait.For(() => process.Status == IndexerStatus.WaitingToDownload));
				process.IgnoreDownloadTime();
				// NotRunning after WaitingToDownload means the indexer downloaded, installed and
				// indexed, then ended.
				Assert.True(Wait.For(() => process.Status == IndexerStatus.NotRunning));
			}
			Assert.Equal("Installed", host.Update("B"));
			// B's installed text "1\nbeta" is indexed next to A, each with 2 words.
			Assert.Equal("A|1|2\nB|1|2", host.Read("Index/Library.txt").Replace("\r", ""));
		}

		[Fact]
		public void CommandsQueueInTheSharedMemory()
		{
			Host host = new Host("u4");
			User user = new User(host.UserId);
			using (DigitalLibraryServices services = DigitalLibraryServices.CreateForUser(user))
			using (IndexerProcess process = new IndexerProcess(user, services, Enumerable.Empty<IndexerProcessCommand>(), false))
			using (CrossProcessMemory memory = new CrossProcessMemory("BRIVIVEX.Indexer.Command:" + host.UserId, 8))
			{
				// Before any command, the memory reads back as empty.
				Assert.Empty(memory.GetBytes());
				process.SetDownloadOnlyMode();
				process.IgnoreDownloadTime();
				// Two 32-bit little-endian values, 1 then 3, are written in call order:
				// SetDownloadOnlyMode is 1 and IgnoreDownloadTime is 3.
				Assert.Equal(new byte[] { 1, 0, 0, 0, 3, 0, 0, 0 }, memory.GetBytes());
			}
		}

		[Fact]
		public void CommandLineIsReadUpToTheFirstBadCommand()
		{
			// The upper-case switch still sets the user. Among the commands, 3 is kept, 0 is
			// rejected and ends the list, so the valid 1 after it is dropped.
			WindowsIndexerProgram program = new WindowsIndexerProgram(new[] { "/USER:u5", "/commands:3,0,1" });
			try
			{
				Assert.Equal("u5", Get(program, "CommandLineUserId"));
				Assert.Equal(new[] { IndexerProcessCommand.IgnoreDownloadTime }, ((IEnumerable<IndexerProcessCommand>) Get(program, "CommandLineCommands")).ToArray());
			}
			finally
			{
				// The private RemoveStartupHandler is called by reflection on the program, which
				// was never run, before it is disposed.
				typeof(WindowsIndexerProgram).GetMethod("RemoveStartupHandler", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(program, null);
				program.Dispose();
			}
		}

		private static object Get(IndexerProgram program, string name)
		{
			// Reads non-public instance properties declared on IndexerProgram; if the name does
			// not exist, GetProperty returns null and the GetValue call throws.
			return typeof(IndexerProgram).GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(program);
		}
	}
}
