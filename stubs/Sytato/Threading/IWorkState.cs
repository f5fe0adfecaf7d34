// Stand-in for the maker's threading library: the state of a piece of work that may be cancelled.
namespace Sytato.Utility.Threading
{
	/// <summary>
	/// The state of a piece of work.
	/// </summary>
	public interface IWorkState
	{
		/// <summary>
		/// True if the work has been cancelled.
		/// </summary>
		bool Canceled { get; }
	}
}
