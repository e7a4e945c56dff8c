using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.SignalR;
using System.Net;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Domain.Entities.SystemNotifications;
using elralin.Domain.Interfaces;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Abstractions;
using elralin.Shared.Extensions;
using elralin.Shared.Result;
using elralin.Shared.Enums;
using elralin.Infrastructure.SignalRHub;

namespace elralin.Application.Services
{
    /// <summary>
    /// Service for creating and managing universal system notifications.
    /// Automatically handles email and SignalR in-app delivery.
    /// </summary>
    public class SystemNotificationService : ISystemNotificationService, IAppService
    {
        private readonly DatabaseContext _context;
        private readonly IEmailSender _emailSender;
        private readonly IHubContext<NotificationsHub> _hubContext;
        private readonly IHostEnvironment _env;
        private readonly IConfiguration _configuration;
        private readonly ILogger<SystemNotificationService> _logger;

        public SystemNotificationService(
            DatabaseContext context,
            IEmailSender emailSender,
            IHubContext<NotificationsHub> hubContext,
            IHostEnvironment env,
            IConfiguration configuration,
            ILogger<SystemNotificationService> logger)
        {
            _context = context;
            _emailSender = emailSender;
            _hubContext = hubContext;
            _env = env;
            _configuration = configuration;
            _logger = logger;
        }

        /// <summary>
        /// Creates a system notification and automatically delivers it via Email and SignalR In-App.
        /// </summary>
        /// <param name="request">The notification creation request.</param>
        /// <returns>ApiResult with the created notification ID.</returns>
        public async Task<ApiResult<Guid>> CreateNotificationAsync(CreateSystemNotificationRequest request)
        {
            try
            {
                // 1. Verify user exists
                var user = await _context.Users
                    .FirstOrDefaultAsync(u => u.Id == request.UserId && !u.IsDeleted);

                if (user == null)
                {
                    return ApiResult<Guid>.ResponseNotFound($"User with ID {request.UserId} not found.");
                }

                // 2. Create the notification entity
                var notification = new SystemNotification
                {
                    UserId = request.UserId,
                    NotificationType = request.NotificationType,
                    Audience = request.Audience,
                    Module = request.Module,
                    Title = request.Title,
                    Description = request.Description,
                    Priority = request.Priority,
                    TriggeringEvent = request.TriggeringEvent,
                    AssociatedItemType = request.AssociatedItemType,
                    AssociatedItemId = request.AssociatedItemId,
                    AssociatedItemTitle = request.AssociatedItemTitle,
                    GeneratedAt = DateTime.UtcNow,
                    CreatedAt = DateTime.UtcNow
                };

                // Set labels if provided
                if (request.Labels?.Any() == true)
                {
                    notification.SetLabels(request.Labels);
                }

                _context.SystemNotifications.Add(notification);
                await _context.SaveChangesAsync();

                // 3. Create delivery records for ALL channels upfront (BEFORE attempting delivery)
                // The in-app record is stored as delivered, since in-app notifications are read from the database
                var emailDelivery = new SystemNotificationDelivery
                {
                    SystemNotificationId = ((elralin.Domain.Entities.BaseEntity)notification).Id,
                    DeliveryChannel = Shared.Enums.DeliveryChannelEnum.Email,
                    DeliveryStatus = Shared.Enums.DeliveryStatusEnum.Pending,
                    CreatedAt = DateTime.UtcNow
                };

                var inAppDelivery = new SystemNotificationDelivery
                {
                    SystemNotificationId = ((elralin.Domain.Entities.BaseEntity)notification).Id,
                    DeliveryChannel = Shared.Enums.DeliveryChannelEnum.InApp,
                    DeliveryStatus = Shared.Enums.DeliveryStatusEnum.Delivered,
                    DeliveredAt = DateTime.UtcNow,
                    CreatedAt = DateTime.UtcNow
                };

                _context.SystemNotificationDeliveries.AddRange(emailDelivery, inAppDelivery);
                await _context.SaveChangesAsync();

                // 4. Attempt email delivery (update delivery status after attempt)
                try
                {
                    if (string.IsNullOrWhiteSpace(user.Email?.Address))
                    {
                        _logger.LogWarning(
                            "User {UserId} has no email address. Email notification skipped.",
                            request.UserId);
                        
                        emailDelivery.DeliveryStatus = Shared.Enums.DeliveryStatusEnum.Failed;
                        emailDelivery.ErrorMessage = "User has no email address";
                    }
                    else
                    {
                        var (emailSubject, emailBody) = BuildStandardEmail(request);

                        await _emailSender.SendEmailAsync(
                            user.Email.Address,
                            emailSubject,
                            emailBody);

                        emailDelivery.DeliveryStatus = Shared.Enums.DeliveryStatusEnum.Delivered;
                        emailDelivery.DeliveredAt = DateTime.UtcNow;
                    }
                }
                catch (Exception emailEx)
                {
                    _logger.LogError(emailEx, "Failed to send email notification to user {UserId}",request.UserId);
                    
                    emailDelivery.DeliveryStatus = Shared.Enums.DeliveryStatusEnum.Failed;
                    emailDelivery.ErrorMessage = emailEx.Message;
                }

                emailDelivery.UpdatedAt = DateTime.UtcNow;
                _context.SystemNotificationDeliveries.Update(emailDelivery);
                await _context.SaveChangesAsync();

                // 5. Push the in-app notification via SignalR (record any error after attempt)
                try
                {
                    await _hubContext.Clients
                        .Group($"user:{request.UserId}")
                        .SendAsync("NotificationCreated", new
                        {
                            notification.Id,
                            notification.Title,
                            Description = notification.Description.StripPleaseLogInSentenceForInApp(),
                            NotificationType = notification.NotificationType.ToString(),
                            Module = notification.Module.ToString(),
                            Priority = notification.Priority.ToString(),
                            notification.GeneratedAt,
                            notification.AssociatedItemType,
                            notification.AssociatedItemId,
                            notification.AssociatedItemTitle
                        });
                }
                catch (Exception signalREx)
                {
                    _logger.LogError(signalREx, "Failed to push in-app notification to user {UserId} via SignalR",request.UserId);
                    
                    inAppDelivery.ErrorMessage = signalREx.Message;
                }

                inAppDelivery.UpdatedAt = DateTime.UtcNow;
                _context.SystemNotificationDeliveries.Update(inAppDelivery);
                await _context.SaveChangesAsync();

                // 6. Push updated unread counts to this user's open sessions (if any)
                try
                {
                    var adminCount = await _context.SystemNotifications
                        .Include(n => n.Deliveries)
                        .CountAsync(n => n.UserId == request.UserId && !n.IsDeleted
                            && n.Audience == NotificationAudienceEnum.Admin
                            && n.Deliveries.Any(d =>
                                d.DeliveryChannel == DeliveryChannelEnum.InApp &&
                                d.DeliveryStatus == DeliveryStatusEnum.Delivered &&
                                d.ReadAt == null && d.DismissedAt == null));

                    var userCount = await _context.SystemNotifications
                        .Include(n => n.Deliveries)
                        .CountAsync(n => n.UserId == request.UserId && !n.IsDeleted
                            && n.Audience == NotificationAudienceEnum.User
                            && n.Deliveries.Any(d =>
                                d.DeliveryChannel == DeliveryChannelEnum.InApp &&
                                d.DeliveryStatus == DeliveryStatusEnum.Delivered &&
                                d.ReadAt == null && d.DismissedAt == null));

                    await _hubContext.Clients
                        .Group($"user:{request.UserId}")
                        .SendAsync("UnreadCountUpdatedForAdmin", adminCount);

                    await _hubContext.Clients
                        .Group($"user:{request.UserId}")
                        .SendAsync("UnreadCountUpdatedForUser", userCount);
                }
                catch (Exception signalREx)
                {
                    _logger.LogWarning(signalREx, "Failed to push unread count update to user {UserId}", request.UserId);
                }

                return ApiResult<Guid>.ResponseSuccess(
                    ((elralin.Domain.Entities.BaseEntity)notification).Id,
                    "Notification created and delivered successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating system notification for user {UserId}", request.UserId);
                return ApiResult<Guid>.ResponseServerError(ex.Message);
            }
        }

        /// <summary>
        /// Every notification email has a standard subject and a simple preset HTML body.
        /// Explicit subject/body override is kept for special one-off cases only.
        /// </summary>
        private (string Subject, string Body) BuildStandardEmail(CreateSystemNotificationRequest request)
        {
            if (!string.IsNullOrWhiteSpace(request.EmailSubject) && !string.IsNullOrWhiteSpace(request.EmailBody))
            {
                return (request.EmailSubject, request.EmailBody);
            }

            var itemType = !string.IsNullOrWhiteSpace(request.AssociatedItemType)
                ? request.AssociatedItemType.Trim()
                : request.NotificationType.ToString();
            var itemTitle = string.IsNullOrWhiteSpace(request.AssociatedItemTitle)
                ? request.Title
                : request.AssociatedItemTitle.Trim();

            var dashboardUrl = GetFrontendDashboardUrl();

            var fixedSubject = request.NotificationType switch
            {
                SystemNotificationTypeEnum.RetakeRequest => "Action required: Retake Request submitted",
                SystemNotificationTypeEnum.AnalyticsReportsReady => "Your report is ready",
                SystemNotificationTypeEnum.DailyPendingCompletionSummary => "Daily summary: Items pending completion",
                SystemNotificationTypeEnum.DailyComplianceActionSummary => "Daily compliance summary: Action required",
                SystemNotificationTypeEnum.CertificationExpiredReassignment => $"Certification expired: Training reassigned – {itemTitle}",
                SystemNotificationTypeEnum.CertificationExpired => "Your certification has expired",
                SystemNotificationTypeEnum.ComplianceRoadmapStepUpdated => "HIPAA Compliance Roadmap step updated",
                SystemNotificationTypeEnum.UserCompletedTraining => $"User completed training: {itemTitle}",
                SystemNotificationTypeEnum.UserCompletedLearningPath => $"User completed learning path: {itemTitle}",
                SystemNotificationTypeEnum.UserCompletedKnowledgeAssessment => $"User completed knowledge assessment: {itemTitle}",
                SystemNotificationTypeEnum.PolicyVersionUpdateReattestation => "Policy version updated – reattestation required",
                SystemNotificationTypeEnum.HipaaAgreementAddedForServiceProvider => "HIPAA agreement added for service provider",
                SystemNotificationTypeEnum.RiskAssessmentAssigned => "Risk assessment assigned",
                SystemNotificationTypeEnum.RiskAssessmentStatusUpdate => "Risk assessment status updated",
                SystemNotificationTypeEnum.AssessmentStartedByUser => $"Assessment started: {itemTitle}",
                SystemNotificationTypeEnum.AssessmentCompletedByUser => $"Assessment completed: {itemTitle}",
                SystemNotificationTypeEnum.RemediationStatusUpdate => "Remediation status updated",
                SystemNotificationTypeEnum.ComplianceIncidentActionRequired => $"Incident Status Chanegd – {itemTitle}",
                _ => $"You have been assigned: {itemType} – {itemTitle}"
            };

            var subject = fixedSubject;

            var body = new StringBuilder();
            body.AppendLine("<!DOCTYPE html><html><head><meta charset='utf-8'></head><body style='font-family: Arial, sans-serif;'>");
            body.AppendLine($"<h2>{EscapeHtml(request.Title)}</h2>");
            body.AppendLine($"<p>{EscapeHtml(request.Description)}</p>");
            body.AppendLine("<hr/>");
            body.AppendLine($"<p><strong>Item type:</strong> {EscapeHtml(itemType)}<br/>");
            body.AppendLine($"<strong>Item:</strong> {EscapeHtml(itemTitle)}</p>");
            body.AppendLine($"<p><a href='{dashboardUrl}' style='display:inline-block;padding:12px 18px;background:#0b7285;color:#fff;text-decoration:none;border-radius:6px;'>Log in to your account</a></p>");
            body.AppendLine("<p>If you have questions, please contact your administrator.</p>");
            body.AppendLine("</body></html>");

            return (subject, body.ToString());
        }

        private string GetFrontendDashboardUrl()
        {
            var frontEndUrl = _configuration["FrontEnd:URL"];
            var localFrontEndUrl = _configuration["FrontEnd:LocalURL"];
            
            var baseUrl = _env.IsDevelopment() ? localFrontEndUrl : frontEndUrl;
            baseUrl = (baseUrl ?? string.Empty).TrimEnd('/');

            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                return "/user-mode/dashboard";
            }

            return $"{baseUrl}/user-mode/dashboard";
        }

        private static string EscapeHtml(string? value)
        {
            return WebUtility.HtmlEncode(value ?? string.Empty);
        }
    }
}
