// Stand-in for the maker's NLog set-up: turns the loggers of Sytato.Utility.Logging on.
namespace NLog
{
	/// <summary>
	/// Enables logging.
	/// </summary>
	public static class SytatoLogging
	{
		/// <summary>
		/// Turns logging on.
		/// </summary>
		public static void Enable()
		{
			Sytato.Utility.Logging.LogManager.IsEnabled = true;
		}
	}
}
