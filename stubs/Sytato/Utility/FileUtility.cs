// Stand-in for the maker's utility library: file helpers.
using System;
using System.IO;

namespace Sytato.Utility
{
	/// <summary>
	/// Helpers for files.
	/// </summary>
	public static partial class FileUtility
	{
		/// <summary>
		/// Deletes the file (also a read-only one) without throwing; true if the file is gone.
		/// </summary>
		public static bool TryDelete(string path)
		{
			try
			{
				if (File.Exists(path))
				{
					File.SetAttributes(path, FileAttributes.Normal);
					File.Delete(path);
				}
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			return !File.Exists(path);
		}
	}
}
