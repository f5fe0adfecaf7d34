/*
 * Converts a zero-based position into a rank spaced by DefaultRankGap.
 */
namespace Lorvinix.Documents.Contracts.SelfTests
{
	public static class SelfTestsMigrationUtility
	{
		public static long GetRankFromPositionIndex(long positionIndex)
		{
			return (positionIndex + 1) * SelfTestSyncItem.DefaultRankGap;
		}
	}
}
