using Sytato.Utility;
using Sytato.Utility.Net;
using Sytato.Utility.Json;
using Sytato.Utility.Json.Web;

using Lorvinix.Documents.ReadingPlans.Contracts;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Web;

namespace Lorvinix.Documents.ReadingPlans.Client
{
    /// <summary>
    /// Client for interacting with the Reading Plans service API endpoints.
    /// </summary>
    public class ReadingPlansClient : JsonWebServiceClientBase
    {
        #region Method Parameters

        /// <summary>
        /// The dashes are quoted, so they stay literal separators and are never replaced by a
        /// culture's date separator. Together with the invariant culture, 30 July 2012 always
        /// formats as 2012-07-30.
        /// </summary>
        private const string c_dateOnlyFormat = "yyyy'-'MM'-'dd";

        #endregion

        #region ReadingPlans Type Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadingPlansClient"/> class.
        /// </summary>
        /// <param name="clientSettings">The client settings.</param>
        public ReadingPlansClient(JsonWebServiceClientSettings clientSettings) : base(Properties.Settings.Default.BaseUri, clientSettings) {}
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ReadingPlansClient"/> class.
        /// </summary>
        /// <param name="baseUri">The base URI.</param>
        /// <param name="clientSettings">The client settings.</param>
        public ReadingPlansClient(Uri baseUri, JsonWebServiceClientSettings clientSettings) : base(baseUri, clientSettings) {}

        /// <summary>
        /// Gets one page of reading plans with details.
        /// </summary>
        /// <param name="offset">The page offset for paging</param>
        /// <param name="limit">The page limit for paging</param>
        /// <param name="showStatus">Query status of plans</param>
        /// <param name="sessionsOffset">The page offset for paging reading plan sessions</param>
        /// <param name="sessionsLimit">The page limit for paging reading plan sessions</param>
        /// <param name="skipReadSessions">Whether to skip those sessions that have been already read.</param>
        /// <param name="noLibApi">Suppress API calls to Sytato, including the retrieval of reference content. This should be used with performance critical code like mobile device synchronizations. Default is to allow calls.</param>
        /// <param name="groupId">The GroupID to fitler on.</param>
        /// <param name="refInclude">Whitelist of fields to include in Reference and/or ReferenceUrl. If not specified, assume all fields are requested.</param>
        /// <param name="contentsEntryInclude">Whitelist of fields to include in a ContentsEntry. If not specified, assume a type of None</param>
        /// <param name="displayArticleInclude">Whitelist of fields to include in DisplayArticle. If not specified, assume a type of None</param>
        /// <param name="refStyle">Requests the Sytato api the desired style of the bible reference. If not specified, assume the default style of the version of Bible Reference.</param>
        /// <param name="refCulture">The culture for which the value should be returned (e.g. ‘en-us’ for English US, ‘en-us-contemporary’ for contemporary US English). If none is provided, it will default to Clean.</param>
        public GetReadingPlansResponse GetReadingPlans(int? offset = null, 
            int? limit = null, 
            bool? showStatus = null,
            int? sessionsOffset = null, 
            int? sessionsLimit = null, 
            bool? skipReadSessions = null,
            bool? noLibApi = null,
            String groupId = null,
            ReferenceFieldsDto? refInclude = null,
            NonReferenceFieldsDto? contentsEntryInclude = null,
            NonReferenceFieldsDto? displayArticleInclude = null,
            ReferenceStyleDto? refStyle = null,
            string refCulture = null)
        {
            // The three include options go into the path as a query string. Every other argument
            // travels in the anonymous object, and null entries stand for options the caller left
            // unset.
            string path = GetPathWithIncludeQueryString("plans", refInclude, contentsEntryInclude, displayArticleInclude);
            // The anonymous object's member names must match the service's parameter names.
            // Renaming a local here changes what is sent.
            return CreateRequest<GetReadingPlansResponse>(path,
                new
                {
                    offset, 
                    limit, 
                    showStatus,
                    sessionsOffset, 
                    sessionsLimit, 
                    skipReadSessions,
                    noLibApi,
                    groupId,
                    refStyle,
                    refCulture
                }).GetResponse();
        }
        
        /// <summary>
        /// Gets a single reading plan with details.
        /// </summary>
        /// <param name="id">The reading plan ID</param>
        /// <param name="showStatus">Query status of plans</param>
        /// <param name="sessionsOffset">The page offset for paging reading plan sessions</param>
        /// <param name="sessionsLimit">The page limit for paging reading plan sessions</param>
        /// <param name="skipReadSessions">Whether to skip those sessions that have been already read.</param>
        /// <param name="noLibApi">Suppress API calls to Sytato, including the retrieval of reference content. This should be used with performance critical code like mobile device synchronizations. Default is to allow calls.</param>
        /// <param name="refInclude">Whitelist of fields to include in Reference and/or ReferenceUrl. If not specified, assume all fields are requested.</param>
        /// <param name="contentsEntryInclude">Whitelist of fields to include in a ContentsEntry. If not specified, assume a type of None</param>
        /// <param name="displayArticleInclude">Whitelist of fields to include in DisplayArticle. If not specified, assume a type of None</param>
        /// <param name="refStyle">Requests the Sytato api the desired style of the bible reference. If not specified, assume the default style of the version of Bible Reference.</param>
        /// <param name="refCulture">The culture for which the value should be returned (e.g. ‘en-us’ for English US, ‘en-us-contemporary’ for contemporary US English). If none is provided, it will default to Clean. This only applies if refStyle parameter is specified.</param>
        public GetReadingPlanResponse GetReadingPlan(Guid id, 
            bool? showStatus = null,
            int? sessionsOffset = null, 
            int? sessionsLimit = null, 
            bool? skipReadSessions = null,
            bool? noLibApi = null,
            ReferenceFieldsDto? refInclude = null,
            NonReferenceFieldsDto? contentsEntryInclude = null,
            NonReferenceFieldsDto? displayArticleInclude = null,
            ReferenceStyleDto? refStyle = null,
            string refCulture = null)
        {
            // The path template names {id}, and the anonymous object supplies a member called id
            // alongside it. Renaming either one breaks the pairing.
            string path = GetPathWithIncludeQueryString("plans/{id}", refInclude, contentsEntryInclude, displayArticleInclude);
            return CreateRequest<GetReadingPlanResponse>(path,
                new
                {
                    id,
                    showStatus,
                    sessionsOffset, 
                    sessionsLimit, 
                    skipReadSessions,
                    noLibApi,
                    refStyle,
                    refCulture
                }).GetResponse();
        }

        /// <summary>
        /// Gets one page of reading plan sessions with details.
        /// </summary>
        /// <param name="id">The reading plan ID</param>
        /// <param name="offset">The page offset for paging</param>
        /// <param name="limit">The page limit for paging</param>
        /// <param name="skipReadSessions">Whether to skip those sessions that have been already read.</param>
        /// <param name="noLibApi">Suppress API calls to Sytato, including the retrieval of reference content. This should be used with performance critical code like mobile device synchronizations. Default is to allow calls.</param>
        /// <param name="refInclude">Whitelist of fields to include in Reference and/or ReferenceUrl. If not specified, assume all fields are requested.</param>
        /// <param name="contentsEntryInclude">Whitelist of fields to include in a ContentsEntry. If not specified, assume a type of None</param>
        /// <param name="displayArticleInclude">Whitelist of fields to include in DisplayArticle. If not specified, assume a type of None</param>
        /// <param name="refStyle">Requests the Sytato api the desired style of the bible reference. If not specified, assume the default style of the version of Bible Reference.</param>
        /// <param name="refCulture">The culture for which the value should be returned (e.g. ‘en-us’ for English US, ‘en-us-contemporary’ for contemporary US English). If none is provided, it will default to Clean.</param>
         public GetReadingPlanSessionsResponse GetReadingPlanSessions(Guid id, 
            int? offset = null, 
            int? limit = null, 
            bool? skipReadSessions = null,
            bool? noLibApi = null,
            ReferenceFieldsDto? refInclude = null,
            NonReferenceFieldsDto? contentsEntryInclude = null,
            NonReferenceFieldsDto? displayArticleInclude = null,
            ReferenceStyleDto? refStyle = null,
            string refCulture = null)
        {
            // This builds the same query string as the plan-level calls, so these options behave
            // the same for sessions fetched on their own.
            string path = GetPathWithIncludeQueryString("plans/{id}/sessions", refInclude, contentsEntryInclude, displayArticleInclude);
            return CreateRequest<GetReadingPlanSessionsResponse>(path,
                new
                {
                    id,
                    offset, 
                    limit, 
                    skipReadSessions,
                    noLibApi,
                    refStyle,
                    refCulture
                }).GetResponse();
        }


		/// <summary>
        /// Gets the plan status as detailed in ReadingPlanStatusSummaryDto for a given plan id.
        /// </summary>
        /// <param name="id">The reading plan</param>
		/// <param name="today">The current date, hhmmss ignored</param>
		/// <param name="limit">The limit for paging. Defaults to 10 if not set, limted to 100.</param>
		/// <param name="offset">The offset for paging. Defaults to 0 if not set.</param>
        public GetReadingPlanSessionsBehindResponse GetReadingPlanStatusSummary(Guid id, DateTime today,
			int limit = 10,
			int offset = 0)
        {
            // Here today is sent as a DateTime rather than through ToUriDate. limit and offset are
            // not nullable, so their defaults of 10 and 0 are always sent.
            return CreateRequest<GetReadingPlanSessionsBehindResponse>("plans/{id}/statussummary",
                new
                {
                    id,
                    today,
					limit,
					offset,
                }).GetResponse();
        }

		/// <summary>
		/// Gets the plan statuses for a set of users as detailed in ReadingPlanStatusSummaryDto for a given plan id.
		/// </summary>
		/// <param name="id">The reading plan</param>
		/// <param name="today">The current date, hhmmss ignored</param>
		/// <param name="limit">The limit for paging. Defaults to 10 if not set, limted to 100.</param>
		/// <param name="offset">The offset for paging. Defaults to 0 if not set.</param>
		public GetReadingPlanSessionsBehindResponse GetReadingPlanUserStatuses(Guid id, DateTime today,
			int limit = 10,
			int offset = 0)
		{
			// This endpoint returns the same response type as GetReadingPlanStatusSummary and
			// takes the same arguments. The two differ only in the route segment.
			return CreateRequest<GetReadingPlanSessionsBehindResponse>("plans/{id}/statuses",
				new
				{
					id,
					today,
					limit,
					offset,
				}).GetResponse();
		}

        /// <summary>
        /// Creates a new reading plan.
        /// </summary>
        /// <param name="plan">The reading plan details</param>
        public CreateReadingPlanResponse CreateReadingPlan(CreateReadingPlanRequestDto plan)
        {
            // The plan is sent as the JSON body of a POST. The route has no placeholders, so no
            // anonymous object is passed.
            var request = CreateRequest<CreateReadingPlanResponse>("plans")
                .WithPostMethod()
                .WithJsonContent(plan);
            return request.GetResponse();
        }

        /// <summary>
        /// Deletes a reading plan.
        /// </summary>
        /// <param name="id">The reading plan ID</param>
        public DeleteReadingPlanResponse DeleteReadingPlan(Guid id)
        {
            // Success is reported through DeleteReadingPlanResponse.NoContent, since the response
            // defines no other member.
            var request = CreateRequest<DeleteReadingPlanResponse>("plans/{id}",
                new
                {
                    id
                }).WithDeleteMethod();
            return request.GetResponse();
        }

        /// <summary>
        /// Changes the title and/or description of a reading plan resource.
        /// </summary>
        /// <param name="id">The reading plan ID</param>
        /// <param name="resource">The reading plan resource to change</param>
        public ChangeResourceToReadResponse ChangeResourceToRead(Guid id, ReadingPlanResourceDto resource)
        {
            // This is a PUT with the resource as its JSON body. The id only fills the route
            // placeholder.
            var request = CreateRequest<ChangeResourceToReadResponse>("plans/{id}/resource",
                new
                {
                    id
                }).WithPutMethod().WithJsonContent(resource);
            return request.GetResponse();
        }

        /// <summary>
        /// Mark a session read or unread.
        /// </summary>
        /// <param name="id">The reading plan id</param>
        /// <param name="date">The session date</param>
        /// <param name="session">Details of the session to be marked read</param>
        public MarkSessionResponse MarkSession(Guid id, DateTime date, MarkSessionRequestDto session)
        {
            // Unlike MarkSessionRead and MarkSessionUnread, this is a PUT and carries a JSON body.
            // The request DTO supplies the state, not the route. The id and date are converted to
            // strings first, so the URL does not depend on Guid or DateTime default formatting or
            // on the current culture.
            var request = CreateRequest<MarkSessionResponse>("plans/{id}/sessions/{date}/isRead",
                new
                    {
                        id = ToUriGuid(id),
                        date = ToUriDate(date)
                    })
                .WithPutMethod()
                .WithJsonContent(session);
            return request.GetResponse();
        }

        /// <summary>
        /// Mark a session read.
        /// </summary>
        /// <param name="id">The reading plan id</param>
        /// <param name="date">The session date</param>
        public MarkSessionResponse MarkSessionRead(Guid id, DateTime date)
        {
            // This is a POST with no body; the final route segment alone selects "read". The date
            // is reduced to yyyy-MM-dd, so any time of day is dropped.
            var request = CreateRequest<MarkSessionResponse>("plans/{id}/sessions/{date}/read",
                new
                {
                    id = ToUriGuid(id),
                    date = ToUriDate(date)
                }).WithPostMethod();
            return request.GetResponse();
        }

        /// <summary>
        /// Mark a session unread.
        /// </summary>
        /// <param name="id">The reading plan id</param>
        /// <param name="date">The session date</param>
        public MarkSessionResponse MarkSessionUnread(Guid id, DateTime date)
        {
            // This mirrors MarkSessionRead; only the final route segment differs.
            var request = CreateRequest<MarkSessionResponse>("plans/{id}/sessions/{date}/unread",
                new
                {
                    id = ToUriGuid(id),
                    date = ToUriDate(date)
                }).WithPostMethod();
            return request.GetResponse();
        }

        /// <summary>
        /// Attempts to mark a session as caught up.
        /// </summary>
        /// <param name="id">The reading plan id</param>
        /// <param name="date">The session date</param>
        public CatchUpResponse CatchUp(Guid id, DateTime date)
        {
            // This uses the same id and date formatting as the mark calls. Success is reported
            // only through CatchUpResponse.NoContent.
            var request = CreateRequest<CatchUpResponse>("plans/{id}/sessions/{date}/catchUp",
                new
                    {
                        id = ToUriGuid(id),
                        date = ToUriDate(date)
                    }).WithPostMethod();
            return request.GetResponse();
        }

        /// <summary>
        /// Retrieves the current version of a reading plan's schedule.
        /// </summary>
        /// <param name="id">The reading plan id</param>
        public GetScheduleResponse GetCurrentSchedule(Guid id)
        {
            // "current" is a literal route segment, while GetSchedule puts a revision number in
            // the same position.
            var request = CreateRequest<GetScheduleResponse>("plans/{id}/schedules/current",
                new
                {
                    id = ToUriGuid(id)
                });
            return request.GetResponse();
        }

        /// <summary>
        /// Retrieves a specific version of a reading plan's schedule.
        /// </summary>
        /// <param name="id">The reading plan id</param>
        /// <param name="revisionNumber">The internal revision number of the schedule</param>
        public GetScheduleResponse GetSchedule(Guid id, long revisionNumber)
        {
            // revisionNumber is a long and is passed as is, not converted like id.
            var request = CreateRequest<GetScheduleResponse>("plans/{id}/schedules/{revisionNumber}",
                new
                {
                    id = ToUriGuid(id),
                    revisionNumber
                });
            return request.GetResponse();
        }

        /// <summary>
        /// Gets a list of all 'master' reading plan templates with details.
        /// </summary>
        /// <param name="offset">The page offset for paging</param>
        /// <param name="limit">The page limit for paging</param>
        public GetReadingPlanTemplatesResponse GetReadingPlanTemplates(int? offset = null, 
            int? limit = null)
        {
            // Null offset or limit entries stand for options the caller left unset.
            return CreateRequest<GetReadingPlanTemplatesResponse>("templates",
                new
                {
                    offset, 
                    limit
                }).GetResponse();
        }
        
        /// <summary>
        /// Gets a single 'master' reading plan template with details.
        /// </summary>
        /// <param name="id">The reading plan ID</param>
        public GetReadingPlanTemplateResponse GetReadingPlanTemplate(Guid id)
        {
            // The id is passed as a Guid here, not through ToUriGuid.
            return CreateRequest<GetReadingPlanTemplateResponse>("templates/{id}",
                new
                {
                    id
                }).GetResponse();
        }

        /// <summary>
        /// Converts a Guid to what is accepted in URIs.
        /// </summary>
        /// <param name="guid">The Guid to convert</param>
        /// <returns>The Guid without dashes in lower case form</returns>
        private string ToUriGuid(Guid guid)
        {
            // The result is 32 lowercase hex digits with no dashes or braces, as the route
            // segments of the session and schedule calls expect.
            return GuidUtility.ToLowerNoDashString(guid);
        }

        /// <summary>
        /// Converts a DateTime to a URI-friendly string of the form yyyy-MM-dd using the invariant culture.
        /// </summary>
        /// <param name="date">The DateTime to convert</param>
        /// <returns>The DateTime in the form of yyyy-MM-dd, e.g. 2012-07-30</returns>
        private string ToUriDate(DateTime date)
        {
            // The invariant culture keeps the digits and calendar fixed whatever the thread
            // culture is.
            return date.ToString(c_dateOnlyFormat, CultureInfo.InvariantCulture);
        }
      
        /// <summary>
        /// This builds "basePath?name=value&amp;..." from whichever include options have a value,
        /// in the fixed order refInclude, contentsEntryInclude, displayArticleInclude. If none is
        /// set, basePath is returned unchanged with no "?". The result is still a template, so
        /// "plans/{id}" keeps its placeholder.
        /// </summary>
        private string GetPathWithIncludeQueryString(string basePath, ReferenceFieldsDto? refInclude, NonReferenceFieldsDto? contentsEntryInclude, NonReferenceFieldsDto? displayArticleInclude)
        {
            // Each segment starts with '&', and only the leading one is stripped at the end. That
            // lets any option come first without special casing.
            string path = "";
            if (refInclude.HasValue)
            {
                // If the enum value combines several flags, ToString yields a comma-and-space list
                // such as "X, Y". Lowercasing and removing spaces turns that into "x,y", the form
                // sent to the service.
                path += "&refInclude=" + refInclude.Value.ToString().ToLower().Replace(" ", "");
            }
            if (contentsEntryInclude.HasValue)
            {
                path += "&contentsEntryInclude=" + contentsEntryInclude.Value.ToString().ToLower().Replace(" ", "");
            }
            if (displayArticleInclude.HasValue)
            {
                path += "&displayArticleInclude=" + displayArticleInclude.Value.ToString().ToLower().Replace(" ", "");
            }
            // An empty string means no option was set. Returning early avoids a trailing "?".
            if (path.Length == 0)
            {
				return basePath;
            }
            // Only the first '&' is a problem, and TrimStart removes just leading ones. For
            // example, "&a=1&b=2" becomes "a=1&b=2".
            return basePath + "?" + path.TrimStart('&');
        }
        #endregion
        
        /// <summary>
        /// Each member stands for one status of the plans listing, as its doc comments name.
        /// </summary>
        public class GetReadingPlansResponse
        {
            /// <summary>
            /// Gets or sets the response object for an OK response.
            /// </summary>
            public GetReadingPlansResultDto OK { get; set; }

            /// <summary>
            /// Gets or sets the response object for a Not Modified response.
            /// </summary>
            public bool NotModified { get; set; }
        }
        
        public class GetReadingPlanResponse
        {
            /// <summary>
            /// Gets or sets the response object for an OK response.
            /// </summary>
            public ReadingPlanDto OK { get; set; }
            
            /// <summary>
            /// Gets or sets the response object for a Not Modified response.
            /// </summary>
            public bool NotModified { get; set; }

            /// <summary>
            /// Gets or sets the response object for a Not Found response.
            /// </summary>
            public bool NotFound { get; set; }
        }

        /// <summary>
        /// GetReadingPlanStatusSummary and GetReadingPlanUserStatuses both return this type. It is
        /// the only response here that derives from AutoWebServiceResponse.
        /// </summary>
        public sealed class GetReadingPlanSessionsBehindResponse : AutoWebServiceResponse
        {
            /// <summary>
            /// The ReadingPlanSessionsBehind for an OK response
            /// </summary>
            public ReadingPlanStatusSummaryDto OK { get; set; }

			/// <summary>
			/// Gets or sets the response object for a Not Found response.
			/// </summary>
			public bool NotFound { get; set; }

			/// <summary>
			/// Gets or sets the response object for a Bad Request response.
			/// </summary>
			public bool BadRequest { get; set; }
        }

        /// <summary>
        /// Not Found applies because the sessions belong to a plan addressed by id.
        /// </summary>
        public class GetReadingPlanSessionsResponse
        {
            /// <summary>
            /// Gets or sets the response object for an OK response.
            /// </summary>
            public ReadingPlanSessionsDto OK { get; set; }
            
            /// <summary>
            /// Gets or sets the response object for a Not Found response.
            /// </summary>
            public bool NotFound { get; set; }
                    
            /// <summary>
            /// Gets or sets the response object for a Not Modified response.
            /// </summary>
            public bool NotModified { get; set; }
        }

        /// <summary>
        /// A new plan comes back in Created rather than OK.
        /// </summary>
        public class CreateReadingPlanResponse
        {
            /// <summary>
            /// Gets or sets the response object for a Created response.
            /// </summary>
            public CreateReadingPlanResultDto Created { get; set; }

            /// <summary>
            /// Gets or sets the response object for a Bad Request response.
            /// </summary>
            public bool BadRequest { get; set; }
            
            /// <summary>
            /// Gets or sets the response object for a Not Implemented response.
            /// </summary>
            public bool NotImplemented { get; set; }
        }

        /// <summary>
        /// No content is returned on success, so NoContent is the only outcome this type can
        /// report.
        /// </summary>
        public class DeleteReadingPlanResponse
        {
            /// <summary>
            /// Gets or sets the response object for a No Content response.
            /// </summary>
            public bool NoContent { get; set; }
        }

        public class ChangeResourceToReadResponse
        {
            /// <summary>
            /// Gets or sets the response object for a No Content response.
            /// </summary>
            public bool NoContent { get; set; }
        }

        public class MarkSessionResponse
        {
            /// <summary>
            /// Gets or sets the response object for a No Content response.
            /// </summary>
            public bool NoContent { get; set; }
        }

        public class CatchUpResponse
        {
            /// <summary>
            /// Gets or sets the response object for a No Content response.
            /// </summary>
            public bool NoContent { get; set; }
        }

        /// <summary>
        /// GetCurrentSchedule and GetSchedule share this type, so Not Found covers an unknown plan
        /// or revision alike.
        /// </summary>
        public class GetScheduleResponse
        {
            /// <summary>
            /// Gets or sets the response object for an OK response.
            /// </summary>
            public ReadingPlanScheduleDto OK { get; set; }

            /// <summary>
            /// Gets or sets the response object for a Not Found response.
            /// </summary>
            public bool NotFound { get; set; }
        }

        public class GetReadingPlanTemplatesResponse
        {
            /// <summary>
            /// Gets or sets the response object for an OK response.
            /// </summary>
            public ReadingPlanTemplateCollectionDto OK { get; set; }
            
            /// <summary>
            /// Gets or sets the response object for a Not Modified response.
            /// </summary>
            public bool NotModified { get; set; }
        }
        
        public class GetReadingPlanTemplateResponse
        {
            /// <summary>
            /// Gets or sets the response object for an OK response.
            /// </summary>
            public ReadingPlanTemplateDto OK { get; set; }
            
            /// <summary>
            /// Gets or sets the response object for a Not Modified response.
            /// </summary>
            public bool NotModified { get; set; }
        }
    }
}
