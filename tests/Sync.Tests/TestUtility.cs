/*
 * Shared helpers imported with using static: throwaway temp folders, preference items with
 * controllable timestamps, repositories and clients bound to an in-process SyncServer, a shorthand
 * for a normal sync, and polling for background work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Lorvinix.Preferences;
using Lorvinix.Sync;
using Lorvinix.Sync.Client;
using Lorvinix.Sync.Client.InMemory;
using Lorvinix.Sync.Server;
using Newtonsoft.Json.Linq;
using Sytato.Utility.Threading;
using Xunit;

namespace Sync.Tests
{
	static class TestUtility
	{
		public static string CreateFolder()
		{
			// A fresh Guid on every call keeps each test's folder apart.
			string folder = Path.Combine(Path.GetTempPath(), "SyncTests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static PreferencesSyncItem Pref(string id, string value, int minute = 0, bool deleted = false)
		{
			// The minute argument moves the timestamp within a fixed hour, so a higher minute is a
			// later edit when conflicts are resolved.
			return new PreferencesSyncItem { Id = id, Value = value, IsDeleted = deleted, ModifiedDate = new DateTimeOffset(2024, 1, 1, 12, minute, 0, TimeSpan.Zero) };
		}

		public static InMemorySyncClientRepository<PreferencesSyncItem> Repository(SyncServer server)
		{
			return new InMemorySyncClientRepository<PreferencesSyncItem>(server.ServerId);
		}

		public static SyncClient Client(ISyncClientRepository repository, SyncServer server, string clientId, SyncClientSettings settings = null)
		{
			return new SyncClient(repository, new InMemorySyncService(server) { ClientId = clientId }, settings);
		}

		public static SyncClientSyncResult Sync(this SyncClient client)
		{
			// Runs a normal-purpose sync with WorkState.None.
			return client.Sync(SyncPurpose.Normal, WorkState.None);
		}

		/// <summary>
		/// The items' values by id ("id=value"), sorted.
		/// </summary>
		public static string Values(this InMemorySyncClientRepository<PreferencesSyncItem> repository)
		{
			// Ordinal ordering by id gives the same string in every culture.
			return string.Join(",", repository.GetItems().OrderBy(x => x.Id, StringComparer.Ordinal).Select(x => x.Id + "=" + (string) x.Value));
		}

		public static void WaitFor(Func<bool> condition)
		{
			// Polls up to 200 times at 50 ms, about ten seconds, then checks the condition once
			// more so a timeout fails the test.
			for (int tries = 0; tries < 200 && !condition(); tries++)
				Thread.Sleep(50);
			Assert.True(condition());
		}
	}
}
