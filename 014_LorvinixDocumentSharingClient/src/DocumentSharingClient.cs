using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Sytato.Utility;
using Sytato.Utility.Json.Web;
using Sytato.Utility.Net;
using Lorvinix.DocumentSharing.Contracts;

#pragma warning disable IDE1006

namespace Lorvinix.DocumentSharing.Client
{
	#region Class DocumentSharingClient

	public partial class DocumentSharingClient : JsonWebServiceClientBase
	{
		/// <summary>
		/// Uses the service address from application settings. Use the other constructor to target
		/// a different service.
		/// </summary>
		public DocumentSharingClient(JsonWebServiceClientSettings settings)
			: this(Properties.Settings.Default.BaseUri, settings)
		{
		}

		public DocumentSharingClient(Uri baseUri, JsonWebServiceClientSettings settings)
			: base(baseUri, settings)
		{
		}
	}

	#endregion

	#region ListDocuments

	public partial class DocumentSharingClient
	{
		/// <summary>
		/// Gets generic documents. Use parameters to filter by user or group,
		/// to sort and to paginate.
		/// </summary>
		public ListDocumentsResponse ListDocuments(string userId = null, string groupId = null, string show = null, string filter = null, string order = null,
			int? offset = null, int? limit = null, bool? includeMetadata = null, string culture = null, string kinds = null)
		{
			return
				CreateRequest<ListDocumentsResponse>(
					requestPath: "documents",
					requestParams: new
					{
						userId = userId,
						groupId = groupId,
						show = show,
						filter = filter,
						order = order,
						offset = offset,
						limit = limit,
						includeMetadata = includeMetadata,
						culture = culture,
						kinds = kinds,
					})
				.GetResponse();
		}

		/// <summary>
		/// Gets generic documents that are currently in the deleted state. Use parameters to filter by user or group,
		/// to sort and to paginate.
		/// </summary>
		public ListDocumentsResponse ListDeletedDocuments(string userId = null, string groupId = null, string show = null, string filter = null, string order = null,
			int? offset = null, int? limit = null, bool? includeMetadata = null, string culture = null)
		{
			return
				CreateRequest<ListDocumentsResponse>(
					requestPath: "documents/deleted",
					requestParams: new
					{
						userId = userId,
						groupId = groupId,
						show = show,
						filter = filter,
						order = order,
						offset = offset,
						limit = limit,
						includeMetadata = includeMetadata,
						culture = culture,
					})
				.GetResponse();
		}
	}

	#endregion

	#region Document changes

	public partial class DocumentSharingClient
	{
		/// <summary>
		/// Gets a single document (not in the deleted state).
		/// </summary>
		public GetDocumentResponse GetDocument(Guid documentId, bool? includeMetadata = null, string culture = null)
		{
			// Document ids in every path are formatted with GuidUtility.ToLowerNoDashString, so
			// all requests format the same Guid the same way.
			return
				CreateRequest<GetDocumentResponse>(
					requestPath: "documents/{documentId}",
					requestParams: new
					{
						documentId = GuidUtility.ToLowerNoDashString(documentId),
						includeMetadata = includeMetadata,
						culture = culture,
					})
				.GetResponse();
		}

		/// <summary>
		/// Gets a single document that is currently in the deleted state.
		/// </summary>
		public GetDocumentResponse GetDeletedDocument(Guid documentId, bool? includeMetadata = null, string culture = null)
		{
			return
				CreateRequest<GetDocumentResponse>(
					requestPath: "documents/deleted/{documentId}",
					requestParams: new
					{
						documentId = GuidUtility.ToLowerNoDashString(documentId),

						includeMetadata = includeMetadata,
						culture = culture,
					})
				.GetResponse();
		}

		public sealed class GetDocumentResponse : AutoWebServiceResponse
		{
			public DocumentDto Ok { get; set; }

			public bool NotFound { get; set; }
		}

		/// <summary>
		/// Starts a collaboration on a revision of a document for the specified group.
		/// </summary>
		public NoContentAsyncResponse StartCollaboration(Guid documentId, long revisionNumber, string groupId)
		{
			// Only GroupId is set in the change set. The revision goes in the path, and the group
			// goes in the body.
			var response = CreateRequest<NoContentAsyncResponse>(
					requestPath: "documents/{documentId}/{revisionNumber}/collaboration/start",
					requestParams: new
					{
						documentId = GuidUtility.ToLowerNoDashString(documentId),
						revisionNumber = revisionNumber,
					})
				.WithPostMethod()
				.WithJsonContent(new DocumentChangeSetDto
					{
						GroupId = groupId,
					})
				.GetResponse();

			return response;
		}

		/// <summary>
		/// Ends the collaboration on a revision of a document.
		/// </summary>
		public EndCollaborationResponse EndCollaboration(Guid documentId, long revisionNumber)
		{
			// Sends a POST with no body. Which outcome occurred is reported by the response flags,
			// not by exceptions.
			var response = CreateRequest<EndCollaborationResponse>(
					requestPath: "documents/{documentId}/{revisionNumber}/collaboration/end",
					requestParams: new
					{
						documentId = GuidUtility.ToLowerNoDashString(documentId),
						revisionNumber = revisionNumber,
					})
				.WithPostMethod()
				.GetResponse();

			return response;
		}

		/// <summary>
		/// Ending a collaboration can yield a document id under either Ok or Created, so check
		/// both.
		/// </summary>
		public class EndCollaborationResponse : AsyncResponse
		{
			public DocumentIdDto Ok { get; set; }

			public DocumentIdDto Created { get; set; }

			public bool NoContent { get; set; }

			public bool BadRequest { get; set; }

			public bool NotFound { get; set; }

			public bool Conflict { get; set; }
		}

		/// <summary>
		/// Connects to the collaboration on a document.
		/// </summary>
		public NoContentAsyncResponse Connect(Guid documentId)
		{
			var response = CreateRequest<NoContentAsyncResponse>(
					requestPath: "documents/{documentId}/collaboration/connect",
					requestParams: new
					{
						documentId = GuidUtility.ToLowerNoDashString(documentId),
					})
				.WithPostMethod()
				.GetResponse();

			return response;
		}

		/// <summary>
		/// Disconnects from the collaboration on a document, optionally requesting a copy.
		/// </summary>
		public DisconnectResponse Disconnect(Guid documentId, bool? copy = null)
		{
			// A null copy leaves the choice to the server. True or false requests the copy
			// behavior explicitly.
			var response = CreateRequest<DisconnectResponse>(
					requestPath: "documents/{documentId}/collaboration/disconnect",
					requestParams: new
					{
						documentId = GuidUtility.ToLowerNoDashString(documentId),
						copy = copy,
					})
				.WithPostMethod()
				.GetResponse();

			return response;
		}

		/// <summary>
		/// Created carries the id of the copy when the disconnect produces one.
		/// </summary>
		public class DisconnectResponse : AsyncResponse
		{
			public DocumentIdDto Created { get; set; }

			public bool NoContent { get; set; }

			public bool BadRequest { get; set; }

			public bool NotFound { get; set; }
		}

		/// <summary>
		/// Deletes a generic document.
		/// </summary>
		public NoContentAsyncResponse Delete(Guid documentId, long revisionNumber)
		{
			var response = CreateRequest<NoContentAsyncResponse>(
					requestPath: "documents/{documentId}/{revisionNumber}",
					requestParams: new
					{
						documentId = GuidUtility.ToLowerNoDashString(documentId),
						revisionNumber = revisionNumber,
					})
				.WithDeleteMethod()
				.GetResponse();

			return response;
		}

		/// <summary>
		/// Undeletes a deleted generic document.
		/// </summary>
		public NoContentAsyncResponse Undelete(Guid documentId, long revisionNumber)
		{
			// This is a DELETE like Delete. Only the documents/deleted path tells the two calls
			// apart, so keep the paths distinct.
			var response = CreateRequest<NoContentAsyncResponse>(
					requestPath: "documents/deleted/{documentId}/{revisionNumber}",
					requestParams: new
					{
						documentId = GuidUtility.ToLowerNoDashString(documentId),
						revisionNumber = revisionNumber,
					})
				.WithDeleteMethod()
				.GetResponse();

			return response;
		}

		/// <summary>
		/// Renames a users' generic document.
		/// </summary>
		public NoContentAsyncResponse Rename(Guid documentId, long revisionNumber, string title)
		{
			// Only Title is set in the change set, and the revision to rename goes in the path.
			var response = CreateRequest<NoContentAsyncResponse>(
					requestPath: "documents/{documentId}/{revisionNumber}/rename",
					requestParams: new
					{
						documentId = GuidUtility.ToLowerNoDashString(documentId),
						revisionNumber = revisionNumber,
					})
				.WithJsonContent(new DocumentChangeSetDto
					{
						Title = title,
					})
				.WithPostMethod()
				.GetResponse();

			return response;
		}

		/// <summary>
		/// Duplicates a users' generic document and optionally renames it.
		/// </summary>
		public DuplicateDocumentResponse Duplicate(Guid documentId, string title = null)
		{
			var request = CreateRequest<DuplicateDocumentResponse>(
				requestPath: "documents/{documentId}/duplicate",
				requestParams: new { documentId = GuidUtility.ToLowerNoDashString(documentId) });

			// The body is sent only when a new title is given. Without one, the POST carries no
			// content.
			if (title != null)
			{
				request = request.WithJsonContent(new DocumentChangeSetDto
				{
					Title = title,
				});
			}
			return request.WithPostMethod().GetResponse();
		}

		public sealed class DuplicateDocumentResponse : AsyncResponse
		{
			public DocumentIdDto Created { get; set; }

			public bool NotFound { get; set; }
		}
	}

	#endregion

	#region AsyncResponse

	public partial class DocumentSharingClient
	{
		/// <summary>
		/// A response with Accepted set and a Location is the pending form that
		/// ProcessAsyncResponse polls until it settles.
		/// </summary>
		public abstract class AsyncResponse : AutoWebServiceResponse
		{
			public bool Accepted { get; set; }

			public string Location { get; set; }
		}
	}

	#endregion

	#region ProcessAsyncResponse

	public partial class DocumentSharingClient
	{
		/// <summary>
		/// Polls the location of an accepted asynchronous response until it is no longer
		/// accepted or the wait time has elapsed.
		/// </summary>
		public TAsyncResponse ProcessAsyncResponse<TAsyncResponse>(TAsyncResponse asyncResponse, int millisecondsToWait = -1, int millisecondsToDelay = 1000)
			where TAsyncResponse : AsyncResponse
		{
			// Checked before anything else so that a null response fails here rather than on the
			// first property access below.
			if (asyncResponse == null)
			{
				throw new ArgumentNullException("asyncResponse");
			}

			// Polling needs both a pending status and a place to poll. Any other response,
			// including an accepted one without a Location, is returned unchanged without a
			// request.
			if (asyncResponse.Accepted
				&& !StringUtility.IsNullOrEmpty(asyncResponse.Location))
			{
				var stopwatch = Stopwatch.StartNew();
				// The stopwatch is stopped when this block is left, whether the loop ends normally
				// or a request throws.
				using (Scope.Create(stopwatch.Stop))
				{
					// The time limit is only checked before each poll, and the sleep comes after
					// the poll. The total can therefore run past millisecondsToWait by up to one
					// delay plus one request. For example, with a wait of 5000 and a delay of
					// 1000, a poll at 4999 ms is followed by a sleep to about 5999 ms before the
					// loop stops. A wait of Timeout.Infinite (-1) polls until the response is no
					// longer accepted. Any other wait of zero or less returns the original response
					// without polling.
					while (millisecondsToWait == Timeout.Infinite || stopwatch.ElapsedMilliseconds < millisecondsToWait)
					{
						// Each poll replaces the response, so the next poll follows the Location
						// of the latest response. If time runs out, the last response is returned
						// even though it is still Accepted.
						asyncResponse = CreateRequest<TAsyncResponse>(asyncResponse.Location).GetResponse();

						// Any outcome other than Accepted ends polling at once, with no further
						// delay.
						if (!asyncResponse.Accepted)
						{
							break;
						}

						Thread.Sleep(millisecondsToDelay);
					}
				}
			}
			return asyncResponse;
		}
	}

	#endregion

	#region NoContentResponse

	public partial class DocumentSharingClient
	{
		public sealed class NoContentResponse : AutoWebServiceResponse
		{
			public bool NoContent { get; set; }

			public bool BadRequest { get; set; }

			public bool NotFound { get; set; }

			public bool Conflict { get; set; }
		}
	}

	#endregion

	#region NoContentAsyncResponse

	public partial class DocumentSharingClient
	{
		/// <summary>
		/// Each flag names one outcome of the request. The MethodNotAllowed flag is the one not
		/// shared with NoContentResponse.
		/// </summary>
		public class NoContentAsyncResponse : AsyncResponse
		{
			public bool NoContent { get; set; }

			public bool BadRequest { get; set; }

			public bool NotFound { get; set; }

			public bool Conflict { get; set; }

			public bool MethodNotAllowed { get; set; }
		}
	}

	#endregion

	#region Document lists

	public partial class DocumentSharingClient
	{
		public sealed class GetDocumentsResponse : AutoWebServiceResponse
		{
			public ListDocumentsResultDto Ok { get; set; }

			public bool BadRequest { get; set; }
		}

		public sealed class ListDocumentsResponse : AutoWebServiceResponse
		{
			public ListDocumentsResultDto Ok { get; set; }

			public bool NotFound { get; set; }

			public bool BadRequest { get; set; }

			public bool Forbidden { get; set; }
		}
	}

	#endregion

	#region Publication

	public partial class DocumentSharingClient
	{
		/// <summary>
		/// Sets the groups to which a document is published.
		/// </summary>
		public UpdatePublicationResponse UpdatePublication(Guid documentId, IEnumerable<string> groupIds)
		{
			// PUT sends the full set of groups. A null groupIds is sent as an empty list, so the
			// body always carries GroupIds.
			return
				CreateRequest<UpdatePublicationResponse>(
					requestPath: "documents/{documentId}/publication",
					requestParams: new { documentId = GuidUtility.ToLowerNoDashString(documentId) })
				.WithPutMethod()
				.WithJsonContent(new UpdatePublicationDto
					{
						GroupIds = EnumerableUtility.EmptyIfNull(groupIds).ToReadOnlyCollection(),
					})
				.GetResponse();
		}

		/// <summary>
		/// Re-publish a document with latest changes made.
		/// </summary>
		public RepublishResponse Republish(Guid documentId)
		{
			var request = CreateRequest<RepublishResponse>(
				requestPath: "documents/{documentId}/publication/republish",
				requestParams: new { documentId = GuidUtility.ToLowerNoDashString(documentId) });
			return request
				.WithPostMethod()
				.GetResponse();
		}

		/// <summary>
		/// Copies a published document.
		/// </summary>
		public CopyResponse Copy(Guid documentId)
		{
			var request = CreateRequest<CopyResponse>(
				requestPath: "documents/{documentId}/copy",
				requestParams: new { documentId = GuidUtility.ToLowerNoDashString(documentId) });
			return request
				.WithPostMethod()
				.GetResponse();
		}

		public sealed class UpdatePublicationResponse : AutoWebServiceResponse
		{
			public PublicationDto Ok { get; set; }

			public PublicationDto Created { get; set; }

			public bool NoContent { get; set; }

			public bool NotFound { get; set; }

			public bool MethodNotAllowed { get; set; }

			public bool BadRequest { get; set; }
		}

		public sealed class RepublishResponse : AutoWebServiceResponse
		{
			public PublicationDto Ok { get; set; }

			public bool NotFound { get; set; }

			public bool MethodNotAllowed { get; set; }

			public bool BadRequest { get; set; }
		}

		/// <summary>
		/// Copy results can arrive as either Ok or Created, and both carry a DocumentIdDto.
		/// </summary>
		public sealed class CopyResponse : AutoWebServiceResponse
		{
			public DocumentIdDto Ok { get; set; }

			public DocumentIdDto Created { get; set; }

			public bool NotFound { get; set; }

			public bool MethodNotAllowed { get; set; }

			public bool BadRequest { get; set; }
		}
	}

	#endregion
}

#pragma warning restore IDE1006
