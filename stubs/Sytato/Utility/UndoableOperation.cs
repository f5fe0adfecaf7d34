// Stand-in for the maker's utility library: an operation that the host's undo stack can do and undo. The guide
// sections (011) only pass a callback that takes one on to the host, so nothing of it is used here.
namespace Sytato.Utility
{
	/// <summary>
	/// An operation that can be undone.
	/// </summary>
	public abstract class UndoableOperation
	{
	}
}
