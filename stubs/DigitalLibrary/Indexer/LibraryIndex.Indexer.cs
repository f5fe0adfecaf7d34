// Stand-in for the desktop program (Sytato.DigitalLibrary): a full-text index of the discovered resources
// (Index/<Name>.txt in the user's folder: "id|version|words" per indexed resource). Building reads each resource
// that isn't indexed at its version, on a thread of its own, and calls back once when done or cancelled.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Sytato.SearchEngine;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary
{
	public partial class LibraryIndex
	{
		/// <summary>
		/// True if the index doesn't hold the discovered resources at their versions.
		/// </summary>
		public bool NeedsUpdateFromResourceManager(ResourceManager resourceManager)
		{
			return !new HashSet<string>(GetDiscovered(resourceManager).Select(x => x[0] + "|" + x[1]))
				.SetEquals(ReadIndex().Select(x => x[0] + "|" + x[1]));
		}

		/// <summary>
		/// Works out what to index: currentDocs resources to index now, of totalDocs discovered.
		/// </summary>
		public void UpdateFromResourceManager(LibraryCatalog catalog, ResourceManager resourceManager, ReverseInterlinearManager reverseInterlinearManager,
			IPausableWorkState workState, out int currentDocs, out int totalDocs)
		{
			List<string[]> discovered = GetDiscovered(resourceManager);
			HashSet<string> indexed = new HashSet<string>(ReadIndex().Select(x => x[0] + "|" + x[1]));
			lock (m_lock)
				m_pending = discovered.Where(x => !indexed.Contains(x[0] + "|" + x[1])).ToList();
			currentDocs = m_pending.Count;
			totalDocs = discovered.Count;
		}

		/// <summary>
		/// Indexes what UpdateFromResourceManager found on a thread of its own; calls done exactly once.
		/// </summary>
		public void BuildAfterUpdate(ResourceManager resourceManager, ReverseInterlinearManager reverseInterlinearManager, LibraryCatalog catalog,
			IPausableWorkState workState, IIndexerProgress progress, System.Action<LibraryIndexCreationResult> done)
		{
			new Thread(() => done(Build(resourceManager, workState, progress))) { IsBackground = true, Name = "Index " + Name }.Start();
		}

		internal string Name { get; set; }

		internal string UserFolder { get; set; }

		private LibraryIndexCreationResult Build(ResourceManager resourceManager, IPausableWorkState workState, IIndexerProgress progress)
		{
			List<string[]> pending;
			lock (m_lock)
				pending = m_pending ?? new List<string[]>();

			HashSet<string> discovered = new HashSet<string>(GetDiscovered(resourceManager).Select(x => x[0]));
			Dictionary<string, string> index = ReadIndex().Where(x => discovered.Contains(x[0])).ToDictionary(x => x[0], x => string.Join("|", x));
			LibraryIndexCreationResult result = LibraryIndexCreationResult.Success;
			for (int n = 0; n < pending.Count; n++)
			{
				workState.WaitWhilePaused();
				if (workState.Canceled)
				{
					result = LibraryIndexCreationResult.Cancelled;
					break;
				}

				string[] resource = pending[n];
				if (File.Exists(resource[2]))
				{
					int words = File.ReadAllText(resource[2]).Split((char[]) null, System.StringSplitOptions.RemoveEmptyEntries).Length;
					index[resource[0]] = string.Join("|", resource[0], resource[1], words.ToString());
				}
				if (progress != null)
					progress.SetIndexedDocuments(n + 1);
			}

			HostFiles.WriteLines(IndexPath, index.Values.OrderBy(x => x, System.StringComparer.Ordinal));
			lock (m_lock)
				m_pending = null;
			return result;
		}

		private static List<string[]> GetDiscovered(ResourceManager resourceManager)
		{
			return resourceManager.GetDiscoveredResources();
		}

		private List<string[]> ReadIndex()
		{
			return HostFiles.ReadLines(IndexPath).Select(x => x.Split('|')).ToList();
		}

		private string IndexPath
		{
			get { return Path.Combine(UserFolder, "Index", Name + ".txt"); }
		}

		readonly object m_lock = new object();
		List<string[]> m_pending;
	}
}
