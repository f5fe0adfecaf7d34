/*
 * Exercises the community service client against a fresh service host in each test, using two
 * clients that act as accounts 1 and 2. This lets one test check what each account may do and see.
 * Clients come from CreateClient, whose settings creator builds new request settings for every
 * request. The account id is sent as the credential user name, and a null id sends no credentials.
 * The tests check ordering, paging, counts, ETags, permissions and status codes for comments,
 * replies, reactions, notifications, feeds, notes, messages, previews, flags and visibility.
 */
using System;
using System.Linq;
using System.Net;
using CommunityServices.Client;
using CommunityServices.Models;
using Services;
using Sytato.Utility.Net;
using Xunit;

namespace Clients.Tests
{
	public sealed class CommunityServicesClientTests : IDisposable
	{
		public CommunityServicesClientTests()
		{
			m_host = ServiceHost.Start();
			// The ids 1 and 2 reappear as source and destination ids. For example, a comment
			// addressed to account 1 reaches this client's notifications.
			m_ann = CreateClient("1");
			m_bob = CreateClient("2");
		}

		public void Dispose()
		{
			m_host.Stop();
		}

		[Fact]
		public void CommentsRepliesAndReactions()
		{
			// Both comments go to the shared group destination, id 100.
			CommentDto first = m_ann.CreateComment(new CommentDto { Text = "Welcome", Destination = s_choir }).Created;
			CommentDto second = m_bob.CreateComment(new CommentDto { Text = "Thanks", Destination = s_choir }).Created;
			// A comment without a destination is BadRequest.
			Assert.True(m_ann.CreateComment(new CommentDto { Text = "No destination" }).BadRequest);
			// Ascending order lists the first comment first. Filtering by source 2 keeps only the
			// second client's comment.
			Assert.Equal(new[] { first.Id, second.Id }, m_ann.GetComments(destinationId: 100, sortOrder: ItemSortOrder.Ascending).OK.Comments.Select(x => x.Id));
			Assert.Equal(new[] { second.Id }, m_ann.GetComments(sourceId: 2).OK.Comments.Select(x => x.Id));

			ReplyDto reply = m_bob.CreateReply(new ReplyDto { ItemId = first.Id, ItemKind = ItemKind.Comment, Message = "Glad to be here" }).Created;
			// A reply to an item id that does not exist is BadRequest, not NotFound.
			Assert.True(m_bob.CreateReply(new ReplyDto { ItemId = 999, ItemKind = ItemKind.Comment, Message = "lost" }).BadRequest);
			Assert.Equal(reply.Id, m_ann.GetReplies(first.Id.Value, ItemKind.Comment).OK.Replies.Single().Id);

			ReactionDto like = new ReactionDto { ItemId = first.Id.Value, ItemKind = ItemKind.Comment, ReactionKind = ReactionKind.Like };
			Assert.NotNull(m_bob.CreateReaction(like).Created);
			// Each account may add one reaction of a kind to an item, so repeating the same
			// reaction is Conflict.
			Assert.True(m_bob.CreateReaction(like).Conflict);
			// The reaction's source is account 2, the client that made it.
			Assert.Equal(2, m_ann.GetReactions(first.Id.Value, ItemKind.Comment).OK.Reactions.Single().Source.Id);
			// This read carries counts per reaction kind and the comment's replies inline.
			CommentDto read = m_ann.GetComment(first.Id.Value, 5).OK;
			Assert.Equal(1, read.ReactionCounts[ReactionKind.Like]);
			Assert.Equal("Glad to be here", read.Replies.Replies.Single().Message);
			Assert.True(m_bob.DeleteReaction(like).NoContent);
			Assert.True(m_bob.DeleteReaction(like).NotFound);

			// A third account may not delete someone else's reply (MethodNotAllowed), but the
			// reply's author can.
			Assert.True(CreateClient("3").DeleteReply(reply.Id.Value).MethodNotAllowed);
			Assert.True(m_bob.DeleteReply(reply.Id.Value).NoContent);
			Assert.True(m_ann.DeleteComment(first.Id.Value).NoContent);
			Assert.True(m_ann.GetComment(first.Id.Value).NotFound);
			// Once deleted, a comment reads as NotFound, while deleting it again is BadRequest.
			Assert.True(m_ann.DeleteComment(first.Id.Value).BadRequest);
		}

		[Fact]
		public void NotificationsAreCountedListedAndDeleted()
		{
			// Setup gives account 1 two events from account 2: a comment addressed to it and a
			// reaction to its group comment. Account 1's reply in turn notifies account 2.
			CommentDto toAnn = m_bob.CreateComment(new CommentDto { Text = "Hi Ann", Destination = new AccountDto { Id = 1, Name = "Ann" } }).Created;
			CommentDto byAnn = m_ann.CreateComment(new CommentDto { Text = "Rehearsal moved", Destination = s_choir }).Created;
			m_bob.CreateReaction(new ReactionDto { ItemId = byAnn.Id.Value, ItemKind = ItemKind.Comment, ReactionKind = ReactionKind.Amen });
			m_ann.CreateReply(new ReplyDto { ItemId = toAnn.Id, ItemKind = ItemKind.Comment, Message = "Hi Bob" });

			// Listing the unread notifications marks them read: the unread count is 2 before the
			// listing and 0 after it.
			Assert.Equal(2, m_ann.GetNotificationCount(NotificationStatus.Unread).OK.Total);
			NotificationDto[] unread = m_ann.GetNotifications(NotificationStatus.Unread).OK.Notifications.ToArray();
			// Newest first: the reaction came after the comment, so it is listed first.
			Assert.Equal(new[] { "Reaction", "Comment" }, unread.Select(x => x.Kind.ToString()));
			Assert.Equal(0, m_ann.GetNotificationCount(NotificationStatus.Unread).OK.Total);
			// Deleting the reaction notification leaves only the comment notification under the
			// Any status.
			Assert.True(m_ann.DeleteNotification(unread[0].Id.Value).NoContent);
			Assert.Equal(NotificationKind.Comment, m_ann.GetNotifications(NotificationStatus.Any).OK.Notifications.Single().Kind);
			// The reply to account 2's comment reaches account 2 as a PostReply notification.
			Assert.Equal(NotificationKind.PostReply, m_bob.GetNotifications(NotificationStatus.Unread).OK.Notifications.Single().Kind);
		}

		[Fact]
		public void NewsFeedsOfUserGroupAndActivity()
		{
			CommentDto toChoir = m_ann.CreateComment(new CommentDto { Text = "Practice at 7", Destination = s_choir }).Created;
			CommentDto toAnn = m_bob.CreateComment(new CommentDto { Text = "See you", Destination = new AccountDto { Id = 1, Name = "Ann" } }).Created;
			NoteDto note = m_bob.CreateNote(new NoteDto { Resource = "LLS:BIBLE", Text = "Sing this", Destination = s_choir }).Created;

			// Account 1's feed holds the comment addressed to it and its own group comment, newest
			// first.
			Assert.Equal(new[] { toAnn.Id, toChoir.Id }, m_ann.GetUserItems().OK.Items.Select(x => x.Comment.Id));
			// Count 1 limits the page while Total still reports both group items. Newest first
			// means the page holds the note.
			NewsFeedItemsDto choir = m_ann.GetGroupItems(100, count: 1).OK;
			Assert.Equal(2, choir.Total);
			Assert.Equal(note.Id, choir.Items.Single().Note.Id);
			// Account 2's activity in ascending order: its comment, then its note.
			Assert.Equal(new[] { "Comment", "Note" }, m_ann.GetUserActivityItems(2, sortOrder: ItemSortOrder.Ascending).OK.Items.Select(x => x.Kind.ToString()));
			// StartBeforeId pages from before the note's id, leaving only the earlier comment.
			Assert.Equal(new[] { toAnn.Id }, m_ann.GetUserActivityItems(2, startBeforeId: (int) note.Id.Value).OK.Items.Select(x => x.Comment.Id));
			Assert.True(m_ann.GetGroupItems(404).NotFound);
			// Without credentials the user feed is MethodNotAllowed.
			Assert.True(CreateClient(null).GetUserItems().MethodNotAllowed);
		}

		[Fact]
		public void NotesOnResourcesWithAggregates()
		{
			// Two notes on the same reference at offset 100 in the group, and a third on another
			// reference at offset 900 addressed to account 2.
			NoteDto annNote = m_ann.CreateNote(NewNote("Bible.Jn3.16", 100, s_choir)).Created;
			m_bob.CreateNote(NewNote("Bible.Jn3.16", 100, s_choir));
			m_bob.CreateNote(NewNote("Bible.Ro8.28", 900, new AccountDto { Id = 2, Name = "Bob" }));
			// A note without a resource is refused as MethodNotAllowed.
			Assert.True(m_ann.CreateNote(new NoteDto { Text = "no resource", Destination = s_choir }).MethodNotAllowed);

			// Filtering by that one reference returns both authors' notes on it.
			Assert.Equal(2, m_ann.GetNotes("LLS:ESV", null, new[] { "Bible.Jn3.16" }, null, null, null).OK.Notes.Count());
			// With the further filters and count 1, only the note created first is returned.
			Assert.Equal(new[] { annNote.Id }, m_ann.GetNotes("LLS:ESV", "1", null, 50, 100, new[] { 100 }, count: 1).OK.Notes.Select(x => x.Id));
			// The resource is required, and without it the query is BadRequest.
			Assert.True(m_ann.GetNotes(null, null, null, null, null, null).BadRequest);
			Assert.Equal("Bible.Jn3.16", m_bob.GetNote(annNote.Id.Value, null).OK.Reference.Raw);

			// Notes are grouped by position: two at the shared reference and one at the other.
			// Each position also says whether the caller has a note there.
			var aggregate = m_ann.GetAggregateNoteInformation("LLS:ESV", "1", null, null, null);
			Assert.Equal(new[] { 2, 1 }, aggregate.OK.Positions.Select(x => x.Count));
			Assert.True(aggregate.OK.Positions.First().CurrentAccountHasNote);
			// Sending the ETag back gives NotModified while nothing has changed. Adding a
			// destination filter (100) with the same ETag still returns a body.
			Assert.True(m_ann.GetAggregateNoteInformation("LLS:ESV", "1", null, null, null, eTag: aggregate.ETag).NotModified);
			Assert.True(m_ann.GetAggregateNoteInformation("LLS:ESV", "1", null, null, null, new[] { 100 }, aggregate.ETag).OK != null);

			// Two notes went to group 100 and one to account 2. The pairs are sorted as strings,
			// so the check does not depend on the order the service returns them in.
			Assert.Equal(new[] { "100:2", "2:1" }, m_ann.GetAggregateNoteCounts("LLS:ESV", "1", null, null, null).OK.Items.Select(x => x.DestinationId + ":" + x.Count).OrderBy(x => x));
			// The destination ids come back as 2 and then 100.
			Assert.Equal(new[] { 2, 100 }, m_ann.GetDestinationIds("LLS:ESV", "1").OK.DestinationIds);
			// Only the author may delete a note.
			Assert.True(m_bob.DeleteNote(annNote.Id.Value).MethodNotAllowed);
			Assert.True(m_ann.DeleteNote(annNote.Id.Value).NoContent);
			// Deleting a note changes the aggregate's ETag, so the old tag no longer matches.
			Assert.NotEqual(aggregate.ETag, m_ann.GetAggregateNoteInformation("LLS:ESV", "1", null, null, null, eTag: aggregate.ETag).ETag);
		}

		[Fact]
		public void MessagesAndTheirReplies()
		{
			MessageDto message = m_ann.CreateMessage(new MessageDto { Text = "Lunch?", Destinations = new[] { new AccountDto { Id = 2, Name = "Bob" } } }).Created;
			// A message needs at least one destination, and without one it is BadRequest.
			Assert.True(m_ann.CreateMessage(new MessageDto { Text = "To nobody" }).BadRequest);

			// The recipient sees the new message as Unread.
			MessageDto bobsView = m_bob.GetMessageList().OK.Messages.Single();
			Assert.Equal(MessageKindDto.Unread, bobsView.MessageKind);
			Assert.Equal("Lunch?", m_bob.GetMessage(message.Id.Value).OK.Text);
			// An account that is neither sender nor recipient gets NotFound rather than a
			// permission status.
			Assert.True(CreateClient("3").GetMessage(message.Id.Value).NotFound);

			MessageReplyDto reply = m_bob.CreateMessageReply(message.Id.Value, new MessageReplyDto { Text = "Sure" }).Created;
			// A reply to an unknown message id is NotFound.
			Assert.True(m_bob.CreateMessageReply(999, new MessageReplyDto { Text = "lost" }).NotFound);
			Assert.Equal(reply.Id, m_ann.GetMessageReplyList(message.Id.Value, 0, 10).OK.Replies.Single().Id);
			// After the reply the sender sees the message as Unread until MarkMessageRead turns it
			// Read.
			Assert.Equal(MessageKindDto.Unread, m_ann.GetMessage(message.Id.Value).OK.MessageKind);
			Assert.True(m_ann.MarkMessageRead(message.Id.Value, 2).NoContent);
			Assert.Equal(MessageKindDto.Read, m_ann.GetMessage(message.Id.Value).OK.MessageKind);
			Assert.True(m_ann.MarkMessageRead(999, 1).NotFound);
		}

		[Fact]
		public void UrlPreviewFlaggingAndVisibility()
		{
			PreviewDto preview = m_ann.GetUrlPreview("http://example.org/articles/grace").OK;
			// The asserted title equals the last path segment of the URL.
			Assert.Equal("grace", preview.Metadata.Data["title"]);
			// A string that is not a URL is BadRequest.
			Assert.True(m_ann.GetUrlPreview("not a url").BadRequest);

			CommentDto comment = m_ann.CreateComment(new CommentDto { Text = "Spam?", Destination = s_choir }).Created;
			// Each account may flag an item once. The count goes to 1, a repeat by the same
			// account is MethodNotAllowed, and a third account raises the count to 2.
			Assert.Equal(1, m_bob.FlagItem(comment.Id.Value, ItemKind.Comment).Created.FlagCount);
			Assert.True(m_bob.FlagItem(comment.Id.Value, ItemKind.Comment).MethodNotAllowed);
			Assert.Equal(2, CreateClient("3").FlagItem(comment.Id.Value, ItemKind.Comment).Created.FlagCount);
			// Flagging a missing item is NotFound.
			Assert.True(m_bob.FlagItem(999, ItemKind.Note).NotFound);

			// Visibility of group 100 reports its name and a user count.
			VisibilityDto visibility = m_ann.GetAccountVisibility(100).OK;
			Assert.Equal("Choir", visibility.AccountName);
			Assert.Equal(1, visibility.UserCount);
			Assert.True(m_ann.GetAccountVisibility(404).NotFound);
		}

		[Fact]
		public void ClientRejectsBothRequestSettingsAndTheirCreator()
		{
			// Both a fixed RequestSettings and a RequestSettingsCreator are set, a pair the
			// constructor refuses with ArgumentException.
			CommunityServicesClientSettings settings = new CommunityServicesClientSettings { RequestSettings = new WebServiceRequestSettings(), RequestSettingsCreator = () => new WebServiceRequestSettings() };

			Assert.Throws<ArgumentException>(() => new CommunityServicesClient(m_host.GetServiceUri("community"), settings));
		}

		/// <summary>
		/// Binds each client to one account id through the credential user name. A null id builds
		/// settings without credentials, which the tests use for calls with no account.
		/// </summary>
		private CommunityServicesClient CreateClient(string accountId)
		{
			// the creator runs for each request
			return new CommunityServicesClient(m_host.GetServiceUri("community"), new CommunityServicesClientSettings
			{
				RequestSettingsCreator = () => new WebServiceRequestSettings { Credentials = accountId == null ? null : new NetworkCredential(accountId, "secret") },
			});
		}

		/// <summary>
		/// Every note uses the same resource and version, so the aggregate and destination queries
		/// in the note test see all of them.
		/// </summary>
		private static NoteDto NewNote(string reference, int offset, AccountDto destination)
		{
			return new NoteDto { Resource = "LLS:ESV", Version = "1", Reference = new ReferenceDto { Raw = reference, Text = reference }, ResourceOffset = offset, Text = "note", Destination = destination };
		}

		/// <summary>
		/// The group destination shared by the tests. Its id, 100, is what the feed, filter and
		/// visibility queries use.
		/// </summary>
		static readonly AccountDto s_choir = new AccountDto { Id = 100, Name = "Choir", Kind = AccountKind.Group };

		readonly ServiceHost m_host;
		readonly CommunityServicesClient m_ann;
		readonly CommunityServicesClient m_bob;
	}
}
