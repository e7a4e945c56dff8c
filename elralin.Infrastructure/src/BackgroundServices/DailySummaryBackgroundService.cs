/*
 * Sends a once-a-day email and in-app notice to each active user who has unfinished assigned
 * training or open compliance remediations, at most one of each kind per UTC day. A timer started
 * by the host calls SendDailySummaries, which opens a DI scope, loads the users and checks each
 * one against the database. For every summary still due, CreateAndDeliverAsync stores the
 * notification and its two delivery records, sends the email, and pushes the notice and fresh
 * unread counts over SignalR. The _isProcessing flag lets only one run proceed at a time.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Domain.Entities.SystemNotifications;
using elralin.Domain.Interfaces;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.SignalRHub;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Enums.Training;
using elralin.Shared.Extensions;
using System.Net;
using System.Text;

namespace elralin.Infrastructure.BackgroundServices;

/// <summary>
/// Runs as a hosted service driven by a System.Threading.Timer rather than a long-running loop. It
/// keeps only singleton dependencies, so database and email services come from a fresh scope on
/// each run.
/// </summary>
public class DailySummaryBackgroundService(
    IServiceScopeFactory serviceScopeFactory,
    ILogger<DailySummaryBackgroundService> logger) : IHostedService, IDisposable
{
    private readonly ILogger<DailySummaryBackgroundService> _logger = logger;
    private Timer? _timer;
    private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;
    /// <summary>
    /// Set for the length of one SendDailySummaries run and cleared in its finally block; a tick
    /// that arrives while it is true returns at once without work.
    /// </summary>
    private bool _isProcessing = false;

    /// <summary>
    /// Only schedules the timer and returns a completed task, so host startup does not wait for any
    /// summary to be sent.
    /// </summary>
    public Task StartAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Daily Summary Background Service is starting.");

        // Calculate time until 8 AM UTC tomorrow
        var now = DateTime.UtcNow;
        // The first run is always 08:00 UTC on the next calendar day, even when the service starts
        // before 08:00. Starting at 03:00 UTC gives a 29-hour first wait, and starting at 20:00
        // UTC gives 12 hours.
        var next8Am = now.Date.AddDays(1).AddHours(8);
        var timeUntil8Am = next8Am - now;

        // Set timer to fire at 8 AM UTC and then every 24 hours
        _timer = new Timer(
            SendDailySummaries,
            null,
            timeUntil8Am,
            TimeSpan.FromDays(1)); // Next run 24 hours from now

        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Daily Summary Background Service is stopping.");
        // Stops further ticks without disposing the timer; Dispose releases it later. A run
        // already in progress is not cancelled.
        _timer?.Change(Timeout.Infinite, 0);
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        _timer?.Dispose();
    }

    /// <summary>
    /// The timer callback: it has the object-state signature the Timer needs, so it cannot return a
    /// Task, and every failure is caught and logged inside.
    /// </summary>
    private async void SendDailySummaries(object? state)
    {
        if (_isProcessing)
        {
            _logger.LogWarning("Daily summary processing is already in progress. Skipping this run.");
            return;
        }

        _isProcessing = true;
        _logger.LogInformation("Starting daily summary processing at {Time}", DateTime.UtcNow);

        try
        {
            // Create a scope to resolve scoped services
            using var scope = _serviceScopeFactory.CreateScope();
            // The DbContext and email services are scoped, so they live only for this run and are
            // disposed with the scope at the end of the try block.
            var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            var emailSender = scope.ServiceProvider.GetRequiredService<IEmailSender>();
            var configuration = scope.ServiceProvider.GetRequiredService<IConfiguration>();
            var templateLoader = scope.ServiceProvider.GetRequiredService<IEmailTemplateLoader>();
            var env = scope.ServiceProvider.GetRequiredService<IHostEnvironment>();
            // GetService rather than GetRequiredService: when no hub context is registered this is
            // null, and CreateAndDeliverAsync skips the real-time push but still saves and emails.
            var hubContext = scope.ServiceProvider.GetService<IHubContext<NotificationsHub>>();

            // The midnight that starts the current UTC day; the duplicate checks compare each
            // notification's GeneratedAt date with it.
            var today = DateTime.UtcNow.Date;

            // Get all active users with an email address
            var users = await context.Users
                .Where(u => u.Status == Shared.Enums.User.UserStatus.Active && !u.IsDeleted && u.Email != null)
                .ToListAsync();

            // Users are handled one after another on the same context, since a DbContext does not
            // allow overlapping async operations.
            foreach (var user in users)
            {
                // Errors are caught per user, so one failing user is logged and the loop goes on
                // to the rest.
                try
                {
                    // Counts any training assigned to the user that is not deleted and not
                    // Completed; a training with any other progress status makes it pending.
                    var hasPendingTraining = await context.AssignedTrainings
                        .AnyAsync(at => at.AssignedToId == user.Id 
                            && !at.IsDeleted 
                            && at.ProgressStatus != TrainingProgressStatus.Completed);

                    // A remediation counts only while it is not Completed and the user's link to it
                    // is not deleted. AnyAsync answers yes or no, so the Include here has no
                    // effect on the result.
                    var pendingRemediations = await context.ComplianceRemediations
                        .Include(cr => cr.UserRemediations)
                        .Where(cr => cr.UserRemediations.Any(ur => ur.UserId == user.Id && !ur.IsDeleted)
                            && !cr.IsDeleted 
                            && cr.Status != ComplianceRemediationStatus.Completed)
                        .AnyAsync();

                    // Check if we've already sent all applicable notifications today
                    if (hasPendingTraining)
                    {
                        // Guards against a second email on the same UTC day, for example after a
                        // restart or a manual trigger. CreateAndDeliverAsync stamps GeneratedAt
                        // with the current UTC time, so a summary sent earlier today matches this
                        // check.
                        var alreadySentTraining = await context.SystemNotifications
                            .AnyAsync(n => n.UserId == user.Id 
                                && n.NotificationType == SystemNotificationTypeEnum.DailyPendingCompletionSummary
                                && n.GeneratedAt.Date == today);

                        if (!alreadySentTraining)
                        {
                            await CreateAndDeliverAsync(
                                context, emailSender, hubContext, env, configuration, templateLoader,
                                user.Id,
                                SystemNotificationTypeEnum.DailyPendingCompletionSummary,
                                NotificationModuleEnum.TrainingManagement,
                                "Daily Summary: Items Pending Completion",
                                "You have one or more assigned items pending completion. Please log in to your account to review and complete outstanding items.",
                                NotificationPriorityEnum.Medium,
                                "DailySummaryBackgroundService");
                        }
                    }

                    // Training and compliance are decided separately, so a user with both kinds of
                    // pending work gets two notifications in one run.
                    if (pendingRemediations)
                    {
                        var alreadySentCompliance = await context.SystemNotifications
                            .AnyAsync(n => n.UserId == user.Id 
                                && n.NotificationType == SystemNotificationTypeEnum.DailyComplianceActionSummary
                                && n.GeneratedAt.Date == today);

                        if (!alreadySentCompliance)
                        {
                            await CreateAndDeliverAsync(
                                context, emailSender, hubContext, env, configuration, templateLoader,
                                user.Id,
                                SystemNotificationTypeEnum.DailyComplianceActionSummary,
                                NotificationModuleEnum.ComplianceManagement,
                                "Daily Compliance Summary: Action Required",
                                "You have one or more compliance items pending action or completion. Please log in to your account to review outstanding items.",
                                NotificationPriorityEnum.Medium,
                                "DailySummaryBackgroundService");
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Only the user id goes into the log; whatever was saved before the exception
                    // stays in the database.
                    _logger.LogError(exception, "Error processing daily summary for user {UserId}", user.Id);
                }
            }

            _logger.LogInformation("Daily summary processing completed successfully at {Time}", DateTime.UtcNow);
        }
        catch (Exception exception)
        {
            // Reached when the scope, service resolution or user query fails; no user is processed
            // in that run.
            _logger.LogError(exception, "Error occurred while processing daily summaries");
        }
        finally
        {
            // Cleared even after a failure, so the next daily tick is not skipped.
            _isProcessing = false;
        }
    }

    /// <summary>
    /// Single place for daily-summary persistence, email, and SignalR (non-blocking after delivery updates).
    /// </summary>
    private static async Task CreateAndDeliverAsync(
        DatabaseContext context,
        IEmailSender emailSender,
        IHubContext<NotificationsHub>? hubContext,
        IHostEnvironment env,
        IConfiguration configuration,
        IEmailTemplateLoader templateLoader,
        Guid userId,
        SystemNotificationTypeEnum notificationType,
        NotificationModuleEnum module,
        string title,
        string description,
        NotificationPriorityEnum priority,
        string triggeringEvent)
    {
        // GeneratedAt and CreatedAt each take their own UtcNow read; the duplicate check uses
        // GeneratedAt.
        var notification = new SystemNotification
        {
            UserId = userId,
            NotificationType = notificationType,
            Audience = NotificationAudienceEnum.User,
            Module = module,
            Title = title,
            Description = description,
            Priority = priority,
            TriggeringEvent = triggeringEvent,
            GeneratedAt = DateTime.UtcNow,
            CreatedAt = DateTime.UtcNow
        };

        context.SystemNotifications.Add(notification);
        // The notification is saved first, so its Id exists before the delivery rows that
        // reference it are built.
        await context.SaveChangesAsync();

        // The email delivery starts as Pending and is set to Delivered or Failed further down,
        // once the send outcome is known.
        var emailDelivery = new SystemNotificationDelivery
        {
            SystemNotificationId = notification.Id,
            DeliveryChannel = DeliveryChannelEnum.Email,
            DeliveryStatus = DeliveryStatusEnum.Pending,
            CreatedAt = DateTime.UtcNow,
        };

        // The in-app delivery is recorded as Delivered at once, because the notification row
        // itself is what the in-app list shows; this record is also what the unread counts below
        // look for.
        var inAppDelivery = new SystemNotificationDelivery
        {
            SystemNotificationId = notification.Id,
            DeliveryChannel = DeliveryChannelEnum.InApp,
            DeliveryStatus = DeliveryStatusEnum.Delivered,
            DeliveredAt = DateTime.UtcNow,
            CreatedAt = DateTime.UtcNow,
        };

        context.SystemNotificationDeliveries.AddRange(emailDelivery, inAppDelivery);
        await context.SaveChangesAsync();

        // Any exception from loading the user, the template or the send lands in the catch below
        // and marks only the email as failed; the notification and in-app delivery are already
        // saved.
        try
        {
            var user = await context.Users.FirstOrDefaultAsync(u => u.Id == userId && !u.IsDeleted);
            var to = user?.Email?.Address;

            // Both settings are read even though only one is used; in a Development host the local
            // URL replaces every {frontendUrl} placeholder in the template.
            var frontend = configuration["FrontEnd:URL"];
            var localFrontendURL = configuration["FrontEnd:LocalURL"];
            var frontendUrl = env.IsDevelopment() ? localFrontendURL : frontend;
            // The module picks the template folder: TrainingManagement loads the Training
            // template, and every other module loads the Compliance one.
            var body = module == NotificationModuleEnum.TrainingManagement
                    ? await templateLoader.LoadAsync("Training", "DailySumamryNotification.html")
                    : await templateLoader.LoadAsync("Compliance", "DailySummaryNotification.html");

            // The user's first and last names are joined, trimmed and HTML-encoded before going
            // into the template, so a blank last name leaves no trailing space.
            if (body.Contains("{UserName}"))
                body = body.Replace("{UserName}", WebUtility.HtmlEncode((user!.FirstName + " " + user.LastName).Trim()));

            while (body.Contains("{frontendUrl}"))
                body = body.Replace("{frontendUrl}", frontendUrl);


            // A user whose Email or Address is null or blank gets no send, and the email delivery
            // is marked Failed with a fixed message.
            if (!string.IsNullOrWhiteSpace(to))
            {
                // The subject always comes from BuildStandardEmail; its generated HTML body is
                // used only when no template body is present.
                var (subject, defaultBody) = BuildStandardEmail(env, configuration, notificationType, title, description);
                body = body ?? defaultBody;

                await emailSender.SendEmailAsync(to, subject, body);

                // Delivered here means only that SendEmailAsync finished without throwing.
                emailDelivery.DeliveryStatus = DeliveryStatusEnum.Delivered;
                emailDelivery.DeliveredAt = DateTime.UtcNow;
            }
            else
            {
                emailDelivery.DeliveryStatus = DeliveryStatusEnum.Failed;
                emailDelivery.ErrorMessage = "User has no email address";
            }
        }
        catch (Exception ex)
        {
            // The exception message is kept on the delivery record so the reason can be seen
            // later.
            emailDelivery.DeliveryStatus = DeliveryStatusEnum.Failed;
            emailDelivery.ErrorMessage = ex.Message;
        }

        // Saves the final email status. The same tracked object is updated, so no new row is
        // added.
        emailDelivery.UpdatedAt = DateTime.UtcNow;
        context.SystemNotificationDeliveries.Update(emailDelivery);
        await context.SaveChangesAsync();

        // The real-time push is skipped when no hub context was resolved; the empty catch below
        // keeps SignalR errors from reaching SendDailySummaries.
        if (hubContext != null)
        {
            try
            {
                // Sent to the group named after the user id, so every connection in that group
                // receives the notice. The description has the please-log-in sentence removed
                // first, since it is meant for email readers.
                await hubContext.Clients.Group($"user:{userId}").SendAsync("NotificationCreated", new
                {
                    notification.Id,
                    notification.Title,
                    Description = notification.Description.StripPleaseLogInSentenceForInApp(),
                    NotificationType = notification.NotificationType.ToString(),
                    Module = notification.Module.ToString(),
                    Priority = notification.Priority.ToString(),
                    CreatedAt = notification.GeneratedAt,
                    AssociatedItemType = notification.AssociatedItemType,
                    AssociatedItemId = notification.AssociatedItemId,
                    AssociatedItemTitle = notification.AssociatedItemTitle
                });

                // Counts the user's non-deleted admin-audience notifications that have an in-app
                // delivery marked Delivered, not read and not dismissed.
                var adminCount = await context.SystemNotifications
                    .Include(n => n.Deliveries)
                    .CountAsync(n => n.UserId == userId
                        && !n.IsDeleted
                        && n.Audience == NotificationAudienceEnum.Admin
                        && n.Deliveries.Any(d => d.DeliveryChannel == DeliveryChannelEnum.InApp
                            && d.DeliveryStatus == DeliveryStatusEnum.Delivered
                            && d.ReadAt == null
                            && d.DismissedAt == null));

                // The same count for user-audience notifications, which now includes the one just
                // created.
                var userCount = await context.SystemNotifications
                    .Include(n => n.Deliveries)
                    .CountAsync(n => n.UserId == userId
                        && !n.IsDeleted
                        && n.Audience == NotificationAudienceEnum.User
                        && n.Deliveries.Any(d => d.DeliveryChannel == DeliveryChannelEnum.InApp
                            && d.DeliveryStatus == DeliveryStatusEnum.Delivered
                            && d.ReadAt == null
                            && d.DismissedAt == null));

                // Both counts are sent after the new notice, so the client badge totals include
                // it.
                await hubContext.Clients.Group($"user:{userId}")
                    .SendAsync("UnreadCountUpdatedForAdmin", adminCount);
                await hubContext.Clients.Group($"user:{userId}")
                    .SendAsync("UnreadCountUpdatedForUser", userCount);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Builds the subject and a simple HTML fallback body. Title and description are HTML-encoded;
    /// the link comes from GetFrontendDashboardUrl.
    /// </summary>
    private static (string Subject, string Body) BuildStandardEmail(
        IHostEnvironment env,
        IConfiguration configuration,
        SystemNotificationTypeEnum type,
        string title,
        string description)
    {
        var frontendDashboardUrl = GetFrontendDashboardUrl(env, configuration);

        // Both daily summary types get a fixed subject; any other type uses the notification title
        // as the subject.
        var subject = type switch
        {
            SystemNotificationTypeEnum.DailyPendingCompletionSummary => "Daily summary: Items pending completion",
            SystemNotificationTypeEnum.DailyComplianceActionSummary => "Daily compliance summary: Action required",
            _ => title
        };

        var body = new StringBuilder();
        body.AppendLine("<!DOCTYPE html><html><head><meta charset='utf-8'></head><body style='font-family: Arial, sans-serif;'>");
        body.AppendLine($"<h2>{WebUtility.HtmlEncode(title)}</h2>");
        body.AppendLine($"<p>{WebUtility.HtmlEncode(description)}</p>");
        // The button links to the user dashboard: an absolute URL when a base is configured,
        // otherwise a relative path.
        body.AppendLine($"<p><a href='{frontendDashboardUrl}' style='display:inline-block;padding:12px 18px;background:#0b7285;color:#fff;text-decoration:none;border-radius:6px;'>Log in to your account</a></p>");
        body.AppendLine("</body></html>");

        return (subject, body.ToString());
    }

    /// <summary>
    /// Uses the same configuration keys and Development switch as CreateAndDeliverAsync to build
    /// the dashboard URL.
    /// </summary>
    private static string GetFrontendDashboardUrl(IHostEnvironment env, IConfiguration configuration)
    {
        var frontendUrl = configuration["FrontEnd:URL"];
        var localFrontendUrl = configuration["FrontEnd:LocalURL"];
        var baseUrl = env.IsDevelopment() ? localFrontendUrl : frontendUrl;

        // A missing setting becomes an empty string, and trailing slashes are cut, so a base
        // ending in "/" still joins with a single slash.
        baseUrl = (baseUrl ?? string.Empty).TrimEnd('/');

        // When no base is configured the relative path is returned, and the email link then holds
        // no host.
        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            return "/user-mode/dashboard";
        }

        return $"{baseUrl}/user-mode/dashboard";
    }
}
