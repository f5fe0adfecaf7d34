// Stand-in for the maker's logging library (Sytato.Utility.Logging): a named logger that writes to standard error
// once logging has been enabled (NLog.SytatoLogging.Enable); off until then.
using System;
using System.Globalization;

namespace Sytato.Utility.Logging
{
	/// <summary>
	/// A named logger.
	/// </summary>
	public sealed class Logger
	{
		internal Logger(string name)
		{
			m_name = name;
		}

		/// <summary>
		/// The name of the logger.
		/// </summary>
		public string Name => m_name;

		public bool IsDebugEnabled => LogManager.IsEnabled;
		public bool IsInfoEnabled => LogManager.IsEnabled;
		public bool IsWarnEnabled => LogManager.IsEnabled;
		public bool IsErrorEnabled => LogManager.IsEnabled;

		public void Debug(string format, params object[] args) => Write("DEBUG", format, args);
		public void Info(string format, params object[] args) => Write("INFO", format, args);
		public void Warn(string format, params object[] args) => Write("WARN", format, args);
		public void Error(string format, params object[] args) => Write("ERROR", format, args);

		/// <summary>
		/// Logs the message now at debug level, and the elapsed time when the result is disposed.
		/// </summary>
		public Scope TimedDebug(string format, params object[] args) => LogUtility.TimedDebug(this, format, args);

		private void Write(string level, string format, object[] args)
		{
			if (!LogManager.IsEnabled)
				return;

			// a pre-built message may hold braces (JSON): format only when arguments are given
			string message = format;
			if (args != null && args.Length != 0)
			{
				try
				{
					message = string.Format(CultureInfo.InvariantCulture, format, args);
				}
				catch (FormatException)
				{
					message = format + " " + string.Join(", ", args);
				}
			}
			Console.Error.WriteLine("{0:HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, level, m_name, message);
		}

		readonly string m_name;
	}
}
