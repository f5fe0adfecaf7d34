/*
 * Carries one reaction of a given kind on the item named by ItemId and ItemKind, with timestamps
 * and source and destination accounts. It also has reaction counts and allowed actions matching
 * the IHasReactions members, but does not declare that interface.
 */
using System;
using System.Collections.Generic;

namespace CommunityServices.Models
{
  public class ReactionDto
  {
    #region properties
    public long? Id { get; set; }

    public long ItemId { get; set; }

    public ItemKind ItemKind { get; set; }

    public ReactionKind ReactionKind { get; set; }

    public DateTime? CreatedDate { get; set; }

    public DateTime? ModifiedDate { get; set; }

    public AccountDto Source { get; set; }

    public AccountDto Destination { get; set; }

    public IDictionary<ReactionKind, Int32> ReactionCounts { get; set; }

    public AvailableActionsDto AvailableActions { get; set; }
    #endregion
  }
}
