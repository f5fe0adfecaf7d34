// Stand-in for the maker's utility library: the folders the programs share.
using System;
using System.IO;

namespace Sytato.Utility
{
	/// <summary>
	/// Paths shared by the programs.
	/// </summary>
	public static class CommonPaths
	{
		/// <summary>
		/// The per-user local data folder of the application ("Lorvinix4" under the local application data folder).
		/// </summary>
		public static string GetLocalDataPath()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lorvinix4");
		}
	}
}
