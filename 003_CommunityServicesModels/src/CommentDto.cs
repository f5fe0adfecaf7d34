/*
 * Carries one comment with its text, kind, timestamps, source and destination accounts, replies,
 * reaction counts, allowed actions and metadata. It implements IHasReactions and IHasReplies, as
 * NoteDto also does, so both can be handled through those interfaces.
 */
using System;
using System.Collections.Generic;

namespace CommunityServices.Models
{
  public class CommentDto: IHasReactions, IHasReplies
  {
    #region properties
    public long? Id { get; set; }

    public string Text { get; set; }

    public string Url { get; set; }

    public CommentKind Kind { get; set; }

    public DateTime? CreatedDate { get; set; }

    public DateTime? ModifiedDate { get; set; }

    public ReplyCollectionDto Replies { get; set; }

    public AccountDto Source { get; set; }

    public AccountDto Destination { get; set; }

    public IDictionary<ReactionKind, Int32> ReactionCounts { get; set; }

    public AvailableActionsDto AvailableActions { get; set; }

    public IEnumerable<ContentMetadataDto> Metadata { get; set; }

    /// <summary>
    /// Flags value where None is 0 and Twitter is 1; null leaves it unset.
    /// </summary>
    public LinkedAccountKind? CrossPostToAccounts { get; set; }
    #endregion
  }
}
