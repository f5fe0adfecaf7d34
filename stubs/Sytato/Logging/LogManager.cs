// Stand-in for the maker's logging library: creates named loggers; logging is off until enabled.
using System.Collections.Concurrent;

namespace Sytato.Utility.Logging
{
	/// <summary>
	/// Creates loggers.
	/// </summary>
	public static class LogManager
	{
		/// <summary>
		/// Gets the logger of the specified name.
		/// </summary>
		public static Logger GetLogger(string name)
		{
			return s_loggers.GetOrAdd(name ?? "", x => new Logger(x));
		}

		internal static volatile bool IsEnabled;

		static readonly ConcurrentDictionary<string, Logger> s_loggers = new ConcurrentDictionary<string, Logger>();
	}
}
