// Stand-in for the remote document sharing service (014): documents listed, read, renamed, duplicated, deleted and
// undeleted, published and copied, and collaborations on them, kept in memory. Long operations answer 202 Accepted
// with a root-relative Location that reports the result once the operation is done.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using Lorvinix.DocumentSharing.Contracts;
using Sytato.Utility;
using Sytato.Utility.Json;

namespace Services.DocumentSharing
{
	/// <summary>
	/// The document sharing service under /documentsharing/. No route creates a document: the documents and the current
	/// user come from the seed file documentsharing.json (a <see cref="DocumentSharingSeed"/>) or from <see cref="Seed"/>.
	/// A long operation checks at once that the document exists, then runs <see cref="OperationDelay"/> later, when
	/// its Location (or any other route) is next requested; its Location then answers with its result.
	/// </summary>
	public sealed class DocumentSharingService : Service
	{
		public DocumentSharingService()
		{
			OperationDelay = TimeSpan.FromMilliseconds(200);
			DocumentSharingSeed seed = ServiceSeed.Load<DocumentSharingSeed>(Prefix);
			if (seed != null)
				Seed(seed);
		}

		public override string Prefix => "documentsharing";

		/// <summary>
		/// How long after it is accepted a long operation is done.
		/// </summary>
		public TimeSpan OperationDelay { get; set; }

		/// <summary>
		/// Sets the current user and adds the seed's documents.
		/// </summary>
		public void Seed(DocumentSharingSeed seed)
		{
			m_userId = seed.UserId;
			foreach (DocumentDto document in seed.Documents ?? new List<DocumentDto>())
				m_documents.Add(document.DocumentId, document);
		}

		public override ServiceResult Handle(ServiceRequest r)
		{
			foreach (Operation due in m_operations.Values.Where(x => x.Result == null && x.Due <= DateTime.UtcNow).ToList())
				due.Result = due.Work();

			if (r.Is("GET", "operations/{operationId}"))
			{
				Operation operation;
				if (!m_operations.TryGetValue(r.Args["operationId"], out operation))
					return ServiceResult.NotFound();
				return operation.Result ?? Accepted(r.Args["operationId"]);
			}
			if (r.Is("GET", "documents") || r.Is("GET", "documents/deleted"))
				return ListDocuments(r, r.Path.EndsWith("deleted", StringComparison.OrdinalIgnoreCase));
			if (r.Is("GET", "documents/deleted/{documentId}"))
				return GetDocument(r, true);
			if (r.Is("GET", "documents/{documentId}"))
				return GetDocument(r, false);
			if (r.Is("DELETE", "documents/deleted/{documentId}/{revision}"))
				return Undelete(r);
			return HandleChanges(r) ?? HandleCollaboration(r) ?? HandlePublication(r);
		}

		private ServiceResult ListDocuments(ServiceRequest r, bool deleted)
		{
			int? offset = r.IntQuery("offset");
			int? limit = r.IntQuery("limit");
			if (offset < 0 || limit < 0)
				return ServiceResult.Empty(HttpStatusCode.BadRequest);
			string groupId = r.Query["groupId"];
			string[] kinds = r.Query["kinds"]?.Split(',');
			IEnumerable<DocumentDto> documents = m_documents.Values
				.Where(x => x.IsDeleted == deleted)
				.Where(x => r.Query["userId"] == null || x.Creator?.UserId == r.Query["userId"])
				.Where(x => groupId == null || x.Collaboration?.Group?.GroupId == groupId || (x.Publication?.Groups?.Any(g => g.GroupId == groupId) ?? false))
				.Where(x => kinds == null || kinds.Contains(x.Kind?.Name))
				.Where(x => r.Query["filter"] == null || (x.Title ?? "").IndexOf(r.Query["filter"], StringComparison.OrdinalIgnoreCase) >= 0);
			documents = r.Query["order"] == "title" ? documents.OrderBy(x => x.Title) : documents.OrderByDescending(x => x.ModifiedDate);
			List<DocumentDto> list = documents.ToList();
			return ServiceResult.Ok(new ListDocumentsResultDto
			{
				TotalCount = list.Count,
				Documents = list.Skip(offset ?? 0).Take(limit ?? int.MaxValue).Select(x => WithMetadata(x, r)).ToReadOnlyCollection(),
			});
		}

		private ServiceResult GetDocument(ServiceRequest r, bool deleted)
		{
			DocumentDto document = FindDocument(r);
			return document == null || document.IsDeleted != deleted ? ServiceResult.NotFound() : ServiceResult.Ok(WithMetadata(document, r));
		}

		private ServiceResult HandleChanges(ServiceRequest r)
		{
			if (r.Is("DELETE", "documents/{documentId}/{revision}"))
			{
				return Accept(r, false, document =>
				{
					if (document.Collaboration != null)
						return ServiceResult.Empty(HttpStatusCode.MethodNotAllowed);
					document.IsDeleted = true;
					Changed(document);
					return ServiceResult.NoContent();
				});
			}
			if (r.Is("POST", "documents/{documentId}/{revision}/rename"))
			{
				DocumentChangeSetDto changes = r.ReadJson<DocumentChangeSetDto>();
				if (changes == null || !changes.Title.HasValue || string.IsNullOrEmpty(changes.Title.Value))
					return ServiceResult.Empty(HttpStatusCode.BadRequest);
				return Accept(r, false, document =>
				{
					document.Title = changes.Title.Value;
					if (document.Publication != null)
						document.Publication.IsOutdated = true;
					Changed(document);
					return ServiceResult.NoContent();
				});
			}
			if (r.Is("POST", "documents/{documentId}/duplicate"))
			{
				DocumentChangeSetDto changes = r.ReadJson<DocumentChangeSetDto>();
				return Accept(r, false, document => ServiceResult.Created(IdOf(AddDocument(document, changes != null && changes.Title.HasValue ? changes.Title.Value : document.Title))));
			}
			return null;
		}

		private ServiceResult Undelete(ServiceRequest r)
		{
			return Accept(r, true, document =>
			{
				document.IsDeleted = false;
				Changed(document);
					return ServiceResult.NoContent();
			});
		}

		private ServiceResult HandleCollaboration(ServiceRequest r)
		{
			if (r.Is("POST", "documents/{documentId}/{revision}/collaboration/start"))
			{
				DocumentChangeSetDto changes = r.ReadJson<DocumentChangeSetDto>();
				if (changes == null || !changes.GroupId.HasValue || string.IsNullOrEmpty(changes.GroupId.Value))
					return ServiceResult.Empty(HttpStatusCode.BadRequest);
				return Accept(r, false, document =>
				{
					if (document.Kind == null || !document.Kind.AllowCollaboration)
						return ServiceResult.Empty(HttpStatusCode.MethodNotAllowed);
					if (document.Collaboration != null)
						return ServiceResult.Empty(HttpStatusCode.Conflict);
					document.Collaboration = new CollaborationDto { Group = new GroupDto { GroupId = changes.GroupId.Value }, Date = DateTime.UtcNow, CollaboratorCount = 1, IsConnected = true };
					Changed(document);
					return ServiceResult.NoContent();
				});
			}
			if (r.Is("POST", "documents/{documentId}/{revision}/collaboration/end"))
			{
				return Accept(r, false, document =>
				{
					if (document.Collaboration == null)
						return ServiceResult.Empty(HttpStatusCode.Conflict);
					document.Collaboration = null;
					Changed(document);
					return ServiceResult.Ok(IdOf(document));
				});
			}
			if (r.Is("POST", "documents/{documentId}/collaboration/connect"))
			{
				return Accept(r, false, document =>
				{
					if (document.Collaboration == null)
						return ServiceResult.Empty(HttpStatusCode.Conflict);
					if (document.Collaboration.IsConnected != true)
						document.Collaboration.CollaboratorCount++;
					document.Collaboration.IsConnected = true;
					return ServiceResult.NoContent();
				});
			}
			if (r.Is("POST", "documents/{documentId}/collaboration/disconnect"))
			{
				bool copy = r.Query["copy"] == "true";
				return Accept(r, false, document =>
				{
					if (document.Collaboration == null || document.Collaboration.IsConnected != true)
						return ServiceResult.Empty(HttpStatusCode.BadRequest);
					document.Collaboration.IsConnected = false;
					document.Collaboration.CollaboratorCount--;
					return copy ? ServiceResult.Created(IdOf(AddDocument(document, document.Title))) : ServiceResult.NoContent();
				});
			}
			return null;
		}

		private ServiceResult HandlePublication(ServiceRequest r)
		{
			bool isUpdate = r.Is("PUT", "documents/{documentId}/publication");
			bool isRepublish = !isUpdate && r.Is("POST", "documents/{documentId}/publication/republish");
			bool isCopy = !isUpdate && !isRepublish && r.Is("POST", "documents/{documentId}/copy");
			if (!isUpdate && !isRepublish && !isCopy)
				return null;
			DocumentDto document = FindDocument(r);
			if (document == null || document.IsDeleted)
				return ServiceResult.NotFound();

			if (isUpdate)
			{
				UpdatePublicationDto update = r.ReadJson<UpdatePublicationDto>();
				if (document.Kind == null || !document.Kind.AllowPublication)
					return ServiceResult.Empty(HttpStatusCode.MethodNotAllowed);
				if (update == null || update.GroupIds == null)
					return ServiceResult.Empty(HttpStatusCode.BadRequest);
				bool isNew = document.Publication == null;
				if (update.GroupIds.Count == 0)
				{
					document.Publication = null;
					return ServiceResult.NoContent();
				}
				document.Publication = document.Publication ?? new PublicationDto { Date = DateTime.UtcNow, Title = document.Title };
				document.Publication.Groups = update.GroupIds.Select(x => new PublicationGroupDto { GroupId = x, DownloadCount = 0 }).ToReadOnlyCollection();
				return isNew ? ServiceResult.Created(document.Publication) : ServiceResult.Ok(document.Publication);
			}
			if (document.Publication == null)
				return ServiceResult.Empty(HttpStatusCode.BadRequest);
			if (isRepublish)
			{
				document.Publication.Date = DateTime.UtcNow;
				document.Publication.Title = document.Title;
				document.Publication.IsOutdated = false;
				return ServiceResult.Ok(document.Publication);
			}

			// the user's copy of a publication is made once; copying again gives the same copy
			DocumentDto existing = m_documents.Values.FirstOrDefault(x => !x.IsDeleted && x.Copy?.Source?.DocumentId == document.DocumentId && x.Creator?.UserId == m_userId);
			if (existing != null)
				return ServiceResult.Ok(IdOf(existing));
			DocumentDto copy = AddDocument(document, document.Publication.Title);
			copy.Copy = new CopyDto { Date = DateTime.UtcNow, Source = new CopySourceDto { DocumentId = document.DocumentId, PublicationDate = document.Publication.Date, Creator = document.Creator } };
			foreach (PublicationGroupDto group in document.Publication.Groups ?? new ReadOnlyCollection<PublicationGroupDto>(new PublicationGroupDto[0]))
				group.DownloadCount = (group.DownloadCount ?? 0) + 1;
			return ServiceResult.Created(IdOf(copy));
		}

		/// <summary>
		/// Answers 404 if the document is missing (or not in the deleted state asked for) and 400 if the revision
		/// isn't a number; else accepts the operation, which runs later.
		/// </summary>
		private ServiceResult Accept(ServiceRequest r, bool deleted, Func<DocumentDto, ServiceResult> work)
		{
			DocumentDto document = FindDocument(r);
			if (document == null || document.IsDeleted != deleted)
				return ServiceResult.NotFound();
			long revision = 0;
			if (r.Args.ContainsKey("revision") && !long.TryParse(r.Args["revision"], out revision))
				return ServiceResult.Empty(HttpStatusCode.BadRequest);
			long? expected = r.Args.ContainsKey("revision") ? revision : default(long?);

			string operationId = GuidUtility.ToLowerNoDashString(Guid.NewGuid());
			m_operations.Add(operationId, new Operation
			{
				Due = DateTime.UtcNow + OperationDelay,
				// a revision that is no longer the document's is a conflict
				Work = () => expected != null && expected != document.RevisionNumber ? ServiceResult.Empty(HttpStatusCode.Conflict) : work(document),
			});
			return Accepted(operationId);
		}

		private ServiceResult Accepted(string operationId)
		{
			return ServiceResult.Empty(HttpStatusCode.Accepted).WithHeader("Location", "/" + Prefix + "/operations/" + operationId);
		}

		/// <summary>
		/// Marks the document changed: the next revision, modified now.
		/// </summary>
		private static void Changed(DocumentDto document)
		{
			document.RevisionNumber++;
			document.ModifiedDate = DateTimeOffset.UtcNow;
		}

		private DocumentDto AddDocument(DocumentDto source, string title)
		{
			DocumentDto document = new DocumentDto
			{
				DocumentId = Guid.NewGuid(),
				RevisionNumber = 1,
				ModifiedDate = DateTimeOffset.UtcNow,
				Title = title,
				Creator = new UserDto { UserId = m_userId },
				Kind = source.Kind,
				Metadata = source.Metadata?.DeepClone(),
			};
			m_documents.Add(document.DocumentId, document);
			return document;
		}

		private DocumentDto FindDocument(ServiceRequest r)
		{
			Guid? documentId = r.GuidArg("documentId");
			DocumentDto document;
			return documentId != null && m_documents.TryGetValue(documentId.Value, out document) ? document : null;
		}

		private static DocumentIdDto IdOf(DocumentDto document)
		{
			return new DocumentIdDto { DocumentId = document.DocumentId };
		}

		private static DocumentDto WithMetadata(DocumentDto document, ServiceRequest r)
		{
			if (r.Query["includeMetadata"] == "true" || document.Metadata == null)
				return document;
			DocumentDto copy = JsonUtility.FromJson<DocumentDto>(JsonUtility.ToJson(document));
			copy.Metadata = null;
			return copy;
		}

		private sealed class Operation
		{
			public DateTime Due;
			public Func<ServiceResult> Work;
			public ServiceResult Result;
		}

		readonly Dictionary<Guid, DocumentDto> m_documents = new Dictionary<Guid, DocumentDto>();
		readonly Dictionary<string, Operation> m_operations = new Dictionary<string, Operation>();
		string m_userId;
	}

	/// <summary>
	/// The content of the seed file documentsharing.json.
	/// </summary>
	public sealed class DocumentSharingSeed
	{
		/// <summary>
		/// The id of the current user, the creator of duplicates and copies.
		/// </summary>
		public string UserId { get; set; }

		/// <summary>
		/// The documents.
		/// </summary>
		public List<DocumentDto> Documents { get; set; }
	}
}
