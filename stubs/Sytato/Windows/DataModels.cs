// Stand-in for the maker's WPF utility library: bases of view models. Only what the guide sections (011) use.
using System.Windows.Threading;

namespace Sytato.Utility.Windows
{
	/// <summary>
	/// The base of a view model bound to the thread that created it.
	/// </summary>
	public abstract class DataModel : NotifyPropertyChangedThreadAffinedBase
	{
	}

	/// <summary>
	/// The base of an object whose properties never change after construction (so PropertyChanged is never raised and
	/// it may be used on any thread).
	/// </summary>
	public abstract class NotifyPropertyChangedImmutableBase : NotifyPropertyChangedBase
	{
	}

	/// <summary>
	/// The base of a view model bound to the dispatcher of the thread that created it.
	/// </summary>
	public abstract class NotifyPropertyChangedDispatcherBase : NotifyPropertyChangedThreadAffinedBase
	{
		protected NotifyPropertyChangedDispatcherBase()
		{
			Dispatcher = Dispatcher.CurrentDispatcher;
		}

		/// <summary>
		/// The dispatcher of the owning thread.
		/// </summary>
		public Dispatcher Dispatcher { get; }
	}
}
