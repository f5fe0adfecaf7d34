namespace Lorvinix.Documents.Contracts.Favorites
{
	public static class FavoritesUtility
	{
		/// <summary>
		///     The default difference between two consecutive favorite ranks.
		/// </summary>
		public static readonly long DefaultRankGap = 1000000000;
	}
}
