// Stand-in for the maker's utility library: event arguments that carry one value.
using System;

namespace Sytato.Utility
{
	/// <summary>
	/// Event arguments with a value.
	/// </summary>
	public class GenericEventArgs<T> : EventArgs
	{
		public GenericEventArgs(T value)
		{
			Value = value;
		}

		/// <summary>
		/// The value.
		/// </summary>
		public T Value { get; }
	}
}
