// Stand-in for the remote reading plans service (007): templates, plans made from them, their sessions read and
// unread, catching up and the schedule revisions that it makes, kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Lorvinix.Documents.ReadingPlans.Contracts;

namespace Services.ReadingPlans
{
	/// <summary>
	/// The reading plans service under /readingplans/. Plan ids are read in any Guid form (the client writes them both
	/// with and without dashes); session dates are yyyy-MM-dd. The templates come from the seed file readingplans.json
	/// (a <see cref="ReadingPlansSeed"/>) or from <see cref="Seed"/>.
	/// </summary>
	public sealed class ReadingPlansService : Service
	{
		public ReadingPlansService()
		{
			ReadingPlansSeed seed = ServiceSeed.Load<ReadingPlansSeed>(Prefix);
			if (seed != null)
				Seed(seed);
		}

		public override string Prefix => "readingplans";

		/// <summary>
		/// Adds the seed's templates.
		/// </summary>
		public void Seed(ReadingPlansSeed seed)
		{
			foreach (ReadingPlanTemplateDto template in seed.Templates ?? new List<ReadingPlanTemplateDto>())
				m_templates.Add(template.Id, template);
		}

		public override ServiceResult Handle(ServiceRequest r)
		{
			if (!IsFieldList<ReferenceFieldsDto>(r.Query["refInclude"]) || !IsFieldList<NonReferenceFieldsDto>(r.Query["contentsEntryInclude"]) || !IsFieldList<NonReferenceFieldsDto>(r.Query["displayArticleInclude"]))
				return ServiceResult.Empty(HttpStatusCode.BadRequest);
			if (r.Is("GET", "templates"))
			{
				List<ReadingPlanTemplateDto> templates = m_templates.Values.ToList();
				return ServiceResult.Ok(new ReadingPlanTemplateCollectionDto { TotalCount = templates.Count, Templates = Page(templates, r.IntQuery("offset"), r.IntQuery("limit")) });
			}
			if (r.Is("GET", "templates/{id}"))
			{
				ReadingPlanTemplateDto template;
				return r.GuidArg("id") != null && m_templates.TryGetValue(r.GuidArg("id").Value, out template) ? ServiceResult.Ok(template) : ServiceResult.NotFound();
			}
			if (r.Is("POST", "plans"))
				return CreatePlan(r.ReadJson<CreateReadingPlanRequestDto>());
			if (r.Is("GET", "plans"))
			{
				List<Plan> plans = m_plans.Values.Where(x => r.Query["groupId"] == null || x.GroupId == r.Query["groupId"]).ToList();
				return ServiceResult.Ok(new GetReadingPlansResultDto { TotalCount = plans.Count, ReadingPlans = Page(plans, r.IntQuery("offset"), r.IntQuery("limit")).Select(x => ToDto(x, r)).ToList() });
			}

			Plan plan = null;
			if (r.Is("GET", "plans/{id}") || r.Is("DELETE", "plans/{id}") || r.Is("GET", "plans/{id}/sessions") || r.Is("PUT", "plans/{id}/resource")
				|| r.Is("GET", "plans/{id}/statussummary") || r.Is("GET", "plans/{id}/statuses") || r.Is("GET", "plans/{id}/schedules/{revision}")
				|| r.Is("PUT", "plans/{id}/sessions/{date}/{action}") || r.Is("POST", "plans/{id}/sessions/{date}/{action}"))
			{
				if (r.GuidArg("id") == null || !m_plans.TryGetValue(r.GuidArg("id").Value, out plan))
					return ServiceResult.NotFound();
			}
			if (plan == null)
				return null;

			if (r.Is("GET", "plans/{id}"))
				return ServiceResult.Ok(ToDto(plan, r));
			if (r.Is("DELETE", "plans/{id}"))
			{
				m_plans.Remove(plan.Id);
				return ServiceResult.NoContent();
			}
			if (r.Is("GET", "plans/{id}/sessions"))
				return ServiceResult.Ok(GetSessions(plan, r.IntQuery("offset"), r.IntQuery("limit"), r.Query["skipReadSessions"] == "true"));
			if (r.Is("PUT", "plans/{id}/resource"))
			{
				plan.Resource = r.ReadJson<ReadingPlanResourceDto>() ?? throw new BadRequestException("No resource.");
				return ServiceResult.NoContent();
			}
			if (r.Is("GET", "plans/{id}/statussummary") || r.Is("GET", "plans/{id}/statuses"))
				return GetStatus(plan, r, r.Path.EndsWith("/statuses", StringComparison.OrdinalIgnoreCase));
			if (r.Is("GET", "plans/{id}/schedules/{revision}"))
			{
				long revision;
				if (r.Args["revision"] == "current")
					revision = plan.Revisions.Count;
				else if (!long.TryParse(r.Args["revision"], out revision) || revision < 1 || revision > plan.Revisions.Count)
					return ServiceResult.NotFound();
				List<DateTime> dates = plan.Revisions[(int) revision - 1];
				return ServiceResult.Ok(new ReadingPlanScheduleDto { RevisionNumber = revision, Sessions = dates.Select((date, index) => new ReadingPlanSessionDto { Date = date, Reference = plan.References[index] }).ToList() });
			}
			return HandleSession(plan, r);
		}

		private ServiceResult CreatePlan(CreateReadingPlanRequestDto request)
		{
			if (request == null)
				return ServiceResult.Empty(HttpStatusCode.BadRequest);
			// plans of the user's own readings are not served here
			if (request.TemplateId == null)
				return ServiceResult.Empty(HttpStatusCode.NotImplemented);
			ReadingPlanTemplateDto template;
			if (!m_templates.TryGetValue(request.TemplateId.Value, out template) || request.StartDate == default(DateTime))
				return ServiceResult.Empty(HttpStatusCode.BadRequest);

			Plan plan = new Plan
			{
				Id = Guid.NewGuid(),
				TemplateId = template.Id,
				Title = request.Title ?? template.Title,
				GroupId = request.GroupId,
				Resource = request.Resource,
				References = template.References.ToList(),
				IsRead = template.References.Select(x => false).ToList(),
			};
			plan.Revisions.Add(template.References.Select((x, index) => request.StartDate.Date.AddDays(index)).ToList());
			m_plans.Add(plan.Id, plan);
			return ServiceResult.Created(new CreateReadingPlanResultDto { Id = plan.Id });
		}

		private ServiceResult HandleSession(Plan plan, ServiceRequest r)
		{
			DateTime date;
			if (!DateTime.TryParseExact(r.Args["date"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				return ServiceResult.NotFound();
			List<DateTime> dates = plan.Revisions.Last();
			string action = r.Args["action"];

			if (r.Is("POST", "plans/{id}/sessions/{date}/catchUp"))
			{
				// the first unread session moves to the date, and the sessions after it move with it
				int first = plan.IsRead.IndexOf(false);
				if (first >= 0 && dates[first] < date)
				{
					TimeSpan shift = date - dates[first];
					plan.Revisions.Add(dates.Select((x, index) => index < first ? x : x + shift).ToList());
				}
				return ServiceResult.NoContent();
			}

			int session = dates.IndexOf(date);
			if (session < 0)
				return ServiceResult.NotFound();
			if (r.Is("PUT", "plans/{id}/sessions/{date}/isRead"))
				plan.IsRead[session] = (r.ReadJson<MarkSessionRequestDto>() ?? throw new BadRequestException("No session state.")).IsRead;
			else if (r.Method == "POST" && (action == "read" || action == "unread"))
				plan.IsRead[session] = action == "read";
			else
				return null;
			return ServiceResult.NoContent();
		}

		private ServiceResult GetStatus(Plan plan, ServiceRequest r, bool isUsers)
		{
			DateTime today;
			int limit = r.IntQuery("limit") ?? 10;
			int offset = r.IntQuery("offset") ?? 0;
			if (!DateTime.TryParse(r.Query["today"], CultureInfo.InvariantCulture, DateTimeStyles.None, out today) || limit < 1 || limit > 100 || offset < 0)
				return ServiceResult.Empty(HttpStatusCode.BadRequest);

			ReadingPlanStatusSummaryDto status = GetStatus(plan, today.Date, r.UserName);
			if (isUsers)
				return ServiceResult.Ok(new ReadingPlanStatusSummaryDto { SessionCount = status.SessionCount, UserStatuses = Page(new[] { status }, offset, limit) });
			status.SessionsBehind = Page(GetSessionsList(plan).Where(x => !x.IsRead && x.Date < today.Date), offset, limit);
			return ServiceResult.Ok(status);
		}

		private static ReadingPlanStatusSummaryDto GetStatus(Plan plan, DateTime today, string userId)
		{
			List<ReadingPlanSessionDto> sessions = GetSessionsList(plan);
			return new ReadingPlanStatusSummaryDto
			{
				UserId = userId,
				SessionCount = sessions.Count,
				ReadCount = sessions.Count(x => x.IsRead),
				BehindCount = sessions.Count(x => !x.IsRead && x.Date < today),
			};
		}

		private static ReadingPlanDto ToDto(Plan plan, ServiceRequest r)
		{
			return new ReadingPlanDto
			{
				Id = plan.Id,
				TemplateId = plan.TemplateId,
				Title = plan.Title,
				GroupId = plan.GroupId,
				StartDate = plan.Revisions.Last().First(),
				Resource = plan.Resource,
				Status = r.Query["showStatus"] == "true" ? GetStatus(plan, DateTime.Today, r.UserName) : null,
				Sessions = GetSessions(plan, r.IntQuery("sessionsOffset"), r.IntQuery("sessionsLimit"), r.Query["skipReadSessions"] == "true"),
			};
		}

		private static ReadingPlanSessionsDto GetSessions(Plan plan, int? offset, int? limit, bool skipRead)
		{
			List<ReadingPlanSessionDto> sessions = GetSessionsList(plan).Where(x => !skipRead || !x.IsRead).ToList();
			return new ReadingPlanSessionsDto { TotalCount = sessions.Count, Sessions = Page(sessions, offset, limit) };
		}

		private static List<ReadingPlanSessionDto> GetSessionsList(Plan plan)
		{
			return plan.Revisions.Last().Select((date, index) => new ReadingPlanSessionDto { Date = date, Reference = plan.References[index], IsRead = plan.IsRead[index] }).ToList();
		}

		/// <summary>
		/// True for no value or a comma-separated list of the field names, without spaces.
		/// </summary>
		private static bool IsFieldList<TFields>(string value)
		{
			return value == null || value.Split(',').All(name => Enum.GetNames(typeof(TFields)).Any(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase)));
		}

		private static List<T> Page<T>(IEnumerable<T> items, int? offset, int? limit)
		{
			return items.Skip(offset ?? 0).Take(limit ?? int.MaxValue).ToList();
		}

		private sealed class Plan
		{
			public Guid Id;
			public Guid TemplateId;
			public string Title;
			public string GroupId;
			public ReadingPlanResourceDto Resource;
			public List<string> References;
			public List<bool> IsRead;
			// the session dates of each schedule revision, by session
			public readonly List<List<DateTime>> Revisions = new List<List<DateTime>>();
		}

		readonly Dictionary<Guid, ReadingPlanTemplateDto> m_templates = new Dictionary<Guid, ReadingPlanTemplateDto>();
		readonly Dictionary<Guid, Plan> m_plans = new Dictionary<Guid, Plan>();
	}

	/// <summary>
	/// The content of the seed file readingplans.json.
	/// </summary>
	public sealed class ReadingPlansSeed
	{
		/// <summary>
		/// The 'master' templates that plans are made from.
		/// </summary>
		public List<ReadingPlanTemplateDto> Templates { get; set; }
	}
}
