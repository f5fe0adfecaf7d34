namespace Lorvinix.Documents.Contracts.Shortcuts
{
    /// <summary>
    /// Utility methods for migrating favorites documents to shortcuts documents.
    /// </summary>
    public static class ShortcutsMigrationUtility
    {
        /// <summary>
        /// Computes the rank that corresponds to a given index within a list.
        /// </summary>
        /// <param name="positionIndex">The index.</param>
        /// <returns>The rank corresponding to that index within a list.</returns>
        public static long GetRankFromPositionIndex(long positionIndex)
        {
            // Ranks are spaced by DefaultRankGap, leaving room between neighbours; index 0 maps to
            // one gap and index 2 to three gaps.
            return (positionIndex + 1) * ShortcutsSyncItem.DefaultRankGap;
        }
    }
}
