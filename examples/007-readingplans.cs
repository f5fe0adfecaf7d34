// 007: make a reading plan from a template, read a day and see the status, against the stand-in services
// (started first with: SERVICES_SEED=examples/seed mono stubs/Services/bin/Debug/net48/Services.exe 8642).
using Lorvinix.Documents.ReadingPlans.Client;
using Lorvinix.Documents.ReadingPlans.Contracts;
using Sytato.Utility.Json.Web;

var client = new ReadingPlansClient(new Uri("http://127.0.0.1:8642/readingplans/"), new JsonWebServiceClientSettings());
// First throws on an empty list, so the service needs the seeded templates.
var template = client.GetReadingPlanTemplates().OK.Templates.First();
// Starting three days back leaves past sessions, so the status can show some as behind.
var start = DateTime.Today.AddDays(-3);
var id = client.CreateReadingPlan(new CreateReadingPlanRequestDto { TemplateId = template.Id, StartDate = start }).Created.Id;
// Marks only the start day's session as read.
var marked = client.MarkSessionRead(id, start).NoContent;
// At most four sessions are listed.
foreach (var session in client.GetReadingPlanSessions(id, limit: 4).OK.Sessions)
	Console.WriteLine("{0:yyyy-MM-dd} {1,-8} {2}", session.Date, session.Reference, session.IsRead ? "read" : "");
var status = client.GetReadingPlanStatusSummary(id, DateTime.Today).OK;
Console.WriteLine("\"{0}\": {1} of {2} read, {3} behind", client.GetReadingPlan(id).OK.Title, status.ReadCount, status.SessionCount, status.BehindCount);
// Catches the plan up as of today. The status is then read again to show the new behind count
// beside the schedule revision.
var caughtUp = client.CatchUp(id, DateTime.Today).NoContent;
status = client.GetReadingPlanStatusSummary(id, DateTime.Today).OK;
Console.WriteLine("after catching up (schedule revision {0}): {1} behind", client.GetCurrentSchedule(id).OK.RevisionNumber, status.BehindCount);
