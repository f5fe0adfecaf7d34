// Stand-in for the maker's utility library: a value that can tell whether another means the same.
namespace Sytato.Utility
{
	/// <summary>
	/// A value that can tell whether another value means the same.
	/// </summary>
	public interface IHasEquivalence<T>
	{
		/// <summary>
		/// True if the other value means the same as this one.
		/// </summary>
		bool IsEquivalentTo(T other);
	}
}
