/*
 * Creates in-app notifications when a retake request is declined. One goes to the requesting user
 * and, when a distinct parent user is found, one goes to that parent. Both share the same type,
 * module, priority, labels and associated item; only the recipient and the wording differ. All the
 * work sits in one try block, so a failure is logged and not rethrown, and the caller cannot tell
 * that a notification was lost.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Domain.Entities.UserAggregate.Events.RetakeEvents;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.EventHandlers.RetakeNotificationEventHandler
{
    public class RetakeRequestDeclinedEventHandler : INotificationHandler<RetakeRequestDeclined>
    {
        private readonly ISystemNotificationService _systemNotificationService;
        private readonly IExtractParentService _extractParentService;
        private readonly ILogger<RetakeRequestDeclinedEventHandler> _logger;

        public RetakeRequestDeclinedEventHandler(
            ISystemNotificationService systemNotificationService,
            IExtractParentService extractParentService,
            ILogger<RetakeRequestDeclinedEventHandler> logger)
        {
            _systemNotificationService = systemNotificationService;
            _extractParentService = extractParentService;
            _logger = logger;
        }

        public async Task Handle(RetakeRequestDeclined @event, CancellationToken cancellationToken)
        {
            // The requester's notification is created first. If the parent lookup or the second
            // create then fails, the first notification already exists and the catch only logs.
            try
            {
                // Notify the requester
                await _systemNotificationService.CreateNotificationAsync(new CreateSystemNotificationRequest
                {
                    UserId = @event.User.Id,
                    NotificationType = SystemNotificationTypeEnum.RetakeRequest,
                    Module = NotificationModuleEnum.RetakeRequests,
                    Title = "Retake request declined",
                    Description = $"Your retake request for \"{@event.trainingTitle}\" has been declined.",
                    Priority = NotificationPriorityEnum.Medium,
                    TriggeringEvent = "RetakeRequestDeclined",
                    AssociatedItemType = "Retake Request",
                    AssociatedItemTitle = @event.trainingTitle,
                    Labels = new List<string> { "Retake", "Declined" }
                });

                // Notify the reporter (parent) if applicable
                var parentId = await _extractParentService.GetParentIdAsync(@event.User.Id);
                // An empty id is treated as no parent. A user who is their own parent is skipped,
                // so they are not notified twice about the same decline.
                if (parentId != Guid.Empty && parentId != @event.User.Id)
                {
                    // The parent's wording names the requester by first name only. The title,
                    // labels and priority match the requester's copy.
                    await _systemNotificationService.CreateNotificationAsync(new CreateSystemNotificationRequest
                    {
                        UserId = parentId,
                        NotificationType = SystemNotificationTypeEnum.RetakeRequest,
                        Module = NotificationModuleEnum.RetakeRequests,
                        Title = "Retake request declined",
                        Description = $"{@event.User.FirstName}'s retake request for \"{@event.trainingTitle}\" was declined.",
                        Priority = NotificationPriorityEnum.Medium,
                        TriggeringEvent = "RetakeRequestDeclined",
                        AssociatedItemType = "Retake Request",
                        AssociatedItemTitle = @event.trainingTitle,
                        Labels = new List<string> { "Retake", "Declined" }
                    });
                }
            }
            catch (Exception ex)
            {
                // The requester id and training title are logged as structured properties so the
                // failed event can be traced. The exception is swallowed here.
                _logger.LogError(ex, "Error creating retake declined notifications. RequesterUserId={UserId} TrainingTitle={TrainingTitle}",
                    @event.User.Id, @event.trainingTitle);
            }
        }
    }
}
