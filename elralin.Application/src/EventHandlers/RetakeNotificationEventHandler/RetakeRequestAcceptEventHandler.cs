/*
 * Reacts to an accepted retake request by posting in-app notifications through the system
 * notification service. The requester is notified first. The parent returned by the extract-parent
 * service for that user is then notified with a third-person message, unless there is no parent or
 * the parent is the requester. Any failure is logged and swallowed, so the publisher of the event
 * never sees an exception from this handler.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Domain.Entities.UserAggregate.Events.RetakeEvents;
using elralin.Domain.Entities;

namespace elralin.Application.EventHandlers.RetakeNotificationEventHandler;

public class RetakeRequestAcceptEventHandler : INotificationHandler<RetakeRequestAccept>
{
    private readonly ISystemNotificationService _systemNotificationService;
    private readonly IExtractParentService _extractParentService;
    private readonly ILogger<RetakeRequestAcceptEventHandler> _logger;

    public RetakeRequestAcceptEventHandler(
        ISystemNotificationService systemNotificationService,
        IExtractParentService extractParentService,
        ILogger<RetakeRequestAcceptEventHandler> logger)
    {
        _systemNotificationService = systemNotificationService;
        _extractParentService = extractParentService;
        _logger = logger;
    }

    /// <summary>
    /// Both notification requests share type, module, priority, labels and triggering event, and
    /// differ only in recipient and wording, so a change to one usually belongs in the other as
    /// well.
    /// </summary>
    public async Task Handle(RetakeRequestAccept @event, CancellationToken cancellationToken)
    {
        try
        {
            await _systemNotificationService.CreateNotificationAsync(new CreateSystemNotificationRequest
            {
                UserId = @event.User.Id,
                NotificationType = SystemNotificationTypeEnum.RetakeRequest,
                Module = NotificationModuleEnum.RetakeRequests,
                Title = "Retake request approved",
                Description = "Your retake request for \"" + @event.trainingTitle + "\" has been approved.",
                Priority = NotificationPriorityEnum.Medium,
                TriggeringEvent = "RetakeRequestApproved",
                AssociatedItemType = "Retake Request",
                AssociatedItemTitle = @event.trainingTitle,
                Labels = new List<string> { "Retake", "Approved" },
            });

            // The parent is looked up only after the requester's notification is created. If this
            // lookup throws, the requester's notification already exists and no parent
            // notification is made.
            var parentId = await _extractParentService.GetParentIdAsync(@event.User.Id);
            // Guid.Empty stands for no parent. A parent id equal to the requester's own id would
            // otherwise send the same user a second, third-person copy of the message.
            if (parentId != Guid.Empty && parentId != @event.User.Id)
            {
                await _systemNotificationService.CreateNotificationAsync(new CreateSystemNotificationRequest
                {
                    UserId = parentId,
                    NotificationType = SystemNotificationTypeEnum.RetakeRequest,
                    Module = NotificationModuleEnum.RetakeRequests,
                    Title = "Retake request approved",
                    Description = @event.User.FirstName + "'s retake request for \"" + @event.trainingTitle + "\" was approved.",
                    Priority = NotificationPriorityEnum.Medium,
                    TriggeringEvent = "RetakeRequestApproved",
                    AssociatedItemType = "Retake Request",
                    AssociatedItemTitle = @event.trainingTitle,
                    Labels = new List<string> { "Retake", "Approved" },
                });
            }
        }
        catch (Exception ex)
        {
            // The two trailing arguments fill the {UserId} and {TrainingTitle} placeholders in
            // order, as structured log properties rather than formatted text.
            _logger.LogError(ex,
                "Error creating retake approved notifications. RequesterUserId={UserId} TrainingTitle={TrainingTitle}",
                @event.User.Id, @event.trainingTitle);
        }
    }
}
