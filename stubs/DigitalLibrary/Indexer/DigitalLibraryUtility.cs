// Stand-in for the desktop program (Sytato.DigitalLibrary.Utility): the logging of the native libraries, which the
// stand-in doesn't have; both calls only log.
using Sytato.Utility.Logging;

namespace Sytato.DigitalLibrary.Utility
{
	/// <summary>
	/// Helpers for the digital library.
	/// </summary>
	public static partial class DigitalLibraryUtility
	{
		/// <summary>
		/// Turns on the logging of the native libraries.
		/// </summary>
		public static void EnableNativeLogging()
		{
			Log.Info("Native logging enabled.");
		}

		/// <summary>
		/// Turns off the logging of the native libraries.
		/// </summary>
		public static void DisableNativeLogging()
		{
			Log.Info("Native logging disabled.");
		}

		static readonly Logger Log = LogManager.GetLogger("DigitalLibraryUtility");
	}
}
