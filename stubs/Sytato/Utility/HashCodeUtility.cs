// Stand-in for the maker's utility library: combining hash codes.
namespace Sytato.Utility
{
	/// <summary>
	/// Helpers for hash codes.
	/// </summary>
	public static partial class HashCodeUtility
	{
		/// <summary>
		/// One hash code from several, in which the order matters.
		/// </summary>
		public static int CombineHashCodes(params int[] hashCodes)
		{
			unchecked
			{
				int nHash = 17;
				foreach (int nHashCode in hashCodes)
					nHash = nHash * 31 + nHashCode;
				return nHash;
			}
		}
	}
}
