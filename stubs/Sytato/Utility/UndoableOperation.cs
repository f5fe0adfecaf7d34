// Stand-in for the maker's utility library: an operation that the host's undo stack can do and undo. The guide
// sections (011) only pass it on to the host.
namespace Sytato.Utility
{
	/// <summary>
	/// An operation that can be undone.
	/// </summary>
	public abstract class UndoableOperation
	{
		/// <summary>
		/// Does (or redoes) the operation.
		/// </summary>
		public abstract void Execute();

		/// <summary>
		/// Undoes the operation.
		/// </summary>
		public abstract void Undo();
	}
}
