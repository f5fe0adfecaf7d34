namespace Lorvinix.Documents.Contracts.SyntaxSearches
{
	public static class SyntaxSearchesMigrationUtility
	{
		/// <summary>
		/// Converts a position index to Rank used by the service api.
		/// </summary>
		/// <param name="positionIndex">The position index.</param>
		/// <returns>Rank.</returns>
		public static long GetRankFromPositionIndex(long positionIndex)
		{
			return (positionIndex + 1) * SyntaxSearchSyncItem.DefaultRankGap;
		}
	}
}
