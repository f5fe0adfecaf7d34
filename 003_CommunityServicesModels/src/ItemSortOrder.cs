/*
 * Sort direction for item lists; Descending is 0, so it is the default value.
 */
namespace CommunityServices.Models
{
  public enum ItemSortOrder
  {
    Descending,
    Ascending
  }
}
