/*
 * Enumerates reaction types; Amen is 0, the default value.
 */
namespace CommunityServices.Models
{
  public enum ReactionKind
  {
    Amen,
    Like,
    Praying,
    Agree,
    PraiseTheLord,
    StandFirm
  }
}
