/*
 * Runs the reading-plans client against an in-process host seeded with one template, "Mark", with
 * five references. A single test makes a plan from that template starting on day1, with one
 * session per day in reference order. It marks sessions read and unread, checks the status as of a
 * later day, catches up and deletes the plan. Each step depends on the state the earlier steps
 * left behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvinix.Documents.ReadingPlans.Client;
using Lorvinix.Documents.ReadingPlans.Contracts;
using Services;
using Services.ReadingPlans;
using Sytato.Utility.Json.Web;
using Xunit;

namespace Clients.Tests
{
	public sealed class ReadingPlansClientTests : IDisposable
	{
		public ReadingPlansClientTests()
		{
			m_host = ServiceHost.Start();
			m_host.Services.OfType<ReadingPlansService>().Single().Seed(new ReadingPlansSeed { Templates = new List<ReadingPlanTemplateDto> { m_template } });
			m_client = new ReadingPlansClient(m_host.GetServiceUri("readingplans"), new JsonWebServiceClientSettings());
		}

		public void Dispose()
		{
			m_host.Stop();
		}

		[Fact]
		public void PlanIsMadeFromATemplateReadCaughtUpAndDeleted()
		{
			// Sessions fall on consecutive days: Mk 1 on day1, Mk 2 on day1+1, and so on up to Mk
			// 5 on day1+4.
			DateTime day1 = new DateTime(2026, 3, 1);
			Assert.Equal("Mark", m_client.GetReadingPlanTemplates().OK.Templates.Single().Title);
			Assert.Equal(5, m_client.GetReadingPlanTemplate(m_template.Id).OK.References.Count);
			// A request without a TemplateId is NotImplemented; a TemplateId that isn't seeded is
			// a BadRequest.
			Assert.True(m_client.CreateReadingPlan(new CreateReadingPlanRequestDto { StartDate = day1 }).NotImplemented);
			Assert.True(m_client.CreateReadingPlan(new CreateReadingPlanRequestDto { TemplateId = Guid.NewGuid(), StartDate = day1 }).BadRequest);
			Guid id = m_client.CreateReadingPlan(new CreateReadingPlanRequestDto { TemplateId = m_template.Id, StartDate = day1, GroupId = "g1" }).Created.Id;

			// the include whitelists go out as "raw,text" and "none", which the service checks
			ReadingPlanDto listed = m_client.GetReadingPlans(groupId: "g1", showStatus: true, refInclude: ReferenceFieldsDto.Raw | ReferenceFieldsDto.Text, contentsEntryInclude: NonReferenceFieldsDto.None).OK.ReadingPlans.Single();
			// SessionCount is 5, one session per template reference.
			Assert.Equal(new object[] { id, "Mark", 5 }, new object[] { listed.Id, listed.Title, listed.Status.SessionCount });
			Assert.Equal(new[] { "Mk 1", "Mk 2" }, m_client.GetReadingPlan(id, sessionsLimit: 2).OK.Sessions.Sessions.Select(x => x.Reference));

			// plan calls write the id with dashes, session calls without: both name the plan
			Assert.True(m_client.MarkSessionRead(id, day1).NoContent);
			// Day1+1 (Mk 2) is marked read, then day1 (Mk 1) is unmarked, so Mk 2 ends up as the
			// only read session and skipping read sessions leaves the other four.
			Assert.True(m_client.MarkSession(id, day1.AddDays(1), new MarkSessionRequestDto { IsRead = true }).NoContent);
			Assert.True(m_client.MarkSessionUnread(id, day1).NoContent);
			Assert.Equal(new[] { "Mk 1", "Mk 3", "Mk 4", "Mk 5" }, m_client.GetReadingPlanSessions(id, skipReadSessions: true).OK.Sessions.Select(x => x.Reference));

			// As of day1+3, the sessions on day1, day1+1 and day1+2 are due. Only Mk 2 is read, so
			// ReadCount is 1 and BehindCount is 2 (day1 and day1+2). A limit of 2 lists both.
			ReadingPlanStatusSummaryDto status = m_client.GetReadingPlanStatusSummary(id, day1.AddDays(3), limit: 2).OK;
			Assert.Equal(new[] { 1, 2 }, new[] { status.ReadCount, status.BehindCount });
			Assert.Equal(new[] { day1, day1.AddDays(2) }, status.SessionsBehind.Select(x => x.Date));
			// The plan has one user status, and it matches the summary's behind count.
			Assert.Equal(2, m_client.GetReadingPlanUserStatuses(id, day1.AddDays(3)).OK.UserStatuses.Single().BehindCount);
			// A limit of 101 is refused.
			Assert.True(m_client.GetReadingPlanStatusSummary(id, day1, limit: 101).BadRequest);

			// catching up moves the first unread session to the day, in a new schedule revision
			Assert.True(m_client.CatchUp(id, day1.AddDays(3)).NoContent);
			// After catching up, nothing is behind as of day1+3.
			Assert.Equal(0, m_client.GetReadingPlanStatusSummary(id, day1.AddDays(3)).OK.BehindCount);
			ReadingPlanScheduleDto schedule = m_client.GetCurrentSchedule(id).OK;
			// Catch-up created schedule revision 2, which starts on day1+3.
			Assert.Equal(new object[] { 2L, day1.AddDays(3) }, new object[] { schedule.RevisionNumber, schedule.Sessions[0].Date });
			// Revision 1 is still readable and still starts on day1; revision 3 does not exist.
			Assert.Equal(day1, m_client.GetSchedule(id, 1).OK.Sessions[0].Date);
			Assert.True(m_client.GetSchedule(id, 3).NotFound);

			Assert.True(m_client.ChangeResourceToRead(id, new ReadingPlanResourceDto { ResourceId = "esv", Title = "ESV" }).NoContent);
			Assert.Equal("ESV", m_client.GetReadingPlan(id).OK.Resource.Title);
			// After deletion the plan itself is NotFound.
			Assert.True(m_client.DeleteReadingPlan(id).NoContent);
			Assert.True(m_client.GetReadingPlan(id).NotFound);
		}

		/// <summary>
		/// Initialized per test instance, so each run seeds a template with a fresh Id.
		/// </summary>
		readonly ReadingPlanTemplateDto m_template = new ReadingPlanTemplateDto { Id = Guid.NewGuid(), Title = "Mark", References = new[] { "Mk 1", "Mk 2", "Mk 3", "Mk 4", "Mk 5" } };
		readonly ServiceHost m_host;
		readonly ReadingPlansClient m_client;
	}
}
