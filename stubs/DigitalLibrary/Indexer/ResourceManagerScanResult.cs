// Stand-in for the desktop program (Sytato.DigitalLibrary): how a resource discovery ended.
namespace Sytato.DigitalLibrary
{
	/// <summary>
	/// How a resource discovery ended.
	/// </summary>
	public enum ResourceManagerScanResult
	{
		Success,
		Cancelled,
		OutOfDiskSpace,
	}
}
