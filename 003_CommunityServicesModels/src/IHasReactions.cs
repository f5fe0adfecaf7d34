/*
 * Shared contract for items that expose reaction counts and allowed actions.
 */
using System;
using System.Collections.Generic;

namespace CommunityServices.Models
{
  public interface IHasReactions
  {
    IDictionary<ReactionKind, Int32> ReactionCounts { get; set; }

    AvailableActionsDto AvailableActions { get; set; }
  }
}
