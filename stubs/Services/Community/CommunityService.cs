// Stand-in for the remote community services (005): comments, replies, reactions, notifications, news feeds, notes on
// resources, messages, URL previews, flagged items and account visibility, kept in memory.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using CommunityServices.Models;

namespace Services.Community
{
	/// <summary>
	/// The community services under /community/. The calling account is the user name (an account id) of the request's
	/// Basic credentials (WebServiceRequestSettings.Credentials); an item sent with a Source is posted by that account.
	/// Every item posted to an account, and every reply, reaction or message to an account, notifies that account.
	/// </summary>
	public sealed class CommunityService : Service
	{
		public override string Prefix => "community";

		public override ServiceResult Handle(ServiceRequest r)
		{
			return HandleComments(r) ?? HandleNotifications(r) ?? HandleNewsFeeds(r) ?? HandleNotes(r) ?? HandleMessages(r) ?? HandleOthers(r);
		}

		private ServiceResult HandleComments(ServiceRequest r)
		{
			if (r.Is("POST", "comments"))
			{
				CommentDto comment = r.ReadJson<CommentDto>();
				if (comment == null || (string.IsNullOrEmpty(comment.Text) && string.IsNullOrEmpty(comment.Url)) || comment.Destination?.Id == null || Poster(r, comment.Source) == null)
					return Status(HttpStatusCode.BadRequest);
				comment.Id = m_nextId++;
				comment.Source = Poster(r, comment.Source);
				comment.Destination = Remember(comment.Destination);
				comment.CreatedDate = comment.ModifiedDate = DateTime.UtcNow;
				m_comments.Add(comment.Id.Value, comment);
				Notify(comment.Destination.Id, NotificationKind.Comment, comment.Id, comment.Source, comment.Text);
				return ServiceResult.Created(Fill(comment, 0));
			}
			if (r.Is("GET", "comments"))
			{
				IEnumerable<CommentDto> comments = m_comments.Values;
				if (r.IntQuery("destinationId") != null)
					comments = comments.Where(x => x.Destination.Id == r.IntQuery("destinationId"));
				if (r.IntQuery("sourceId") != null)
					comments = comments.Where(x => x.Source.Id == r.IntQuery("sourceId"));
				List<CommentDto> list = Sort(comments, x => x.Id.Value, r).ToList();
				List<CommentDto> page = Page(list, r.IntQuery("start"), r.IntQuery("count")).Select(x => Fill(x, r.IntQuery("repliesCount") ?? 0)).ToList();
				return ServiceResult.Ok(new CommentCollectionDto { Comments = page.AsReadOnly(), Count = page.Count, Start = r.IntQuery("start"), Total = list.Count });
			}
			if (r.Is("GET", "comments/{id}"))
			{
				CommentDto comment;
				return m_comments.TryGetValue(LongArg(r), out comment) ? ServiceResult.Ok(Fill(comment, r.IntQuery("repliesCount") ?? 0)) : ServiceResult.NotFound();
			}
			if (r.Is("DELETE", "comments/{id}"))
			{
				CommentDto comment;
				if (!m_comments.TryGetValue(LongArg(r), out comment))
					return Status(HttpStatusCode.BadRequest);
				if (!MayDelete(r, comment.Source, comment.Destination))
					return Status(HttpStatusCode.MethodNotAllowed);
				m_comments.Remove(comment.Id.Value);
				return ServiceResult.NoContent();
			}
			if (r.Is("POST", "replies"))
			{
				ReplyDto reply = r.ReadJson<ReplyDto>();
				AccountDto itemSource = reply?.ItemId == null || reply.ItemKind == null ? null : ItemSource(reply.ItemId.Value, reply.ItemKind.Value);
				if (itemSource == null || string.IsNullOrEmpty(reply.Message) || Poster(r, reply.Source) == null)
					return Status(HttpStatusCode.BadRequest);
				reply.Id = m_nextId++;
				reply.Source = Poster(r, reply.Source);
				reply.CreatedDate = reply.ModifiedDate = DateTime.UtcNow;
				m_replies.Add(reply.Id.Value, reply);
				Notify(itemSource.Id, NotificationKind.PostReply, reply.ItemId, reply.Source, reply.Message);
				return ServiceResult.Created(FillReply(reply));
			}
			if (r.Is("GET", "replies"))
			{
				if (r.Query["itemId"] == null || r.Query["itemKind"] == null)
					throw new BadRequestException("itemId and itemKind are required.");
				IEnumerable<ReplyDto> replies = Replies(long.Parse(r.Query["itemId"]), ParseEnum<ItemKind>(r.Query["itemKind"]));
				if (r.IntQuery("startAfterId") != null)
					replies = replies.Where(x => x.Id > r.IntQuery("startAfterId"));
				List<ReplyDto> list = replies.ToList();
				List<ReplyDto> page = Page(list, r.IntQuery("start"), r.IntQuery("count")).Select(FillReply).ToList();
				return ServiceResult.Ok(new ReplyCollectionDto { Replies = page.AsReadOnly(), Count = page.Count, Start = r.IntQuery("start"), Total = list.Count });
			}
			if (r.Is("DELETE", "replies/{id}"))
			{
				ReplyDto reply;
				if (!m_replies.TryGetValue(LongArg(r), out reply))
					return Status(HttpStatusCode.BadRequest);
				if (!MayDelete(r, reply.Source, null))
					return Status(HttpStatusCode.MethodNotAllowed);
				m_replies.Remove(reply.Id.Value);
				return ServiceResult.NoContent();
			}
			if (r.Is("POST", "reactions"))
			{
				ReactionDto reaction = r.ReadJson<ReactionDto>();
				AccountDto itemSource = reaction == null ? null : ItemSource(reaction.ItemId, reaction.ItemKind);
				if (itemSource == null)
					return Status(HttpStatusCode.BadRequest);
				AccountDto source = Poster(r, reaction.Source);
				if (source == null)
					return Status(HttpStatusCode.MethodNotAllowed);
				if (FindReaction(reaction, source) != null)
					return Status(HttpStatusCode.Conflict);
				reaction.Id = m_nextId++;
				reaction.Source = source;
				reaction.Destination = itemSource;
				reaction.CreatedDate = reaction.ModifiedDate = DateTime.UtcNow;
				m_reactions.Add(reaction);
				Notify(itemSource.Id, NotificationKind.Reaction, reaction.ItemId, source, reaction.ReactionKind.ToString());
				reaction.ReactionCounts = ReactionCounts(reaction.ItemId, reaction.ItemKind);
				return ServiceResult.Created(reaction);
			}
			if (r.Is("GET", "reactions"))
			{
				if (r.Query["itemId"] == null || r.Query["itemKind"] == null)
					throw new BadRequestException("itemId and itemKind are required.");
				long itemId = long.Parse(r.Query["itemId"]);
				ItemKind itemKind = ParseEnum<ItemKind>(r.Query["itemKind"]);
				return ServiceResult.Ok(new ReactionCollectionDto { Reactions = m_reactions.Where(x => x.ItemId == itemId && x.ItemKind == itemKind).ToList().AsReadOnly() });
			}
			if (r.Is("DELETE", "reactions"))
			{
				ReactionDto reaction = r.ReadJson<ReactionDto>();
				if (reaction == null)
					return Status(HttpStatusCode.BadRequest);
				AccountDto source = Poster(r, reaction.Source);
				if (source == null)
					return Status(HttpStatusCode.MethodNotAllowed);
				ReactionDto existing = FindReaction(reaction, source);
				if (existing == null)
					return ServiceResult.NotFound();
				m_reactions.Remove(existing);
				return ServiceResult.NoContent();
			}
			return null;
		}

		private ServiceResult HandleNotifications(ServiceRequest r)
		{
			if (r.Is("GET", "notifications/count") || r.Is("GET", "notifications"))
			{
				NotificationStatus status = r.Query["status"] == null ? NotificationStatus.Any : ParseEnum<NotificationStatus>(r.Query["status"]);
				int? accountId = CallerId(r);
				List<NotificationDto> list = m_notifications.Where(x => x.Item1 == accountId && (status == NotificationStatus.Any || x.Item2.Status == status)).Select(x => x.Item2).OrderByDescending(x => x.Id).ToList();
				if (r.Path.EndsWith("count", StringComparison.OrdinalIgnoreCase))
					return ServiceResult.Ok(new NotificationCollectionDto { Count = list.Count, Total = list.Count });
				NotificationCollectionDto result = new NotificationCollectionDto { Notifications = list.Select(Copy).ToList().AsReadOnly(), Count = list.Count, Total = list.Count };
				// a listed notification has been seen
				foreach (NotificationDto notification in list)
					notification.Status = NotificationStatus.Read;
				return ServiceResult.Ok(result);
			}
			if (r.Is("DELETE", "notifications/{id}"))
			{
				int? accountId = CallerId(r);
				m_notifications.RemoveAll(x => x.Item1 == accountId && x.Item2.Id == LongArg(r));
				return ServiceResult.NoContent();
			}
			return null;
		}

		private ServiceResult HandleNewsFeeds(ServiceRequest r)
		{
			IEnumerable<NewsFeedItemDto> items;
			if (r.Is("GET", "newsfeed"))
			{
				int? accountId = CallerId(r);
				if (accountId == null)
					return Status(HttpStatusCode.MethodNotAllowed);
				items = NewsFeedItems(x => x.Source.Id == accountId || x.Destination.Id == accountId);
			}
			else if (r.Is("GET", "groups/{id}/newsfeed"))
			{
				if (!m_accounts.ContainsKey(r.IntArg("id") ?? 0))
					return ServiceResult.NotFound();
				items = NewsFeedItems(x => x.Destination.Id == r.IntArg("id"));
			}
			else if (r.Is("GET", "users/{id}/activity"))
			{
				if (!m_accounts.ContainsKey(r.IntArg("id") ?? 0))
					return ServiceResult.NotFound();
				items = NewsFeedItems(x => x.Source.Id == r.IntArg("id"));
			}
			else
			{
				return null;
			}

			if (r.IntQuery("startAfterId") != null)
				items = items.Where(x => ItemId(x) > r.IntQuery("startAfterId"));
			if (r.IntQuery("startBeforeId") != null)
				items = items.Where(x => ItemId(x) < r.IntQuery("startBeforeId"));
			if (r.Query["startDateTime"] != null)
			{
				DateTime start = DateTime.Parse(r.Query["startDateTime"], System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal);
				items = items.Where(x => (x.Comment?.CreatedDate ?? x.Note.CreatedDate) >= start);
			}
			List<NewsFeedItemDto> list = Sort(items, ItemId, r).ToList();
			int repliesCount = r.IntQuery("repliesCount") ?? 0;
			NewsFeedItemDto[] page = Page(list, r.IntQuery("start"), r.IntQuery("count"))
				.Select(x => x.Comment != null ? new NewsFeedItemDto { Kind = NewsFeedItemKind.Comment, Comment = Fill(x.Comment, repliesCount) } : new NewsFeedItemDto { Kind = NewsFeedItemKind.Note, Note = FillNote(x.Note, repliesCount) }).ToArray();
			return ServiceResult.Ok(new NewsFeedItemsDto { Items = page, Count = page.Length, Start = r.IntQuery("start"), Total = list.Count });
		}

		private ServiceResult HandleNotes(ServiceRequest r)
		{
			if (r.Is("POST", "notes"))
			{
				NoteDto note = r.ReadJson<NoteDto>();
				AccountDto source = note == null ? null : Poster(r, note.Source);
				if (source == null || string.IsNullOrEmpty(note.Resource) || note.Destination?.Id == null)
					return Status(HttpStatusCode.MethodNotAllowed);
				note.Id = m_nextId++;
				note.Source = source;
				note.Destination = Remember(note.Destination);
				note.CreatedDate = DateTime.UtcNow;
				m_notes.Add(note.Id.Value, note);
				Notify(note.Destination.Id, NotificationKind.Note, note.Id, source, note.Title ?? note.Text);
				return ServiceResult.Created(FillNote(note, 0));
			}
			if (r.Is("GET", "notes"))
			{
				List<NoteDto> list = FindNotes(r, true).OrderBy(x => x.Id).ToList();
				List<NoteDto> page = Page(list, r.IntQuery("start"), r.IntQuery("count")).Select(x => FillNote(x, r.IntQuery("repliesCount") ?? 0)).ToList();
				return ServiceResult.Ok(new NoteCollectionDto { Notes = page, Count = page.Count, Start = r.IntQuery("start"), Total = list.Count });
			}
			if (r.Is("GET", "notes/aggregate"))
			{
				int? accountId = CallerId(r);
				NotePositionCollectionDto positions = new NotePositionCollectionDto
				{
					Positions = FindNotes(r, true).GroupBy(x => Tuple.Create(x.Reference?.Raw, x.ResourceOffset)).OrderBy(x => x.Key.Item2).ThenBy(x => x.Key.Item1, StringComparer.Ordinal)
						.Select(x => new NotePositionDto { Count = x.Count(), StartReference = x.First().Reference, ResourceOffset = x.Key.Item2, CurrentAccountHasNote = x.Any(n => n.Source.Id == accountId), MostRecentDate = x.Max(n => n.CreatedDate.Value) }).ToList(),
				};
				string eTag = ServiceResult.CreateETag(positions);
				if (r.Headers["If-None-Match"] == eTag)
					return ServiceResult.Empty(HttpStatusCode.NotModified).WithHeader("ETag", eTag);
				return ServiceResult.Ok(positions).WithHeader("ETag", eTag);
			}
			if (r.Is("GET", "notes/aggregatecount"))
			{
				return ServiceResult.Ok(new AccountNoteTotalCollectionDto
				{
					Items = FindNotes(r, false).GroupBy(x => x.Destination.Id.Value).OrderBy(x => x.Key).Select(x => new AccountNoteTotalDto { DestinationId = x.Key, Count = x.Count() }).ToList().AsReadOnly(),
				});
			}
			if (r.Is("GET", "notes/destinations"))
			{
				return ServiceResult.Ok(new DestinationIdCollectionDto
				{
					DestinationIds = FindNotes(r, false).Select(x => x.Destination.Id.Value).Distinct().OrderBy(x => x).ToList().AsReadOnly(),
				});
			}
			if (r.Is("GET", "notes/{id}"))
			{
				NoteDto note;
				return m_notes.TryGetValue(LongArg(r), out note) ? ServiceResult.Ok(FillNote(note, r.IntQuery("repliesCount") ?? 0)) : ServiceResult.NotFound();
			}
			if (r.Is("DELETE", "notes/{id}"))
			{
				NoteDto note;
				if (!m_notes.TryGetValue(LongArg(r), out note) || !MayDelete(r, note.Source, note.Destination))
					return Status(HttpStatusCode.MethodNotAllowed);
				m_notes.Remove(note.Id.Value);
				return ServiceResult.NoContent();
			}
			return null;
		}

		private ServiceResult HandleMessages(ServiceRequest r)
		{
			if (r.Is("POST", "messages"))
			{
				MessageDto message = r.ReadJson<MessageDto>();
				AccountDto source = message == null ? null : Poster(r, message.Source);
				if (source == null || string.IsNullOrEmpty(message.Text) || message.Destinations == null || !message.Destinations.Any() || message.Destinations.Any(x => x?.Id == null))
					return Status(HttpStatusCode.BadRequest);
				message.Id = m_nextId++;
				message.Source = source;
				message.Destinations = message.Destinations.Select(Remember).ToList();
				message.CreatedDate = message.ModifiedDate = DateTime.UtcNow;
				m_messages.Add(message.Id.Value, message);
				m_readCounts[Tuple.Create(message.Id.Value, source.Id.Value)] = 1;
				foreach (AccountDto destination in message.Destinations)
					Notify(destination.Id, NotificationKind.Message, message.Id, source, message.Text);
				return ServiceResult.Created(FillMessage(message, source.Id));
			}
			if (r.Is("GET", "messages"))
			{
				int? accountId = CallerId(r);
				List<MessageDto> list = m_messages.Values.Where(x => IsInMessage(x, accountId)).OrderByDescending(x => x.ModifiedDate).ThenByDescending(x => x.Id).ToList();
				List<MessageDto> page = Page(list, r.IntQuery("start"), r.IntQuery("count")).Select(x => FillMessage(x, accountId)).ToList();
				return ServiceResult.Ok(new MessageCollectionDto { Messages = page.AsReadOnly(), Count = page.Count, Start = r.IntQuery("start"), Total = list.Count });
			}
			if (r.Is("GET", "messages/{id}"))
			{
				MessageDto message;
				return m_messages.TryGetValue(LongArg(r), out message) && IsInMessage(message, CallerId(r)) ? ServiceResult.Ok(FillMessage(message, CallerId(r))) : ServiceResult.NotFound();
			}
			if (r.Is("POST", "messages/{id}/reply"))
			{
				MessageReplyDto reply = r.ReadJson<MessageReplyDto>();
				MessageDto message;
				if (!m_messages.TryGetValue(LongArg(r), out message))
					return ServiceResult.NotFound();
				AccountDto source = reply == null ? null : Poster(r, reply.Source);
				if (source == null || string.IsNullOrEmpty(reply.Text) || !IsInMessage(message, source.Id))
					return Status(HttpStatusCode.BadRequest);
				reply.Id = m_nextId++;
				reply.MessageId = message.Id;
				reply.Source = source;
				reply.CreatedDate = message.ModifiedDate = DateTime.UtcNow;
				m_messageReplies.Add(reply);
				m_readCounts[Tuple.Create(message.Id.Value, source.Id.Value)] = 1 + m_messageReplies.Count(x => x.MessageId == message.Id);
				foreach (AccountDto account in new[] { message.Source }.Concat(message.Destinations).Where(x => x.Id != source.Id))
					Notify(account.Id, NotificationKind.MessageReply, message.Id, source, reply.Text);
				return ServiceResult.Created(reply);
			}
			if (r.Is("POST", "messages/{id}/read/{count}"))
			{
				MessageDto message;
				int? accountId = CallerId(r);
				if (!m_messages.TryGetValue(LongArg(r), out message) || !IsInMessage(message, accountId) || r.IntArg("count") == null)
					return ServiceResult.NotFound();
				m_readCounts[Tuple.Create(message.Id.Value, accountId.Value)] = r.IntArg("count").Value;
				return ServiceResult.NoContent();
			}
			if (r.Is("GET", "messages/{id}/replies"))
			{
				List<MessageReplyDto> list = m_messageReplies.Where(x => x.MessageId == LongArg(r)).OrderBy(x => x.Id).ToList();
				List<MessageReplyDto> page = Page(list, r.IntQuery("start"), r.IntQuery("count")).ToList();
				return ServiceResult.Ok(new MessageReplyCollectionDto { Replies = page.AsReadOnly(), Count = page.Count, Start = r.IntQuery("start"), Total = list.Count });
			}
			return null;
		}

		private ServiceResult HandleOthers(ServiceRequest r)
		{
			if (r.Is("GET", "previews"))
			{
				Uri uri;
				if (!Uri.TryCreate(r.Query["url"] ?? "", UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
					return Status(HttpStatusCode.BadRequest);
				string title = uri.Segments.Select(x => Uri.UnescapeDataString(x.Trim('/'))).LastOrDefault(x => x.Length != 0) ?? uri.Host;
				return ServiceResult.Ok(new PreviewDto { Url = uri.AbsoluteUri, Metadata = new ContentMetadataDto { Kind = "Link", Data = new Dictionary<string, string> { { "host", uri.Host }, { "title", title } } } });
			}
			if (r.Is("POST", "flaggeditems"))
			{
				long itemId;
				if (!long.TryParse(r.Query["itemId"], out itemId) || r.Query["itemKind"] == null)
					return Status(HttpStatusCode.BadRequest);
				ItemKind itemKind = ParseEnum<ItemKind>(r.Query["itemKind"]);
				if (ItemSource(itemId, itemKind) == null)
					return ServiceResult.NotFound();
				int? accountId = CallerId(r);
				if (accountId == null || m_flags.Any(x => x.Item1 == accountId && x.Item2.ItemId == itemId && x.Item2.ItemKind == itemKind))
					return Status(HttpStatusCode.MethodNotAllowed);
				FlaggedItemDto flag = new FlaggedItemDto { FlagId = m_nextId++, ItemId = itemId, ItemKind = itemKind };
				m_flags.Add(Tuple.Create(accountId.Value, flag));
				flag.FlagCount = m_flags.Count(x => x.Item2.ItemId == itemId && x.Item2.ItemKind == itemKind);
				return ServiceResult.Created(flag);
			}
			if (r.Is("GET", "destination/{id}/visibility"))
			{
				AccountDto account;
				if (!m_accounts.TryGetValue(r.IntArg("id") ?? 0, out account))
					return ServiceResult.NotFound();
				List<AccountDto> posters = m_comments.Values.Select(x => Tuple.Create(x.Source, x.Destination)).Concat(m_notes.Values.Select(x => Tuple.Create(x.Source, x.Destination)))
					.Where(x => x.Item2.Id == account.Id).Select(x => x.Item1).GroupBy(x => x.Id).Select(x => x.First()).ToList();
				return ServiceResult.Ok(new VisibilityDto
				{
					AccountName = account.Name,
					UserCount = posters.Count(x => x.Kind == AccountKind.User),
					GroupCount = posters.Count(x => x.Kind == AccountKind.Group),
					Everyone = account.Kind == AccountKind.User,
				});
			}
			return null;
		}

		private IEnumerable<NoteDto> FindNotes(ServiceRequest r, bool byDestinations)
		{
			if (string.IsNullOrEmpty(r.Query["resourceName"]))
				throw new BadRequestException("resourceName is required.");
			IEnumerable<NoteDto> notes = m_notes.Values.Where(x => x.Resource == r.Query["resourceName"]);
			if (r.Query["resourceVersion"] != null)
				notes = notes.Where(x => x.Version == r.Query["resourceVersion"]);
			if (r.Query["references"] != null)
			{
				string[] references = r.Query["references"].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				notes = notes.Where(x => references.Contains(x.Reference?.Raw));
			}
			if (r.IntQuery("resourceTextOffset") != null)
			{
				int start = r.IntQuery("resourceTextOffset").Value;
				int end = start + (r.IntQuery("resourceTextLength") ?? 1);
				notes = notes.Where(x => x.ResourceOffset >= start && x.ResourceOffset < end);
			}
			if (byDestinations && r.Query["destinationIds"] != null)
			{
				List<int> ids = r.Query["destinationIds"].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
				notes = notes.Where(x => ids.Contains(x.Destination.Id.Value));
			}
			return notes;
		}

		private IEnumerable<NewsFeedItemDto> NewsFeedItems(Func<IPosted, bool> predicate)
		{
			return m_comments.Values.Where(x => predicate(new Posted(x.Source, x.Destination))).Select(x => new NewsFeedItemDto { Kind = NewsFeedItemKind.Comment, Comment = x })
				.Concat(m_notes.Values.Where(x => predicate(new Posted(x.Source, x.Destination))).Select(x => new NewsFeedItemDto { Kind = NewsFeedItemKind.Note, Note = x }));
		}

		private static long ItemId(NewsFeedItemDto item)
		{
			return item.Comment?.Id ?? item.Note.Id.Value;
		}

		private CommentDto Fill(CommentDto comment, int repliesCount)
		{
			CommentDto copy = Copy(comment);
			copy.Replies = ReplyPage(comment.Id.Value, ItemKind.Comment, repliesCount);
			copy.ReactionCounts = ReactionCounts(comment.Id.Value, ItemKind.Comment);
			return copy;
		}

		private NoteDto FillNote(NoteDto note, int repliesCount)
		{
			NoteDto copy = Copy(note);
			copy.Replies = ReplyPage(note.Id.Value, ItemKind.Note, repliesCount);
			copy.ReactionCounts = ReactionCounts(note.Id.Value, ItemKind.Note);
			return copy;
		}

		private ReplyDto FillReply(ReplyDto reply)
		{
			ReplyDto copy = Copy(reply);
			copy.ReactionCounts = ReactionCounts(reply.Id.Value, ItemKind.Reply);
			return copy;
		}

		private MessageDto FillMessage(MessageDto message, int? accountId)
		{
			MessageDto copy = Copy(message);
			int readCount;
			m_readCounts.TryGetValue(Tuple.Create(message.Id.Value, accountId ?? 0), out readCount);
			copy.ReadCount = readCount;
			copy.MessageKind = readCount >= 1 + m_messageReplies.Count(x => x.MessageId == message.Id) ? MessageKindDto.Read : MessageKindDto.Unread;
			return copy;
		}

		private ReplyCollectionDto ReplyPage(long itemId, ItemKind itemKind, int count)
		{
			List<ReplyDto> replies = Replies(itemId, itemKind).ToList();
			List<ReplyDto> page = replies.Skip(Math.Max(0, replies.Count - count)).Select(FillReply).ToList();
			return new ReplyCollectionDto { Replies = page.AsReadOnly(), Count = page.Count, Start = replies.Count - page.Count, Total = replies.Count };
		}

		private IEnumerable<ReplyDto> Replies(long itemId, ItemKind itemKind)
		{
			return m_replies.Values.Where(x => x.ItemId == itemId && x.ItemKind == itemKind).OrderBy(x => x.Id);
		}

		private IDictionary<ReactionKind, int> ReactionCounts(long itemId, ItemKind itemKind)
		{
			return m_reactions.Where(x => x.ItemId == itemId && x.ItemKind == itemKind).GroupBy(x => x.ReactionKind).ToDictionary(x => x.Key, x => x.Count());
		}

		private ReactionDto FindReaction(ReactionDto reaction, AccountDto source)
		{
			return m_reactions.FirstOrDefault(x => x.ItemId == reaction.ItemId && x.ItemKind == reaction.ItemKind && x.ReactionKind == reaction.ReactionKind && x.Source.Id == source.Id);
		}

		private AccountDto ItemSource(long itemId, ItemKind itemKind)
		{
			CommentDto comment;
			ReplyDto reply;
			NoteDto note;
			switch (itemKind)
			{
			case ItemKind.Comment:
				return m_comments.TryGetValue(itemId, out comment) ? comment.Source : null;
			case ItemKind.Reply:
				return m_replies.TryGetValue(itemId, out reply) ? reply.Source : null;
			default:
				return m_notes.TryGetValue(itemId, out note) ? note.Source : null;
			}
		}

		private void Notify(int? accountId, NotificationKind kind, long? itemId, AccountDto source, string text)
		{
			if (accountId != null && accountId != source.Id)
				m_notifications.Add(Tuple.Create(accountId.Value, new NotificationDto { Id = m_nextId++, Kind = kind, Status = NotificationStatus.Unread, ItemId = itemId, Text = text, CreatedDate = DateTime.UtcNow, Source = source }));
		}

		private bool IsInMessage(MessageDto message, int? accountId)
		{
			return accountId != null && (message.Source.Id == accountId || message.Destinations.Any(x => x.Id == accountId));
		}

		private bool MayDelete(ServiceRequest r, AccountDto source, AccountDto destination)
		{
			int? accountId = CallerId(r);
			return accountId == null || accountId == source.Id || accountId == destination?.Id;
		}

		private AccountDto Poster(ServiceRequest r, AccountDto source)
		{
			if (source?.Id != null)
				return Remember(source);
			int? accountId = CallerId(r);
			return accountId == null ? null : Remember(new AccountDto { Id = accountId, Kind = AccountKind.User });
		}

		private AccountDto Remember(AccountDto account)
		{
			AccountDto known;
			if (!m_accounts.TryGetValue(account.Id.Value, out known))
				m_accounts.Add(account.Id.Value, known = new AccountDto { Id = account.Id, Kind = account.Kind });
			// a reference that names the account also gives its kind; a bare id leaves both as they were
			if (account.Name != null)
			{
				known.Name = account.Name;
				known.Kind = account.Kind;
			}
			return Copy(known);
		}

		private static int? CallerId(ServiceRequest r)
		{
			int id;
			return int.TryParse(r.UserName, out id) ? id : (int?) null;
		}

		private static long LongArg(ServiceRequest r)
		{
			long id;
			return long.TryParse(r.Args["id"], out id) ? id : -1;
		}

		private static IEnumerable<T> Sort<T>(IEnumerable<T> items, Func<T, long> id, ServiceRequest r)
		{
			ItemSortOrder order = r.Query["sortOrder"] == null ? ItemSortOrder.Descending : ParseEnum<ItemSortOrder>(r.Query["sortOrder"]);
			return order == ItemSortOrder.Ascending ? items.OrderBy(id) : items.OrderByDescending(id);
		}

		private static IEnumerable<T> Page<T>(IEnumerable<T> items, int? start, int? count)
		{
			items = items.Skip(start ?? 0);
			return count == null ? items : items.Take(count.Value);
		}

		private static T ParseEnum<T>(string value)
		{
			try
			{
				return (T) Enum.Parse(typeof(T), value, true);
			}
			catch (ArgumentException)
			{
				throw new BadRequestException("Not a " + typeof(T).Name + ": " + value);
			}
		}

		private static T Copy<T>(T value)
		{
			return Sytato.Utility.Json.JsonUtility.FromJson<T>(Sytato.Utility.Json.JsonUtility.ToJson(value));
		}

		private static ServiceResult Status(HttpStatusCode status)
		{
			return ServiceResult.Empty(status);
		}

		private interface IPosted
		{
			AccountDto Source { get; }

			AccountDto Destination { get; }
		}

		private sealed class Posted : IPosted
		{
			public Posted(AccountDto source, AccountDto destination)
			{
				Source = source;
				Destination = destination;
			}

			public AccountDto Source { get; }

			public AccountDto Destination { get; }
		}

		readonly Dictionary<int, AccountDto> m_accounts = new Dictionary<int, AccountDto>();
		readonly Dictionary<long, CommentDto> m_comments = new Dictionary<long, CommentDto>();
		readonly Dictionary<long, ReplyDto> m_replies = new Dictionary<long, ReplyDto>();
		readonly List<ReactionDto> m_reactions = new List<ReactionDto>();
		readonly List<Tuple<int, NotificationDto>> m_notifications = new List<Tuple<int, NotificationDto>>();
		readonly Dictionary<long, NoteDto> m_notes = new Dictionary<long, NoteDto>();
		readonly Dictionary<long, MessageDto> m_messages = new Dictionary<long, MessageDto>();
		readonly List<MessageReplyDto> m_messageReplies = new List<MessageReplyDto>();
		readonly Dictionary<Tuple<long, int>, int> m_readCounts = new Dictionary<Tuple<long, int>, int>();
		readonly List<Tuple<int, FlaggedItemDto>> m_flags = new List<Tuple<int, FlaggedItemDto>>();
		long m_nextId = 1;
	}
}
