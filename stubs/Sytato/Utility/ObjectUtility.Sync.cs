// Stand-in for the maker's utility library: a null-safe hash code.
namespace Sytato.Utility
{
	public static partial class ObjectUtility
	{
		/// <summary>
		/// The object's hash code, or 0 for null.
		/// </summary>
		public static int GetHashCode(object value)
		{
			return value == null ? 0 : value.GetHashCode();
		}
	}
}
