// Stand-in for the maker's threading library: the named part of CrossProcessEvent and CrossProcessMemory, built on
// files because named kernel objects stay inside one process under Mono. One folder per name under the temp folder,
// one holder file per open object ("<pid>-<guid>.holder"); a holder counts while its process lives.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Sytato.Utility.Threading
{
	internal sealed class CrossProcessName : IDisposable
	{
		public CrossProcessName(string kind, string name, out bool createdNew, Action<string> onCreatedNew)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			m_folder = Path.Combine(Path.GetTempPath(), "Sytato.CrossProcess", kind + "." + Uri.EscapeDataString(name));
			Directory.CreateDirectory(m_folder);
			m_holderName = StringUtility.FormatInvariant("{0}-{1:N}", s_processId, Guid.NewGuid());

			using (Lock())
			{
				createdNew = !GetLiveHolders().Any();
				if (createdNew && onCreatedNew != null)
					onCreatedNew(m_folder);
				File.WriteAllBytes(GetHolderPath(m_holderName), new byte[0]);
			}
		}

		public string Folder
		{
			get { return m_folder; }
		}

		public string HolderName
		{
			get { return m_holderName; }
		}

		/// <summary>
		/// Takes the lock of the name: across processes (a file lock) and across threads (a monitor); re-entrant.
		/// </summary>
		public IDisposable Lock()
		{
			return FileGate.Enter(Path.Combine(m_folder, "lock"));
		}

		/// <summary>
		/// The names of the live holders (this one too); the files of dead holders are removed.
		/// </summary>
		public IEnumerable<string> GetLiveHolders()
		{
			List<string> holders = new List<string>();
			foreach (string path in Directory.GetFiles(m_folder, "*" + c_holderExtension))
			{
				string holder = Path.GetFileNameWithoutExtension(path);
				if (IsProcessAlive(holder))
				{
					holders.Add(holder);
				}
				else
				{
					File.Delete(path);
					foreach (string signal in Directory.GetFiles(m_folder, holder + ".*"))
						File.Delete(signal);
				}
			}
			return holders;
		}

		/// <summary>
		/// Releases the hold; runs onLastRelease (under the lock) when no other live holder remains.
		/// </summary>
		public void Release(Action onLastRelease)
		{
			using (Lock())
			{
				foreach (string path in Directory.GetFiles(m_folder, m_holderName + ".*"))
					File.Delete(path);
				if (!GetLiveHolders().Any() && onLastRelease != null)
					onLastRelease();
			}
		}

		public void Dispose()
		{
			Release(null);
		}

		private string GetHolderPath(string holder)
		{
			return Path.Combine(m_folder, holder + c_holderExtension);
		}

		private static bool IsProcessAlive(string holder)
		{
			int processId;
			if (!int.TryParse(holder.Split('-')[0], out processId))
				return false;
			if (processId == s_processId)
				return true;
			if (Directory.Exists("/proc"))
				return Directory.Exists("/proc/" + processId);
			try
			{
				using (Process.GetProcessById(processId))
					return true;
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

		/// <summary>
		/// A lock on a file that works across processes (FileStream.Lock) and across threads (Monitor).
		/// </summary>
		private sealed class FileGate
		{
			public static IDisposable Enter(string path)
			{
				FileGate gate = s_gates.GetOrAdd(path, x => new FileGate(x));
				Monitor.Enter(gate);
				if (gate.m_count++ == 0)
				{
					gate.m_stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
					while (true)
					{
						try
						{
							gate.m_stream.Lock(0, 1);
							break;
						}
						catch (IOException)
						{
							// Mono doesn't wait for a file lock
							Thread.Sleep(5);
						}
					}
				}
				return Scope.Create(gate.Exit);
			}

			private FileGate(string path)
			{
				m_path = path;
			}

			private void Exit()
			{
				if (--m_count == 0)
				{
					m_stream.Unlock(0, 1);
					DisposableUtility.Dispose(ref m_stream);
				}
				Monitor.Exit(this);
			}

			static readonly ConcurrentDictionary<string, FileGate> s_gates = new ConcurrentDictionary<string, FileGate>();

			readonly string m_path;
			int m_count;
			FileStream m_stream;
		}

		const string c_holderExtension = ".holder";
		static readonly int s_processId = Process.GetCurrentProcess().Id;

		readonly string m_folder;
		readonly string m_holderName;
	}
}
