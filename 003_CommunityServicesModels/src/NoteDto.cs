/*
 * Carries a note tied to a resource and version: text, title, reference, optional offset and
 * selection length, plus source, destination, creation date, replies and reactions. Like
 * CommentDto, it implements both IHasReactions and IHasReplies.
 */
using System;
using System.Collections.Generic;

namespace CommunityServices.Models
{
	public sealed class NoteDto: IHasReactions, IHasReplies
	{
		#region properties
    public long? Id { get; set; }

    public String Resource { get; set; }

    public String Version { get; set; }

    public String Text { get; set; }

    public String Title { get; set; }

    public ReferenceDto Reference { get; set; }

    /// <summary>
    /// Nullable, as is SelectionLength, so a note may carry no position.
    /// </summary>
    public int? ResourceOffset { get; set; }

    public int? SelectionLength { get; set; }

    public AccountDto Source { get; set; }

    public AccountDto Destination { get; set; }

    public DateTime? CreatedDate { get; set; }

    public ReplyCollectionDto Replies { get; set; }

    public IDictionary<ReactionKind, Int32> ReactionCounts { get; set; }

    public AvailableActionsDto AvailableActions { get; set; }
    #endregion
	}
}
