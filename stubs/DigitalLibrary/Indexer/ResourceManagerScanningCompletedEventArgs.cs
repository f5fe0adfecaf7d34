// Stand-in for the desktop program (Sytato.DigitalLibrary): the end of a resource discovery.
using System;

namespace Sytato.DigitalLibrary
{
	/// <summary>
	/// The end of a resource discovery.
	/// </summary>
	public class ResourceManagerScanningCompletedEventArgs : EventArgs
	{
		/// <summary>
		/// Creates the arguments.
		/// </summary>
		public ResourceManagerScanningCompletedEventArgs(ResourceManagerScanResult result)
		{
			Result = result;
		}

		/// <summary>
		/// How the discovery ended.
		/// </summary>
		public ResourceManagerScanResult Result { get; }
	}
}
