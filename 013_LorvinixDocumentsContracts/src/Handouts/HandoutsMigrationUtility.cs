/*
 * Turns a zero-based position into a rank: index 2 gives three default rank gaps.
 */
namespace Lorvinix.Documents.Contracts.Handouts
{
    public static class HandoutsMigrationUtility
    {
        public static long GetRankFromPositionIndex(long positionIndex)
        {
            return (positionIndex + 1) * HandoutSyncItem.DefaultRankGap;
        }
    }
}
