// Stand-in for the maker's threading library: named memory shared by processes, built on a file (see
// CrossProcessName). It starts empty, holds exactly the bytes last set (even more than its size), and is emptied
// when the last holder lets go.
using System;
using System.IO;
using System.Threading;

namespace Sytato.Utility.Threading
{
	/// <summary>
	/// Named memory shared by processes.
	/// </summary>
	public sealed class CrossProcessMemory : IDisposable
	{
		/// <summary>
		/// Opens the named memory; the size is not a limit (the content is what was last set).
		/// </summary>
		public CrossProcessMemory(string name, int size)
		{
			m_name = new CrossProcessName("Memory", name, out bool createdNew, folder => File.Delete(Path.Combine(folder, c_dataName)));
		}

		/// <summary>
		/// Locks the memory against other threads and processes until the result is disposed.
		/// </summary>
		public IDisposable Lock()
		{
			return GetName().Lock();
		}

		/// <summary>
		/// The bytes last set; empty at first.
		/// </summary>
		public byte[] GetBytes()
		{
			using (Lock())
			{
				string path = GetDataPath();
				return File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
			}
		}

		/// <summary>
		/// Replaces the content.
		/// </summary>
		public void SetBytes(byte[] bytes)
		{
			if (bytes == null)
				throw new ArgumentNullException("bytes");

			using (Lock())
				File.WriteAllBytes(GetDataPath(), bytes);
		}

		/// <summary>
		/// Releases the hold on the name.
		/// </summary>
		public void Dispose()
		{
			CrossProcessName name = Interlocked.Exchange(ref m_name, null);
			if (name != null)
				name.Release(() => File.Delete(Path.Combine(name.Folder, c_dataName)));
		}

		private CrossProcessName GetName()
		{
			CrossProcessName name = m_name;
			if (name == null)
				throw new ObjectDisposedException("CrossProcessMemory");
			return name;
		}

		private string GetDataPath()
		{
			return Path.Combine(GetName().Folder, c_dataName);
		}

		const string c_dataName = "data";

		CrossProcessName m_name;
	}
}
