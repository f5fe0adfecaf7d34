// Stand-in for the maker's logging library: timed log entries.
using System;
using System.Diagnostics;

namespace Sytato.Utility.Logging
{
	/// <summary>
	/// Helpers for logging.
	/// </summary>
	public static class LogUtility
	{
		/// <summary>
		/// Logs the message now, and the elapsed time when the result is disposed.
		/// </summary>
		public static Scope TimedInfo(Logger logger, string format, params object[] args)
		{
			return Timed(logger.Info, format, args);
		}

		/// <summary>
		/// Logs the message now at debug level, and the elapsed time when the result is disposed.
		/// </summary>
		public static Scope TimedDebug(Logger logger, string format, params object[] args)
		{
			return Timed(logger.Debug, format, args);
		}

		private static Scope Timed(Action<string, object[]> write, string format, object[] args)
		{
			string message = args == null || args.Length == 0 ? format : StringUtility.FormatInvariant(format, args);
			write(message, null);
			Stopwatch stopwatch = Stopwatch.StartNew();
			return Scope.Create(() => write("{0} ({1} ms)", new object[] { message, stopwatch.ElapsedMilliseconds }));
		}
	}
}
