/*
 * Two ways to show a word find; WordList, at 0, is the enum's default.
 */
namespace Lorvinix.Documents.Contracts.WordFinds
{
    public enum WordFindDisplay
    {
        WordList,
        Passage,
    }
}
