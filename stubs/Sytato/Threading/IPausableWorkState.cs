// Stand-in for the maker's threading library: the state of a piece of work that may be paused as well as cancelled.
namespace Sytato.Utility.Threading
{
	/// <summary>
	/// The state of a piece of work that may be paused.
	/// </summary>
	public interface IPausableWorkState : IWorkState
	{
		/// <summary>
		/// Blocks while the work is paused; returns at once if it is cancelled.
		/// </summary>
		void WaitWhilePaused();
	}
}
