/*
 * Carries a reply with message text, URL, timestamps, author and metadata; ItemId and ItemKind
 * name a related item and are both nullable. It implements IHasReactions but not IHasReplies, so
 * in this model a reply holds no nested replies.
 */
using System;
using System.Collections.Generic;

namespace CommunityServices.Models
{
  public class ReplyDto: IHasReactions
  {
    #region properties
    public long? Id { get; set; }

    public long? ItemId { get; set; }

    public ItemKind? ItemKind { get; set; }

    public string Message { get; set; }

    public string Url { get; set; }

    public DateTime? CreatedDate { get; set; }

    public DateTime? ModifiedDate { get; set; }

    public AccountDto Source { get; set; }

    public IDictionary<ReactionKind, Int32> ReactionCounts { get; set; }

    public AvailableActionsDto AvailableActions { get; set; }

    public IEnumerable<ContentMetadataDto> Metadata { get; set; }
    #endregion
  }
}
