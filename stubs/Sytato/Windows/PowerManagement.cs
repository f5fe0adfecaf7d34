// Stand-in for the maker's Windows library: keeping the system awake. The Windows execution-state API has no
// counterpart here, so both calls do nothing.
namespace Sytato.Utility.Windows
{
	/// <summary>
	/// Keeps the system from sleeping (no-ops here).
	/// </summary>
	public static class PowerManagement
	{
		/// <summary>
		/// Keeps the system awake until the scope is disposed (no-op here).
		/// </summary>
		public static Scope PreventSystemSleep()
		{
			return Scope.Empty;
		}

		/// <summary>
		/// Resets the system idle timer (no-op here).
		/// </summary>
		public static void ResetSystemIdleTimer()
		{
		}
	}
}
