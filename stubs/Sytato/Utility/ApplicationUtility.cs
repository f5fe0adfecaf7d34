// Stand-in for the maker's utility library: application helpers.
using System;
using Sytato.Utility.Logging;

namespace Sytato.Utility
{
	/// <summary>
	/// Helpers for applications.
	/// </summary>
	public static partial class ApplicationUtility
	{
		/// <summary>
		/// The version for display ("1.2.3.4").
		/// </summary>
		public static string FormatVersionString(Version version)
		{
			return version.ToString();
		}

		/// <summary>
		/// Records an unhandled exception; the crash is written to standard error even when logging is off.
		/// </summary>
		public static void LogCrash(object exceptionObject)
		{
			Log.Error("Crash: {0}", exceptionObject);
			Console.Error.WriteLine("Crash: {0}", exceptionObject);
		}

		static readonly Logger Log = LogManager.GetLogger("ApplicationUtility");
	}
}
