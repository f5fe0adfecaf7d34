/*
 * Wraps a community web service's REST endpoints (comments, replies, reactions, notifications,
 * newsfeeds, notes, messages, URL previews, flagging and account visibility) as one method per
 * call that returns a typed response object. Every public method follows the same path.
 * CreateRequest builds a URI from a relative path or pattern. DoCreateRequest attaches the JSON
 * input settings and the request settings fixed at construction. POST or DELETE and a JSON body
 * are chained on where needed, and GetResponse runs the call. The fields are read-only after
 * construction and shared by every request. Nested response classes have property names that
 * follow HTTP status names such as OK, Created, NotFound and NoContent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CommunityServices.Client.Properties;
using CommunityServices.Models;
using Sytato.Utility;
using Sytato.Utility.Json;
using Sytato.Utility.Json.Web;
using Sytato.Utility.Net;

namespace CommunityServices.Client
{
	public class CommunityServicesClient
	{
		/// <summary>
		/// Joined to each relative path by plain string concatenation, not Uri combination, so its
		/// text must end with a slash for paths to land under it.
		/// </summary>
		private readonly Uri m_baseUri;
		private readonly WebServiceRequestSettings m_requestSettings;
		/// <summary>
		/// Called once per request when no fixed RequestSettings was given, so each request can get
		/// its own settings object.
		/// </summary>
		private readonly Func<WebServiceRequestSettings> m_requestSettingsCreator;
		/// <summary>
		/// Given to every request for reading JSON responses.
		/// </summary>
		private readonly JsonInputSettings m_jsonInputSettings;
		/// <summary>
		/// Used to serialize DTO bodies for the calls that send JSON, both POST and DELETE.
		/// </summary>
		private readonly JsonOutputSettings m_jsonOutputSettings;

		/// <summary>
		/// Takes the base URI from Settings.Default.BaseUri and leaves all argument checks to the
		/// other constructor.
		/// </summary>
		public CommunityServicesClient(CommunityServicesClientSettings settings)
			: this(Settings.Default.BaseUri, settings)
		{
		}

		public CommunityServicesClient(Uri baseUri, CommunityServicesClientSettings settings)
		{
			if (baseUri == null)
				throw new ArgumentNullException("baseUri");

			if (settings == null)
				throw new ArgumentNullException("settings");

			// The two request-settings sources are exclusive. Both may be null, in which case
			// every request gets null settings in DoCreateRequest.
			if (settings.RequestSettings != null && settings.RequestSettingsCreator != null)
				throw new ArgumentException("Only one of RequestSettings and RequestSettingsCreator may be set.", "settings");

			m_baseUri = baseUri;
			m_requestSettings = settings.RequestSettings;
			m_requestSettingsCreator = settings.RequestSettingsCreator;
			m_jsonInputSettings = settings.JsonInputSettings;
			m_jsonOutputSettings = settings.JsonOutputSettings;
		}

		public GetCommentResponse GetComment(long commentId, int? repliesCount = null)
		{
			// commentId fills the {commentId} placeholder; repliesCount travels in the same
			// parameter object to UriUtility.FromPattern.
			var request = CreateRequest<GetCommentResponse>("comments/{commentId}", new { commentId, repliesCount });
			return request.GetResponse();
		}

		public GetCommentsResponse GetComments(int? destinationId = null, int? sourceId = null, int? repliesCount = null,
				int? start = null, int? count = null, ItemSortOrder sortOrder = default(ItemSortOrder))
		{
			// Every filter is optional. sortOrder is not nullable, so its default value is always
			// passed along, unlike the nullable arguments.
			var request = CreateRequest<GetCommentsResponse>("comments", new { destinationId, sourceId, repliesCount, start, count, sortOrder });
			return request.GetResponse();
		}

		public CreateCommentResponse CreateComment(CommentDto comment)
		{
			// The path has no placeholders, so the one-argument CreateRequest is used. The comment
			// is serialized with m_jsonOutputSettings as the POST body.
			var request = CreateRequest<CreateCommentResponse>("comments").WithPostMethod().WithJsonContent(comment, m_jsonOutputSettings);
			return request.GetResponse();
		}

		public DeleteCommentResponse DeleteComment(long commentId)
		{
			// The id goes in the path and the request carries no body.
			var request = CreateRequest<DeleteCommentResponse>("comments/{commentId}", new { commentId }).WithDeleteMethod();
			return request.GetResponse();
		}

		public GetRepliesResponse GetReplies(long itemId, ItemKind itemKind, int? startAfterId = null, int? start = null, int? count = null)
		{
			var request = CreateRequest<GetRepliesResponse>("replies", new { itemId, itemKind, startAfterId, start, count });
			return request.GetResponse();
		}

		public CreateReplyResponse CreateReply(ReplyDto reply)
		{
			var request = CreateRequest<CreateReplyResponse>("replies").WithPostMethod().WithJsonContent(reply, m_jsonOutputSettings);
			return request.GetResponse();
		}

		public DeleteReplyResponse DeleteReply(long replyId)
		{
			var request = CreateRequest<DeleteReplyResponse>("replies/{replyId}", new { replyId }).WithDeleteMethod();
			return request.GetResponse();
		}

		public GetReactionsResponse GetReactions(long itemId, ItemKind itemKind)
		{
			var request = CreateRequest<GetReactionsResponse>("reactions", new { itemId, itemKind });
			return request.GetResponse();
		}

		public CreateReactionResponse CreateReaction(ReactionDto reaction)
		{
			var request = CreateRequest<CreateReactionResponse>("reactions").WithPostMethod().WithJsonContent(reaction, m_jsonOutputSettings);
			return request.GetResponse();
		}

		public DeleteReactionResponse DeleteReaction(ReactionDto reaction)
		{
			// Unlike the other deletes, the reaction is identified by a JSON body on a DELETE
			// request rather than by an id in the path.
			var request = CreateRequest<DeleteReactionResponse>("reactions").WithDeleteMethod().WithJsonContent(reaction, m_jsonOutputSettings);
			return request.GetResponse();
		}

		public GetNotificationCountResponse GetNotificationCount(NotificationStatus notificationStatus)
		{
			// The query string is part of the pattern itself, with the status enum filling
			// {status}.
			var request = CreateRequest<GetNotificationCountResponse>("notifications/count?status={status}", new { status = notificationStatus });
			return request.GetResponse();
		}

		public GetNotificationsResponse GetNotifications(NotificationStatus notificationStatus)
		{
			var request = CreateRequest<GetNotificationsResponse>("notifications?status={status}", new { status = notificationStatus });
			return request.GetResponse();
		}

		public DeleteNotificationResponse DeleteNotification(long notificationId)
		{
			// The anonymous property is named id to match the {id} placeholder, not the parameter
			// name.
			var request = CreateRequest<DeleteNotificationResponse>("notifications/{id}", new { id = notificationId }).WithDeleteMethod();
			return request.GetResponse();
		}

		public GetUserItemsResponse GetUserItems(int? start = null, int? startAfterId = null, int? startBeforeId = null, DateTime? startDateTime = null,
			int? count = null, int? repliesCount = null, ItemSortOrder sortOrder = default(ItemSortOrder))
		{
			// start, startAfterId, startBeforeId and startDateTime are all forwarded as given.
			// Nothing here checks them against each other, so combining them is left to the
			// service.
			var request = CreateRequest<GetUserItemsResponse>("newsfeed", new { start, startAfterId, startBeforeId, startDateTime, count, repliesCount, sortOrder });
			return request.GetResponse();
		}

		public GetGroupItemsResponse GetGroupItems(int groupId, int? start = null, int? startAfterId = null, int? startBeforeId = null, DateTime? startDateTime = null,
			int? count = null, int? repliesCount = null, ItemSortOrder sortOrder = default(ItemSortOrder))
		{
			// groupId fills the path; the paging and sort values are passed exactly as in
			// GetUserItems.
			var request = CreateRequest<GetGroupItemsResponse>("groups/{groupId}/newsfeed", new { groupId, start, startAfterId, startBeforeId, startDateTime, count, repliesCount, sortOrder });
			return request.GetResponse();
		}

		public GetUserActivityItemsResponse GetUserActivityItems(int userId, int? start = null, int? startAfterId = null, int? startBeforeId = null, DateTime? startDateTime = null,
			int? count = null, int? repliesCount = null, ItemSortOrder sortOrder = default(ItemSortOrder))
		{
			var request = CreateRequest<GetUserActivityItemsResponse>("users/{userId}/activity", new { userId, start, startAfterId, startBeforeId, startDateTime, count, repliesCount, sortOrder });
			return request.GetResponse();
		}

		public GetNotesResponse GetNotes(string resourceName, string resourceVersion, ICollection<string> references,
			int? resourceTextOffset, int? resourceTextLength, ICollection<int> destinationIds, int? start = null, int? count = null, int? repliesCount = null)
		{
			// Collections are flattened to one string each. destinationIds {4, 17} gives "4,17",
			// and references {"a", "b"} gives "a b". destinationIds is checked only for null, so
			// an empty collection is still joined, while references maps both null and empty to
			// null.
			var destinationIdsArg = destinationIds == null ? null : CreateArrayParameterString(destinationIds, ",");
			var referencesArg = references.IsNullOrEmpty() ? null : CreateArrayParameterString(references, " ");
			var request = CreateRequest<GetNotesResponse>("notes",
				new { resourceName, resourceVersion, references = referencesArg, resourceTextOffset, resourceTextLength, destinationIds = destinationIdsArg, start, count, repliesCount });
			return request.GetResponse();
		}

		public GetNoteResponse GetNote(long noteId, int? repliesCount)
		{
			// repliesCount has no default here, so callers must pass it, even if only as null.
			var request = CreateRequest<GetNoteResponse>("notes/{noteId}", new { noteId, repliesCount });
			return request.GetResponse();
		}

		public CreateNoteResponse CreateNote(NoteDto note)
		{
			// POST with the note serialized through m_jsonOutputSettings.
			var request = CreateRequest<CreateNoteResponse>("notes").WithPostMethod().WithJsonContent(note, m_jsonOutputSettings);
			return request.GetResponse();
		}

		public DeleteNoteResponse DeleteNote(long noteId)
		{
			var request = CreateRequest<DeleteNoteResponse>("notes/{noteId}", new { noteId }).WithDeleteMethod();
			return request.GetResponse();
		}

		public GetAggregateNoteInformationResponse GetAggregateNoteInformation(string resourceName, string resourceVersion, ICollection<string> references,
			int? resourceTextOffset, int? resourceTextLength, ICollection<int> destinationIds = null, string eTag = null)
		{
			var destinationIdsArg = destinationIds == null ? null : CreateArrayParameterString(destinationIds, ",");
			var referencesArg = references.IsNullOrEmpty() ? null : CreateArrayParameterString(references, " ");
			// Uses the same flattening rules as GetNotes. WithIfNoneMatch sends a previously
			// received ETag so the service can answer NotModified instead of resending the
			// positions.
			var request = CreateRequest<GetAggregateNoteInformationResponse>("notes/aggregate", new { resourceName, resourceVersion, references = referencesArg, resourceTextOffset, resourceTextLength, destinationIds = destinationIdsArg })
				.WithIfNoneMatch(eTag);
			return request.GetResponse();
		}

		public GetAggregateNoteCountsResponse GetAggregateNoteCounts(string resourceName, string resourceVersion, ICollection<string> references,
			int? resourceTextOffset, int? resourceTextLength)
		{
			// Uses the same references rule as GetNotes, but this call has no destinationIds
			// filter.
			var referencesArg = references.IsNullOrEmpty() ? null : CreateArrayParameterString(references, " ");
			var request = CreateRequest<GetAggregateNoteCountsResponse>("notes/aggregatecount", new { resourceName, resourceVersion, references = referencesArg, resourceTextOffset, resourceTextLength });
			return request.GetResponse();
		}

		public GetDestinationIdsResponse GetDestinationIds(string resourceName, string resourceVersion)
		{
			// Both strings are passed in the parameter object, and the path has no placeholders.
			var request = CreateRequest<GetDestinationIdsResponse>("notes/destinations", new { resourceName, resourceVersion });
			return request.GetResponse();
		}

		public CreateMessageResponse CreateMessage(MessageDto message)
		{
			// POST with the message serialized as the JSON body.
			var request = CreateRequest<CreateMessageResponse>("messages").WithPostMethod().WithJsonContent(message, m_jsonOutputSettings);
			return request.GetResponse();
		}

		public GetMessageListResponse GetMessageList(int? start = null, int? count = null)
		{
			var request = CreateRequest<GetMessageListResponse>("messages", new { start, count });
			return request.GetResponse();
		}

		public GetMessageResponse GetMessage(long messageId)
		{
			var request = CreateRequest<GetMessageResponse>("messages/{messageId}", new { messageId });
			return request.GetResponse();
		}

		public CreateMessageReplyResponse CreateMessageReply(long messageId, MessageReplyDto replyDto)
		{
			// messageId goes in the path while the reply DTO goes in the JSON body.
			var request = CreateRequest<CreateMessageReplyResponse>("messages/{messageId}/reply", new { messageId }).WithPostMethod()
				.WithJsonContent(replyDto, m_jsonOutputSettings);
			return request.GetResponse();
		}

		public MarkMessageReadResponse MarkMessageRead(long messageId, int messageCount)
		{
			// A POST with no body; both values sit in the path, so messageId 42 and messageCount 3
			// give messages/42/read/3.
			var request = CreateRequest<MarkMessageReadResponse>("messages/{messageId}/read/{messageCount}", new { messageId, messageCount })
				.WithPostMethod();
			return request.GetResponse();
		}

		public GetMessageReplyListResponse GetMessageReplyList(long messageId, int start, int count)
		{
			// start and count are required here, unlike the optional paging in GetMessageList.
			var request = CreateRequest<GetMessageReplyListResponse>("messages/{messageId}/replies", new { messageId, start, count });
			return request.GetResponse();
		}

		public GetUrlPreviewResponse GetUrlPreview(string url)
		{
			// The url is handed over in the parameter object; the pattern has no placeholder for
			// it.
			var request = CreateRequest<GetUrlPreviewResponse>("previews", new { url });
			return request.GetResponse();
		}

		public FlagItemResponse FlagItem(long itemId, ItemKind itemKind)
		{
			// A POST with no body; the item is named only through the parameter object.
			var request = CreateRequest<FlagItemResponse>("flaggeditems", new { itemId, itemKind })
				.WithPostMethod();
			return request.GetResponse();
		}

		public AccountVisibilityResponse GetAccountVisibility(int accountId)
		{
			// accountId fills the single path placeholder.
			var request = CreateRequest<AccountVisibilityResponse>("destination/{accountId}/visibility", new { accountId });
			return request.GetResponse();
		}

		/// <summary>
		/// Formats each value with the invariant culture so numbers take no culture-specific form,
		/// then joins them with delimiter. A null sequence is treated as empty.
		/// </summary>
		private static string CreateArrayParameterString<T>(IEnumerable<T> values, string delimiter)
			where T : IConvertible
		{
			return StringUtility.Join(EnumerableUtility.EmptyIfNull(values).Select(x => x.ToString(CultureInfo.InvariantCulture)), delimiter);
		}

		private AutoWebServiceRequest<TResponse> CreateRequest<TResponse>(string relativeUri)
		{
			// The string concatenation means a base ending in "v1/" plus "comments" gives
			// "v1/comments", but a base ending in "v1" would give "v1comments".
			return DoCreateRequest<TResponse>(new Uri(m_baseUri + relativeUri));
		}

		private AutoWebServiceRequest<TResponse> CreateRequest<TResponse>(string relativeUriPattern, object uriParameters)
		{
			// Uses the same concatenation, then UriUtility.FromPattern fills the {name}
			// placeholders from the matching properties of uriParameters.
			return DoCreateRequest<TResponse>(UriUtility.FromPattern(m_baseUri + relativeUriPattern, uriParameters));
		}

		private AutoWebServiceRequest<TResponse> DoCreateRequest<TResponse>(Uri uri)
		{
			// A fixed RequestSettings wins. Otherwise the creator runs for this request only. With
			// neither set, null goes to WithSettings.
			var requestSettings = m_requestSettings ?? (m_requestSettingsCreator == null ? null : m_requestSettingsCreator());
			// JSON input settings are set on every request so all responses are read the same way.
			var request = new AutoWebServiceRequest<TResponse>(uri) { JsonInputSettings = m_jsonInputSettings };
			return request.WithSettings(requestSettings);
		}

		/// <summary>
		/// OK holds the comment when it was returned; NotFound marks the other expected outcome.
		/// </summary>
		public sealed class GetCommentResponse
		{
			public CommentDto OK { get; set; }
			public bool NotFound { get; set; }
		}

		/// <summary>
		/// Only an OK payload is modelled for this call.
		/// </summary>
		public sealed class GetCommentsResponse
		{
			public CommentCollectionDto OK { get; set; }
		}

		/// <summary>
		/// Created holds the stored comment as returned; BadRequest marks a rejected body.
		/// </summary>
		public sealed class CreateCommentResponse
		{
			public CommentDto Created { get; set; }
			public bool BadRequest { get; set; }
		}

		/// <summary>
		/// Delete responses hold only flags, since a NoContent answer carries no body.
		/// </summary>
		public sealed class DeleteCommentResponse
		{
			public bool NoContent { get; set; }
			public bool BadRequest { get; set; }
			public bool MethodNotAllowed { get; set; }
		}

		public sealed class GetRepliesResponse
		{
			public ReplyCollectionDto OK { get; set; }
		}

		public sealed class CreateReplyResponse
		{
			public ReplyDto Created { get; set; }
			public bool BadRequest { get; set; }
		}

		public sealed class DeleteReplyResponse
		{
			public bool NoContent { get; set; }
			public bool BadRequest { get; set; }
			public bool MethodNotAllowed { get; set; }
		}

		public sealed class GetReactionsResponse
		{
			public ReactionCollectionDto OK { get; set; }
		}

		/// <summary>
		/// Conflict is modelled only for reaction creation among the create responses here.
		/// </summary>
		public sealed class CreateReactionResponse
		{
			public ReactionDto Created { get; set; }
			public bool BadRequest { get; set; }
			public bool MethodNotAllowed { get; set; }
			public bool Conflict { get; set; }
		}

		/// <summary>
		/// NotFound is modelled here because the reaction is matched by its body rather than by an
		/// id.
		/// </summary>
		public sealed class DeleteReactionResponse
		{
			public bool NoContent { get; set; }
			public bool BadRequest { get; set; }
			public bool MethodNotAllowed { get; set; }
			public bool NotFound { get; set; }
		}

		/// <summary>
		/// The count call uses the same collection DTO as the full notifications list.
		/// </summary>
		public sealed class GetNotificationCountResponse
		{
			public NotificationCollectionDto OK { get; set; }
		}

		public sealed class GetNotificationsResponse
		{
			public NotificationCollectionDto OK { get; set; }
		}

		/// <summary>
		/// Only the NoContent outcome is modelled for this delete.
		/// </summary>
		public sealed class DeleteNotificationResponse
		{
			public bool NoContent { get; set; }
		}

		/// <summary>
		/// The three newsfeed responses have the same shape and differ only in the endpoint that
		/// fills them.
		/// </summary>
		public sealed class GetUserItemsResponse
		{
			public NewsFeedItemsDto OK { get; set; }
			public bool NotFound { get; set; }
			public bool MethodNotAllowed { get; set; }
		}

		public sealed class GetGroupItemsResponse
		{
			public NewsFeedItemsDto OK { get; set; }
			public bool NotFound { get; set; }
			public bool MethodNotAllowed { get; set; }
		}

		public sealed class GetUserActivityItemsResponse
		{
			public NewsFeedItemsDto OK { get; set; }
			public bool NotFound { get; set; }
			public bool MethodNotAllowed { get; set; }
		}

		public sealed class GetNotesResponse
		{
			public NoteCollectionDto OK { get; set; }
			public bool BadRequest { get; set; }
		}

		public sealed class GetNoteResponse
		{
			public NoteDto OK { get; set; }
			public bool NotFound { get; set; }
		}

		public sealed class CreateNoteResponse
		{
			public NoteDto Created { get; set; }
			public bool MethodNotAllowed { get; set; }
		}

		public sealed class DeleteNoteResponse
		{
			public bool NoContent { get; set; }
			public bool MethodNotAllowed { get; set; }
		}

		/// <summary>
		/// NotModified pairs with the If-None-Match header sent by GetAggregateNoteInformation;
		/// ETag holds the value to pass as eTag on the next call.
		/// </summary>
		public sealed class GetAggregateNoteInformationResponse
		{
			public NotePositionCollectionDto OK { get; set; }
			public bool NotModified { get; set; }
			public string ETag { get; set; }
		}

		public sealed class GetAggregateNoteCountsResponse
		{
			public AccountNoteTotalCollectionDto OK { get; set; }
		}

		public sealed class GetDestinationIdsResponse
		{
			public DestinationIdCollectionDto OK { get; set; }
		}

		public sealed class CreateMessageResponse
		{
			public MessageDto Created { get; set; }
			public bool BadRequest { get; set; }
		}

		public sealed class GetMessageListResponse
		{
			public MessageCollectionDto OK { get; set; }
		}

		public sealed class GetMessageResponse
		{
			public MessageDto OK { get; set; }
			public bool NotFound { get; set; }
		}

		/// <summary>
		/// NotFound covers a messageId in the path that matches no message.
		/// </summary>
		public sealed class CreateMessageReplyResponse
		{
			public MessageReplyDto Created { get; set; }
			public bool BadRequest { get; set; }
			public bool NotFound { get; set; }
		}

		/// <summary>
		/// Both outcomes are flags because marking as read returns no payload.
		/// </summary>
		public sealed class MarkMessageReadResponse
		{
			public bool NoContent { get; set; }
			public bool NotFound { get; set; }
		}

		public sealed class GetMessageReplyListResponse
		{
			public MessageReplyCollectionDto OK { get; set; }
		}

		public sealed class GetUrlPreviewResponse
		{
			public PreviewDto OK { get; set; }
			public bool BadRequest { get; set; }
		}

		/// <summary>
		/// Created holds the flag record made by the POST; the flags cover a rejected, missing or
		/// disallowed item.
		/// </summary>
		public sealed class FlagItemResponse
		{
			public FlaggedItemDto Created { get; set; }
			public bool BadRequest { get; set; }
			public bool NotFound { get; set; }
			public bool MethodNotAllowed { get; set; }
		}

		/// <summary>
		/// OK holds the visibility for the account in the path.
		/// </summary>
		public sealed class AccountVisibilityResponse
		{
			public VisibilityDto OK { get; set; }
			public bool NotFound { get; set; }
			public bool MethodNotAllowed { get; set; }
		}
	}
}
