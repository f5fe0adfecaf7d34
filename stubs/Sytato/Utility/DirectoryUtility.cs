// Stand-in for the maker's utility library: folder helpers.
using System;
using System.IO;
using System.Linq;

namespace Sytato.Utility
{
	/// <summary>
	/// Helpers for folders.
	/// </summary>
	public static partial class DirectoryUtility
	{
		/// <summary>
		/// Deletes the folder and all it holds without throwing; true if the folder is gone.
		/// </summary>
		public static bool TryDelete(string path)
		{
			try
			{
				if (Directory.Exists(path))
					Directory.Delete(path, true);
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			return !Directory.Exists(path);
		}

		/// <summary>
		/// The free bytes available to the user on the drive that holds the path (which need not exist yet).
		/// </summary>
		public static long GetAvailableFreeSpace(string path)
		{
			string fullPath = Path.GetFullPath(path);
			DriveInfo drive = DriveInfo.GetDrives()
				.Where(x => fullPath.StartsWith(x.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
				.OrderByDescending(x => x.RootDirectory.FullName.Length)
				.First();
			return drive.AvailableFreeSpace;
		}
	}
}
