/*
 * Handles the event raised when a knowledge assessment is assigned to a user. It first renders an
 * HTML email from the assignedKnowledgeAssessment template, filling in the assignee's name, the
 * assessment title, the front-end base URL and the assigner's avatar, name, job title and
 * department. It then creates a high-priority system notification for the assignee that carries
 * this email as its body. Next it looks up the assignee's parent, and when there is one that is
 * not the assignee, it creates a second, admin-audience notification for that parent with labels
 * and no email. The assigner is read twice: once through the media attachment service for the
 * avatar, and once from the database context for profile fields.
 */
namespace elralin.Application.EventHandlers.RegisterNotificationHandler;

using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Domain.Entities.UserAggregate.Events.RegisterAccountEvents;
using Domain.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Shared.Enums;
using Shared.Enums.ComplianceManagement;
using Shared.Abstractions;
using Infrastructure.Data.Context;
using Application.Interfaces;

public class AssignedKnowledgeAssessmentEventHandler : INotificationHandler<AssignedKnowledgeAssessmentEvent>
{
    private readonly ISystemNotificationService _systemNotificationService;
    private readonly IExtractParentService _extractParentService;
    private readonly IEmailTemplateLoader _templateLoader;
    private readonly IConfiguration _configuration;
    private readonly IHostEnvironment _env;
    /// <summary>
    /// Used only to find the assigner's stored avatar file; a missing attachment falls back to a
    /// fixed default image path.
    /// </summary>
    private readonly Application.Interfaces.common.IMediaAttachmentUploadService _mediaAttachmentService;
    /// <summary>
    /// Queried directly for the assigner's user row, including departments and owned organization,
    /// so the department fallback chain can read them.
    /// </summary>
    private readonly DatabaseContext _context;

    public AssignedKnowledgeAssessmentEventHandler(
        ISystemNotificationService systemNotificationService,
        IExtractParentService extractParentService,
        IEmailTemplateLoader templateLoader,
        IConfiguration configuration,
        IHostEnvironment env,
        Application.Interfaces.common.IMediaAttachmentUploadService mediaAttachmentService,
        DatabaseContext context)
    {
        _systemNotificationService = systemNotificationService;
        _extractParentService = extractParentService;
        _templateLoader = templateLoader;
        _configuration = configuration;
        _env = env;
        _mediaAttachmentService = mediaAttachmentService;
        _context = context;
    }

    public async Task Handle(AssignedKnowledgeAssessmentEvent @event, CancellationToken cancellationToken)
    {
        // The development environment uses FrontEnd:LocalURL and every other environment uses
        // FrontEnd:URL; the chosen value is inserted into the email without HTML encoding.
        var frontendUrlProd = _configuration["FrontEnd:URL"];
        var frontendUrlDev = _configuration["FrontEnd:LocalURL"];
        var frontendUrl = _env.IsDevelopment() ? frontendUrlDev : frontendUrlProd;

        // User-supplied text (assignee name, assessment title) is HTML-encoded before insertion,
        // so names containing characters such as < or & cannot alter the email markup.
        var templateContent = await _templateLoader.LoadAsync("Assigned", "assignedKnowledgeAssessment.html", cancellationToken);
        templateContent = templateContent
            .Replace("{UserName}", WebUtility.HtmlEncode($"{@event.assignedAssessment.User.FirstName} {@event.assignedAssessment.User.LastName}".Trim()))
            .Replace("{Title}", WebUtility.HtmlEncode(@event.assignedAssessment.Assessment.Title));
        while (templateContent.Contains("{frontendUrl}"))
        {
            templateContent = templateContent.Replace("{frontendUrl}", frontendUrl);
        }

        // Looked up by the assigner's id from the event, not the assignee's, so the email shows
        // who made the assignment.
        var assignerAttachment = await _mediaAttachmentService.GetAttachmentForAsync<Domain.Entities.UserAggregate.User>(@event.assignedById);
        var assignerAvatar = assignerAttachment?.FilePath ?? "https://storage.example/public-assets/lms-images/user-icon.png";
        while (templateContent.Contains("{assigned_by_avatar}"))
        {
            templateContent = templateContent.Replace("{assigned_by_avatar}", assignerAvatar);
        }

        // FirstOrDefaultAsync yields null for an unknown assigner id, and every later read of the
        // assigner is null-conditional for that reason.
        var assigner = await _context.Users.Include(x => x.Departments).Include(x => x.OwnedOrganization)
            .Where(u => u.Id == @event.assignedById)
            .FirstOrDefaultAsync(cancellationToken);
        // With no assigner found, both parts interpolate as empty, so the single space between
        // them is trimmed away and the result is an empty string.
        var assignerName = $"{assigner?.FirstName} {assigner?.LastName}".Trim();
        var assignerPosition = assigner?.JobTitle ?? "Admin";
        // The department comes from the first available source: the owned organization's name,
        // then the first department's name, then "Admin Department". For example, an assigner with
        // no owned organization and departments Sales and HR gets "Sales" if Sales is the first
        // one loaded.
        var assignedAssessmentDepartment = assigner?.OwnedOrganization?.Name ?? assigner?.Departments?.FirstOrDefault()?.Name ?? "Admin Department";

        templateContent = templateContent
            .Replace("{Sender_Name}", WebUtility.HtmlEncode(assignerName ?? "Admin"))
            .Replace("{Designation}", WebUtility.HtmlEncode(assignerPosition))
            .Replace("{Department}", WebUtility.HtmlEncode(assignedAssessmentDepartment));

        // The assignee's notification is the only one given an email subject and the rendered
        // template as its body.
        await _systemNotificationService.CreateNotificationAsync(
            new CreateSystemNotificationRequest()
            {
                UserId = @event.assignedAssessment.User.Id,
                NotificationType = SystemNotificationTypeEnum.KnowledgeAssessmentAssignment,
                Module = NotificationModuleEnum.TrainingManagement,
                Audience = NotificationAudienceEnum.User,
                Title = "Assigned New Knowledge Assessment",
                Description = $"A new knowledge assessment \"{@event.assignedAssessment.Assessment.Title}\" has been assigned to you.",
                Priority = NotificationPriorityEnum.High,
                TriggeringEvent = nameof(AssignedKnowledgeAssessmentEvent),
                AssociatedItemType = "Knowledge Assessment",
                AssociatedItemId = @event.assignedAssessment.Assessment.Id,
                AssociatedItemTitle = @event.assignedAssessment.Assessment.Title,
                EmailSubject = "New Knowledge Assessment Assigned",
                EmailBody = templateContent,
            }
        );

        // The parent id decides whether an admin is told about the assignment; Guid.Empty is
        // treated as "no parent".
        var parentId = await _extractParentService.GetParentIdAsync(@event.assignedAssessment.User.Id);
        // Skipping a parent id that equals the assignee's own id keeps a user who is their own
        // parent from receiving both the user and the admin notification.
        if (parentId != Guid.Empty && parentId != @event.assignedAssessment.User.Id)
        {
            await _systemNotificationService.CreateNotificationAsync(
                new CreateSystemNotificationRequest()
                {
                    UserId = parentId,
                    NotificationType = SystemNotificationTypeEnum.KnowledgeAssessmentAssignment,
                    Module = NotificationModuleEnum.TrainingManagement,
                    Audience = NotificationAudienceEnum.Admin,
                    Title = "User Knowledge Assessment Assigned",
                    Description = $"{@event.assignedAssessment.User.FirstName} has been assigned knowledge assessment \"{@event.assignedAssessment.Assessment.Title}\".",
                    Priority = NotificationPriorityEnum.High,
                    TriggeringEvent = $"{nameof(AssignedKnowledgeAssessmentEvent)}_Admin",
                    AssociatedItemType = "Knowledge Assessment",
                    AssociatedItemId = @event.assignedAssessment.Assessment.Id,
                    AssociatedItemTitle = @event.assignedAssessment.Assessment.Title,
                    Labels =
                    [
                        "Training",
                        "KnowledgeAssessment",
                        "Admin"
                    ],
                }
            );
        }
    }
}
