// Stand-in for the maker's WPF utility library: behaviors (commands a view binds to). Only what the guide sections
// (011) use.
using System;

namespace Sytato.Utility.Windows
{
	/// <summary>
	/// Something a view can ask the model to do.
	/// </summary>
	public interface IBehavior
	{
		/// <summary>
		/// True if the behavior can be executed with the parameter now.
		/// </summary>
		bool CanExecute(object parameter);

		/// <summary>
		/// Executes the behavior with the parameter.
		/// </summary>
		void Execute(object parameter);
	}

	/// <summary>
	/// A behavior that runs an action (when its condition, if any, holds).
	/// </summary>
	public class Behavior : IBehavior
	{
		public Behavior(Action execute)
			: this(execute, null)
		{
		}

		public Behavior(Action execute, Func<bool> canExecute)
		{
			m_execute = execute ?? throw new ArgumentNullException(nameof(execute));
			m_canExecute = canExecute;
		}

		public bool CanExecute(object parameter)
		{
			return m_canExecute == null || m_canExecute();
		}

		/// <summary>
		/// Runs the action; the parameter is ignored.
		/// </summary>
		public void Execute(object parameter)
		{
			m_execute();
		}

		readonly Action m_execute;
		readonly Func<bool> m_canExecute;
	}

	/// <summary>
	/// A behavior that runs an action with a parameter of type T.
	/// </summary>
	public class Behavior<T> : IBehavior
	{
		public Behavior(Action<T> execute)
			: this(execute, null)
		{
		}

		public Behavior(Action<T> execute, Func<T, bool> canExecute)
		{
			m_execute = execute ?? throw new ArgumentNullException(nameof(execute));
			m_canExecute = canExecute;
		}

		public bool CanExecute(object parameter)
		{
			return (parameter == null || parameter is T) && (m_canExecute == null || m_canExecute((T) (parameter ?? default(T))));
		}

		/// <summary>
		/// Runs the action with the parameter (default(T) for null).
		/// </summary>
		public void Execute(object parameter)
		{
			m_execute(parameter == null ? default(T) : (T) parameter);
		}

		readonly Action<T> m_execute;
		readonly Func<T, bool> m_canExecute;
	}

	/// <summary>
	/// Helpers for behaviors.
	/// </summary>
	public static class BehaviorUtility
	{
		/// <summary>
		/// Executes the behavior (with no parameter) if there is one and it can be executed; returns whether it was.
		/// </summary>
		public static bool TryExecute(this IBehavior behavior)
		{
			return TryExecute(behavior, null);
		}

		/// <summary>
		/// Executes the behavior with the parameter if there is one and it can be executed; returns whether it was.
		/// </summary>
		public static bool TryExecute(this IBehavior behavior, object parameter)
		{
			if (behavior == null || !behavior.CanExecute(parameter))
				return false;
			behavior.Execute(parameter);
			return true;
		}
	}
}
