/*
 * Creates notifications when a user submits a retake request. The requester gets a Medium-priority
 * confirmation. If a parent user other than the requester exists, that parent gets a High-priority
 * action-required notification. That notification also carries an email subject and an HTML body
 * built from the AdminRetakeRequestBody.html template. Every step runs inside one try block, so
 * any failure is logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Domain.Entities.UserAggregate.Events.RetakeEvents;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.EventHandlers.RetakeNotificationEventHandler
{
    public class RetakeRequestEventHandler : INotificationHandler<RetakeRequest>
    {
        private readonly ISystemNotificationService _systemNotificationService;
        private readonly IExtractParentService _extractParentService;
        private readonly ILogger<RetakeRequestEventHandler> _logger;
        private readonly IEmailTemplateLoader _templateLoader;
        private readonly IConfiguration _configuration;
        private readonly IHostEnvironment _env;

        public RetakeRequestEventHandler(
            ISystemNotificationService systemNotificationService,
            IExtractParentService extractParentService,
            ILogger<RetakeRequestEventHandler> logger,
            IEmailTemplateLoader templateLoader,
            IConfiguration configuration,
            IHostEnvironment env)
        {
            _systemNotificationService = systemNotificationService;
            _extractParentService = extractParentService;
            _logger = logger;
            _templateLoader = templateLoader;
            _configuration = configuration;
            _env = env;
        }

        public async Task Handle(RetakeRequest @event, CancellationToken cancellationToken)
        {
            try
            {
                var prodFrontendUrl = _configuration["FrontEnd:URL"];
                var localFrontendUrl = _configuration["FrontEnd:LocalURL"];
                // The base URL is resolved up front but is only used in the reporter's email body.
                // Development reads FrontEnd:LocalURL, and other environments read FrontEnd:URL.
                var frontendUrl = _env.IsDevelopment() ? localFrontendUrl : prodFrontendUrl;

                // Notify the requester
                var requesterNotification = new CreateSystemNotificationRequest
                {
                    UserId = @event.User.Id,
                    NotificationType = SystemNotificationTypeEnum.RetakeRequest,
                    Module = NotificationModuleEnum.RetakeRequests,
                    Title = "Retake request submitted",
                    Description = $"Your retake request for \"{@event.trainingTitle}\" has been submitted and is awaiting review.",
                    Priority = NotificationPriorityEnum.Medium,
                    TriggeringEvent = "RetakeRequestSubmitted",
                    AssociatedItemType = "Retake Request",
                    AssociatedItemTitle = @event.trainingTitle,
                    Labels = new List<string> { "Retake", "Submitted" }
                };

                // This is created before the parent lookup. A later failure leaves the requester's
                // notification in place while the reporter gets none.
                await _systemNotificationService.CreateNotificationAsync(requesterNotification);

                // Get the parent (reporter)
                var parentId = await _extractParentService.GetParentIdAsync(@event.User.Id);

                // An empty id means there is no parent, and a user who is their own parent gets no
                // second notification. The template is only loaded when this condition holds.
                if (parentId != Guid.Empty && parentId != @event.User.Id)
                {
                    // Load email template for reporter
                    var template = await _templateLoader.LoadAsync("Retake", "AdminRetakeRequestBody.html", cancellationToken);

                    // Replace placeholders
                    var userName = $"{@event.User.Parent.FirstName} {@event.User.Parent.LastName}".Trim();
                    // The name is HTML-encoded because it goes into the HTML email body. A single
                    // Replace fills every {UserName}.
                    template = template.Replace("{UserName}", WebUtility.HtmlEncode(userName));

                    // The URL is inserted without encoding. One Replace covers all matches, so the
                    // loop normally runs once.
                    while (template.Contains("{frontendUrl}"))
                    {
                        template = template.Replace("{frontendUrl}", frontendUrl);
                    }

                    // Unlike the requester's notification, this one sets EmailSubject and
                    // EmailBody. What happens to them is decided inside the notification service.
                    var reporterNotification = new CreateSystemNotificationRequest
                    {
                        UserId = parentId,
                        NotificationType = SystemNotificationTypeEnum.RetakeRequest,
                        Module = NotificationModuleEnum.RetakeRequests,
                        Title = "New retake request requires approval",
                        Description = $"{@event.User.FirstName} requested a retake for \"{@event.trainingTitle}\". Please review and approve/decline.",
                        Priority = NotificationPriorityEnum.High,
                        TriggeringEvent = "RetakeRequestSubmitted",
                        AssociatedItemType = "Retake Request",
                        AssociatedItemTitle = @event.trainingTitle,
                        Labels = new List<string> { "Retake", "Action Required" },
                        EmailSubject = "Retake Request Submitted",
                        EmailBody = template
                    };

                    await _systemNotificationService.CreateNotificationAsync(reporterNotification);
                }
            }
            catch (Exception ex)
            {
                // Logs the requester id and the training title as structured fields and swallows
                // the exception, so Handle still completes normally.
                _logger.LogError(ex, "Error creating retake request notifications. RequesterUserId={UserId} TrainingTitle={TrainingTitle}",
                    @event.User.Id, @event.trainingTitle);
            }
        }
    }
}
