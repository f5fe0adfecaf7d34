/*
 * Boolean flags for edit, delete and reply, plus per-reaction-kind flags for adding and removing
 * reactions.
 */
using System.Collections.Generic;

namespace CommunityServices.Models
{
  public class AvailableActionsDto
  {
    #region properties
    public bool Edit { get; set; }

    public bool Delete { get; set; }

    public bool Reply { get; set; }

    public IDictionary<ReactionKind, bool> Reactions { get; set; }

    public IDictionary<ReactionKind, bool> UnReactions { get; set; }
    #endregion
  }
}
