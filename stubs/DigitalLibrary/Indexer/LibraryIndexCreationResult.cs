// Stand-in for the desktop program (Sytato.SearchEngine): how building an index ended.
namespace Sytato.SearchEngine
{
	/// <summary>
	/// How building an index ended.
	/// </summary>
	public enum LibraryIndexCreationResult
	{
		Success,
		Cancelled,
		OutOfDiskSpace,
	}
}
