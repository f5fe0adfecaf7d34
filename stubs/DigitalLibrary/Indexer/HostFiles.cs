// Stand-in for the desktop program (Sytato.DigitalLibrary): where the stand-in keeps its state, in plain files under
// the local data folder: Users/LastUser.txt, and for each user Users/<id>/ with Resources/, Updates.txt,
// Preferences/, Downloads/, DownloadedResources/ and the files the managers write.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sytato.Utility;

namespace Sytato.DigitalLibrary
{
	internal static class HostFiles
	{
		public static string UsersFolder
		{
			get { return Path.Combine(CommonPaths.GetLocalDataPath(), "Users"); }
		}

		public static string GetUserFolder(string userId)
		{
			return Path.Combine(UsersFolder, userId);
		}

		/// <summary>
		/// The non-empty lines of the file; none if it doesn't exist.
		/// </summary>
		public static List<string> ReadLines(string path)
		{
			return File.Exists(path) ? File.ReadAllLines(path).Where(x => x.Trim().Length != 0).ToList() : new List<string>();
		}

		public static void WriteLines(string path, IEnumerable<string> lines)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllLines(path, lines);
		}

		/// <summary>
		/// True if both files hold the same lines, in any order.
		/// </summary>
		public static bool SameLines(string path1, string path2)
		{
			return new HashSet<string>(ReadLines(path1)).SetEquals(ReadLines(path2));
		}
	}
}
