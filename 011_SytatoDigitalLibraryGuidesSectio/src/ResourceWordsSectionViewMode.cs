/*
 * Lists the three ways a resource words section can be viewed: Tags, Cloud and List.
 */
namespace Sytato.DigitalLibrary.Guides.Sections
{
    [Sytato.Utility.ObjectiveCVisible]
    public enum ResourceWordsSectionViewMode
        {
            Tags,
            Cloud,
            List
        }
}
