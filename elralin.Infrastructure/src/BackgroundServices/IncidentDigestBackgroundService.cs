/*
 * Sends a daily HTML email digest of incident work to the compliance officers of each
 * organization. A timer created in StartAsync first fires at 08:00 UTC on the following day and
 * then every 24 hours. Each firing opens a DI scope, treats active users without a parent as
 * organizations, and processes them one at a time. For each organization it loads roles, officers,
 * incidents and open deadlines once, splits them into new, investigating, approaching and overdue
 * sets, then filters those sets per officer and emails only the officers who have something to
 * report. Errors are caught and logged separately for the run, for each organization and for each
 * email, so one failure does not stop the rest.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Interfaces;
using elralin.Infrastructure.Data.Context;

namespace elralin.Infrastructure.BackgroundServices
{
    public class IncidentDigestBackgroundService : IHostedService, IDisposable
    {
        private readonly ILogger<IncidentDigestBackgroundService> _logger;
        private Timer? _timer;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        /// <summary>
        /// Set before the first await and cleared in finally; a run that is still active when the
        /// timer fires again makes that tick return without doing anything.
        /// </summary>
        private bool _isProcessing;
        /// <summary>
        /// Relative to the assembly's directory; it is combined into FolderPath at the end of the
        /// class.
        /// </summary>
        private const string EmailTemplatesFolderName = "EmailTemplates/Incidents";

        public IncidentDigestBackgroundService(
            IServiceScopeFactory serviceScopeFactory, 
            ILogger<IncidentDigestBackgroundService> logger)
        {
            _serviceScopeFactory = serviceScopeFactory;
            _logger = logger;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Incident Digest Background Service is starting.");
            
            // Calculate initial delay until 8 AM UTC on the next day
            var now = DateTime.UtcNow;
            // For example, at 15:30 UTC on 10 March the first run is 11 March 08:00, a delay of
            // 16h30m. At 06:00 the delay is 26 hours, because the date always moves forward one
            // day.
            var nextRun = now.Date.AddDays(1).AddHours(8);
            var initialDelay = nextRun - now;

            _timer = new Timer(
                SendDailyDigest,
                null,
                initialDelay,
                TimeSpan.FromDays(1));

            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Incident Digest Background Service is stopping.");
            // This only stops future callbacks and does not wait for a run already in progress.
            // The timer object stays alive until Dispose releases it.
            _timer?.Change(Timeout.Infinite, 0);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }

        /// <summary>
        /// The timer callback must return void, so this method is async void. Every awaited call
        /// sits inside the try block, so exceptions are logged rather than escaping to the timer
        /// thread.
        /// </summary>
        private async void SendDailyDigest(object? state)
        {
            if (_isProcessing)
            {
                _logger.LogWarning("Daily digest processing is already in progress. Skipping this run.");
                return;
            }

            _isProcessing = true;
            _logger.LogInformation("Starting daily incident digest processing at {Time}", DateTime.UtcNow);

            try
            {
                // The hosted service outlives any request, so scoped services such as
                // DatabaseContext are resolved from a fresh scope that is disposed when the run
                // ends.
                using var scope = _serviceScopeFactory.CreateScope();
                var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
                var emailSender = scope.ServiceProvider.GetRequiredService<IEmailSender>();
                var extractParent = scope.ServiceProvider.GetRequiredService<Shared.Abstractions.IExtractParentService>();

                // The window covers the 24 hours before the run, not a calendar day. A run at
                // 08:00 on 11 March covers incidents reported from 08:00 on 10 March up to 08:00
                // on 11 March.
                var yesterday = DateTime.UtcNow.AddDays(-1);
                var today = DateTime.UtcNow;

                // Get all organizations
                var organizations = await context.Users
                    .Where(u => u.ParentId == null && u.Status == Shared.Enums.User.UserStatus.Active)
                    .ToListAsync();

                // Organizations are handled sequentially on the same context.
                // ProcessOrganizationDigest logs its own errors, so a failure in one organization
                // does not skip the ones after it.
                foreach (var organization in organizations)
                {
                    await ProcessOrganizationDigest(context, emailSender, extractParent, organization.Id, yesterday, today);
                }

                _logger.LogInformation("Daily incident digest processing completed successfully at {Time}", DateTime.UtcNow);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occurred while processing daily incident digest");
            }
            finally
            {
                // Clearing the flag in finally means a failed run does not block the next day's
                // run.
                _isProcessing = false;
            }
        }

        /// <summary>
        /// Organization ids are used as the owning UserId for roles and incidents. The same ids are
        /// also the ParentId of the organization's staff.
        /// </summary>
        private async Task ProcessOrganizationDigest(
            DatabaseContext context,
            IEmailSender emailSender,
            Shared.Abstractions.IExtractParentService extractParent,
            Guid organizationId,
            DateTime yesterday,
            DateTime today)
        {
            try
            {
                // Get compliance roles for this organization
                var complianceRoles = await context.ComplianceRoles
                    .Where(cr => cr.UserId == organizationId)
                    .ToListAsync();

                // Without roles there can be no compliance officers, so no email is sent for this
                // organization.
                if (!complianceRoles.Any())
                    return;

                // Get roleIds from the fetched compliance roles
                var roleIds = complianceRoles.Select(cr => cr.Id).ToList();

                // Get investigators who are Compliance Officers in this organization
                var investigators = await context.ComplianceOfficers
                    .Include(co => co.User)
                    .Include(co => co.ComplianceRole)
                    .Where(co => roleIds.Contains(co.ComplianceRoleId) 
                        && co.User.ParentId == organizationId 
                        && co.User.Status == Shared.Enums.User.UserStatus.Active)
                    .Select(co => co.User)
                    .Distinct()
                    .ToListAsync();

                // investigators holds each active child user of the organization that has a
                // compliance-officer record in one of its roles. Distinct makes a user with
                // several such roles appear only once. If the list is empty, nobody in this
                // organization gets a digest.
                if (!investigators.Any())
                    return;

                // Get all incidents for this organization
                var allIncidents = await context.Incidents
                    .Include(i => i.ReportedBy)
                    .Include(i => i.InvestigatorUser)
                    .Where(i => !i.IsDeleted && i.UserId == organizationId)
                    .ToListAsync();

                // Get new incidents assigned (reported within the last day)
                var newIncidentsAssigned = allIncidents
                    .Where(i => i.DateReported >= yesterday && i.DateReported < today)
                    .ToList();

                // Get incidents requiring determination (status = Investigating)
                var incidentsRequiringDetermination = allIncidents
                    .Where(i => i.Status == Shared.Enums.ComplianceManagement.IncidentStatusEnum.Investigating)
                    .ToList();

                // Get deadlines for this organization
                var allDeadlines = await context.IncidentDeadlines
                    .Include(d => d.Incident)
                    .Where(d => !d.IsDeleted && !d.IsCompleted && d.Incident != null && d.Incident.UserId == organizationId)
                    .ToListAsync();

                // Get approaching deadlines (<=30 days away)
                var approachingDeadlines = allDeadlines
                    .Where(d => 
                    {
                        // Deadlines are compared by calendar date only, so the time of day is
                        // ignored. A deadline due today gives 0 and counts as approaching. For
                        // example, with today 10 March, a deadline on 11 March gives 1, one on 9
                        // April gives 30 and one on 10 April gives 31, which is excluded.
                        var daysUntilDeadline = (d.DeadlineDate.Date - today.Date).Days;
                        // The overdue filter below uses a strict earlier-than test, so a deadline
                        // due today falls only in this list and the two lists never share an item.
                        return daysUntilDeadline >= 0 && daysUntilDeadline <= 30;
                    })
                    .ToList();

                // Get overdue deadlines
                var overdueDeadlines = allDeadlines
                    .Where(d => d.DeadlineDate.Date < today.Date)
                    .ToList();

                // Send digest to each investigator
                foreach (var investigator in investigators)
                {
                    // Users without an email address are skipped before any filtering is done for
                    // them.
                    if (string.IsNullOrEmpty(investigator.Email?.Address))
                        continue;

                    // Check if investigator is Compliance Officer
                    var isComplianceOfficer = complianceRoles
                        .Any(cr => cr.Name == "Compliance Officer" && 
                              investigators.Any(i => context.ComplianceOfficers
                                  .Any(co => co.ComplianceUserId == investigator.Id && co.ComplianceRoleId == cr.Id)));

                    // Filter incidents assigned to this investigator
                    var investigatorNewIncidents = newIncidentsAssigned
                        .Where(i => i.InvestigatorUserId == investigator.Id || isComplianceOfficer)
                        .ToList();

                    // Each list keeps the items whose incident names this user as investigator, or
                    // every item when isComplianceOfficer is true. That flag is true when one of
                    // the organization's roles named "Compliance Officer" has a ComplianceOfficers
                    // row for this user. Its inner investigators.Any check only needs a non-empty
                    // list, which the earlier return guarantees.
                    var investigatorIncidentsRequiringDetermination = incidentsRequiringDetermination
                        .Where(i => i.InvestigatorUserId == investigator.Id || isComplianceOfficer)
                        .ToList();

                    // Deadlines are matched through the InvestigatorUserId of their incident. The
                    // query above already excluded deadlines whose incident is null.
                    var investigatorApproachingDeadlines = approachingDeadlines
                        .Where(d => d.Incident?.InvestigatorUserId == investigator.Id || isComplianceOfficer)
                        .ToList();

                    var investigatorOverdueDeadlines = overdueDeadlines
                        .Where(d => d.Incident?.InvestigatorUserId == investigator.Id || isComplianceOfficer)
                        .ToList();

                    // Only send email if there's something to report
                    if (investigatorNewIncidents.Any() || 
                        investigatorIncidentsRequiringDetermination.Any() ||
                        investigatorApproachingDeadlines.Any() ||
                        investigatorOverdueDeadlines.Any())
                    {
                        // Sends are awaited one after another, and failures are caught inside
                        // SendDigestEmailAsync, so the remaining investigators still get their
                        // emails.
                        await SendDigestEmailAsync(
                            emailSender,
                            investigator,
                            investigatorNewIncidents,
                            investigatorIncidentsRequiringDetermination,
                            investigatorApproachingDeadlines,
                            investigatorOverdueDeadlines);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here ends this organization's processing, so investigators not yet
                // reached get no email for this run.
                _logger.LogError(ex, "Error processing digest for organization {OrganizationId}", organizationId);
            }
        }

        /// <summary>
        /// The body is built first, then placeholders are filled in, then the email is sent. Any
        /// exception is logged with the recipient's address and not rethrown.
        /// </summary>
        private async Task SendDigestEmailAsync(
            IEmailSender emailSender,
            Domain.Entities.UserAggregate.User investigator,
            List<Domain.Entities.ComplianceManagement.Incident.Incident> newIncidents,
            List<Domain.Entities.ComplianceManagement.Incident.Incident> requiringDetermination,
            List<Domain.Entities.ComplianceManagement.Incident.IncidentDeadline> approachingDeadlines,
            List<Domain.Entities.ComplianceManagement.Incident.IncidentDeadline> overdueDeadlines)
        {
            try
            {
                // The template is read from disk on every send, so edits to the file take effect
                // without a restart. If the file is missing, the built-in HTML is used instead.
                var templatePath = Path.Combine(FolderPath, "IncidentDailyDigest.html");
                string htmlBody;

                if (File.Exists(templatePath))
                {
                    htmlBody = await File.ReadAllTextAsync(templatePath);
                }
                else
                {
                    htmlBody = GenerateSimpleDigestHtml(investigator, newIncidents, requiringDetermination, approachingDeadlines, overdueDeadlines);
                }

                // Replace placeholders
                htmlBody = htmlBody.Replace("{{userName}}", WebUtility.HtmlEncode($"{investigator.FirstName} {investigator.LastName}".Trim()));
                // The date is the UTC date at send time, which can differ from the run's "today"
                // if a run crosses midnight. The user name above is HTML-encoded and trimmed, so a
                // missing last name leaves no trailing space.
                htmlBody = htmlBody.Replace("{{date}}", DateTime.UtcNow.ToString("yyyy-MM-dd"));
                // The built-in body already holds its values and has no {{...}} markers, so these
                // replacements only affect text read from the template file.
                htmlBody = htmlBody.Replace("{{newIncidentsCount}}", newIncidents.Count.ToString());
                htmlBody = htmlBody.Replace("{{requiringDeterminationCount}}", requiringDetermination.Count.ToString());
                htmlBody = htmlBody.Replace("{{approachingDeadlinesCount}}", approachingDeadlines.Count.ToString());
                htmlBody = htmlBody.Replace("{{overdueDeadlinesCount}}", overdueDeadlines.Count.ToString());

                // Generate HTML for each section
                var newIncidentsHtml = GenerateIncidentListHtml(newIncidents, "New Incidents Assigned");
                // These headings appear only in template-based emails. The built-in HTML renders
                // its own sections with slightly different titles.
                var requiringDeterminationHtml = GenerateIncidentListHtml(requiringDetermination, "Incidents Requiring Determination");
                var approachingDeadlinesHtml = GenerateDeadlineListHtml(approachingDeadlines, "Approaching Deadlines (≤30 days)");
                var overdueDeadlinesHtml = GenerateDeadlineListHtml(overdueDeadlines, "Overdue Deadlines");

                // Each list fragment carries its own h3 heading, so a template needs only the
                // placeholder and not a separate title.
                htmlBody = htmlBody.Replace("{{newIncidentsList}}", newIncidentsHtml);
                htmlBody = htmlBody.Replace("{{requiringDeterminationList}}", requiringDeterminationHtml);
                htmlBody = htmlBody.Replace("{{approachingDeadlinesList}}", approachingDeadlinesHtml);
                htmlBody = htmlBody.Replace("{{overdueDeadlinesList}}", overdueDeadlinesHtml);

                var subject = "Daily Incident Management Digest";
                // The address cannot be empty here, because investigators without one were skipped
                // before this method was called. The subject line is the same for every recipient.
                await emailSender.SendEmailAsync(investigator.Email.Address!, subject, htmlBody);

                _logger.LogInformation("Sent daily digest to {Email}", investigator.Email.Address);
            }
            catch (Exception ex)
            {
                // Null-conditional access keeps this log call from throwing a second exception
                // while handling the first.
                _logger.LogError(ex, "Error sending digest email to {Email}", investigator.Email?.Address);
            }
        }

        /// <summary>
        /// Fallback body used when the template file is absent. It embeds the counts and section
        /// lists directly, and only the first name is used in the greeting.
        /// </summary>
        private string GenerateSimpleDigestHtml(
            Domain.Entities.UserAggregate.User investigator,
            List<Domain.Entities.ComplianceManagement.Incident.Incident> newIncidents,
            List<Domain.Entities.ComplianceManagement.Incident.Incident> requiringDetermination,
            List<Domain.Entities.ComplianceManagement.Incident.IncidentDeadline> approachingDeadlines,
            List<Domain.Entities.ComplianceManagement.Incident.IncidentDeadline> overdueDeadlines)
        {
            // Attribute values use single quotes, so the verbatim interpolated string needs no
            // escaped double quotes.
            return $@"
<!DOCTYPE html>
<html>
<head><meta charset='utf-8'></head>
<body>
    <h2>Daily Incident Management Digest</h2>
    <p>Hello {WebUtility.HtmlEncode(investigator.FirstName)},</p>
    <p>Here is your daily incident digest for {DateTime.UtcNow:yyyy-MM-dd}:</p>
    
    <h3>Summary</h3>
    <ul>
        <li>New Incidents Assigned: {newIncidents.Count}</li>
        <li>Incidents Requiring Determination: {requiringDetermination.Count}</li>
        <li>Approaching Deadlines: {approachingDeadlines.Count}</li>
        <li>Overdue Deadlines: {overdueDeadlines.Count}</li>
    </ul>
    
    {GenerateIncidentListHtml(newIncidents, "New Incidents Assigned")}
    {GenerateIncidentListHtml(requiringDetermination, "Incidents Requiring Determination")}
    {GenerateDeadlineListHtml(approachingDeadlines, "Approaching Deadlines")}
    {GenerateDeadlineListHtml(overdueDeadlines, "Overdue Deadlines")}
    
    <p>Best regards,<br/>Incident Management System</p>
</body>
</html>";
        }

        private string GenerateIncidentListHtml(List<Domain.Entities.ComplianceManagement.Incident.Incident> incidents, string title)
        {
            // An empty list still renders its heading, followed by "None", so every section
            // appears in the email.
            if (!incidents.Any())
                return $"<h3>{title}</h3><p>None</p>";

            var html = new System.Text.StringBuilder();
            html.AppendLine($"<h3>{title}</h3>");
            html.AppendLine("<ul>");
            foreach (var incident in incidents)
            {
                // A missing incident number is shown as "N/A". The number and title are
                // HTML-encoded, and Status is printed as its enum name.
                html.AppendLine($"<li>{WebUtility.HtmlEncode(incident.IncidentNumber ?? "N/A")}: {WebUtility.HtmlEncode(incident.Title)} (Status: {incident.Status})</li>");
            }
            html.AppendLine("</ul>");
            return html.ToString();
        }

        private string GenerateDeadlineListHtml(List<Domain.Entities.ComplianceManagement.Incident.IncidentDeadline> deadlines, string title)
        {
            if (!deadlines.Any())
                return $"<h3>{title}</h3><p>None</p>";

            var html = new System.Text.StringBuilder();
            html.AppendLine($"<h3>{title}</h3>");
            html.AppendLine("<ul>");
            foreach (var deadline in deadlines)
            {
                // This recomputes the days left from the current time rather than the run's
                // "today". Because approaching deadlines never have negative days left, the
                // "Overdue" text applies only to the overdue list.
                var daysRemaining = (deadline.DeadlineDate.Date - DateTime.UtcNow.Date).Days;
                // For example, on 10 March a deadline on 12 March shows "2 days remaining" and one
                // on 9 March shows "Overdue".
                var statusText = daysRemaining < 0 ? "Overdue" : $"{daysRemaining} days remaining";
                // DeadlineType is turned into text before being encoded. The deadline date is
                // printed without its time of day.
                html.AppendLine($"<li>{WebUtility.HtmlEncode($"{deadline.DeadlineType}")}: {deadline.DeadlineDate:yyyy-MM-dd} " +
                               $"(Incident: {WebUtility.HtmlEncode(deadline.Incident?.IncidentNumber ?? "N/A")}) - {statusText}</li>");
            }
            html.AppendLine("</ul>");
            return html.ToString();
        }

        /// <summary>
        /// Both static fields are set once per process, before the class is first used. The
        /// template folder therefore moves with the deployed assembly and does not depend on the
        /// current working directory.
        /// </summary>
        private static readonly string RootFolderPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)!;
        private static readonly string FolderPath = Path.Combine(RootFolderPath!, EmailTemplatesFolderName);
    }
}
