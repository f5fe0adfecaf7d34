/*
 * Four word find sizes with implicit values 0 through 3, rising from Small to ExtraLarge.
 */
namespace Lorvinix.Documents.Contracts.WordFinds
{
    public enum WordFindSize
    {
        Small,
        Medium,
        Large,
        ExtraLarge,
    }
}
