namespace Lorvinix.Documents.Contracts.WordFinds
{
    /// <summary>
    /// The line a word lies on in the grid, whichever way it reads along it.
    /// </summary>
    public enum WordDirection
    {
        Horizontal,
        Vertical,
        DiagonalDown,
        DiagonalUp,
    }
}
