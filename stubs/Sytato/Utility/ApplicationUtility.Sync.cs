// Stand-in for the maker's utility library: the application's error log, as the sync framework, preferences and user events use it.
using System;
using System.Globalization;
using Sytato.Utility.Logging;

namespace Sytato.Utility
{
	public static partial class ApplicationUtility
	{
		/// <summary>
		/// Records a handled exception with a message; the message is formatted only when arguments are given.
		/// </summary>
		public static void LogException(Exception e, string format, params object[] args)
		{
			string message = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
			LogManager.GetLogger("ApplicationUtility").Error("{0} {1}", message, e);
		}

		/// <summary>
		/// Records an error message as it is (it is not a format string).
		/// </summary>
		public static void LogError(string message)
		{
			LogManager.GetLogger("ApplicationUtility").Error("{0}", message);
		}
	}
}
