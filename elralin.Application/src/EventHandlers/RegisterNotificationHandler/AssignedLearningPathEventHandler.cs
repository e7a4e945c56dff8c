/*
 * Handles an AssignLearningPath event by loading the assignee and the assigner from the
 * DatabaseContext and building an HTML email from the "AssignLearningPath.html" template. The
 * template is filled with HTML-encoded names and title, the front-end base URL chosen by hosting
 * environment, the assigner's avatar URL and the assigner's name, job title and department. A
 * user-audience system notification is then created that carries this email subject and body.
 * Finally a parent id is resolved for the assignee, and if there is one distinct from the
 * assignee, a second admin-audience notification is created without email fields.
 */
using System.Net;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using elralin.Application.Interfaces;
using elralin.Domain.Entities.UserAggregate.Events.RegisterAccountEvents;
using elralin.Domain.Interfaces;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.EventHandlers.RegisterNotificationHandler;

public class AssignedLearningPathEventHandler : INotificationHandler<AssignLearningPath>
{
    private readonly ISystemNotificationService _systemNotificationService;
    private readonly IExtractParentService _extractParentService;
    private readonly IEmailTemplateLoader _templateLoader;
    private readonly IConfiguration _configuration;
    
    private readonly IHostEnvironment _env;
    private readonly Application.Interfaces.common.IMediaAttachmentUploadService _mediaAttachmentService;
    private readonly DatabaseContext _context;

    public AssignedLearningPathEventHandler(
        ISystemNotificationService systemNotificationService, IExtractParentService extractParentService,
        IEmailTemplateLoader templateLoader, IConfiguration configuration, IHostEnvironment env, 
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

    public async Task Handle(AssignLearningPath @event, CancellationToken cancellationToken)
    {
        var feUrlLive = _configuration["FrontEnd:URL"];
        var feUrlLocal = _configuration["FrontEnd:LocalURL"];
        // In the Development environment FrontEnd:LocalURL is used; otherwise FrontEnd:URL is
        // used.
        var feUrl = _env.IsDevelopment() ? feUrlLocal : feUrlLive;

        // The null-forgiving operator only silences the nullable warning; the code below reads
        // user's fields directly and so relies on a user with AssignedToId existing.
        var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == @event.AssignedToId, cancellationToken)!;
        
        var template = await _templateLoader.LoadAsync("Assigned", "AssignLearningPath.html", cancellationToken);
        // Trim removes the stray space when one name part is empty, e.g. "Ann" plus "" gives
        // "Ann"; the name and title are HTML-encoded because they are inserted into markup.
        var body = template.Replace("{UserName}", WebUtility.HtmlEncode($"{user.FirstName} {user.LastName}".Trim()))
            .Replace("{Title}", WebUtility.HtmlEncode(@event.learningPath.Title));

        // The base URL is inserted without HTML encoding, and every occurrence of the token is
        // replaced.
        while (body.Contains("{frontendUrl}"))
        {
            body = body.Replace("{frontendUrl}", feUrl);
        }

        // The assigner's avatar is looked up by assignedById; if there is no attachment or its
        // FilePath is null, a default icon URL is used.
        var senderImage = await _mediaAttachmentService.GetAttachmentForAsync<Domain.Entities.UserAggregate.User>(@event.assignedById);
        var senderImageUrl = senderImage?.FilePath ?? "https://assets.example/public-images/lms-images/user-icon.png";
        while (body.Contains("{assigned_by_avatar}"))
        {
            body = body.Replace("{assigned_by_avatar}", senderImageUrl);
        }

        // Departments and OwnedOrganization are included so the department name can be resolved
        // below without further queries; sender may be null, so every later access uses
        // null-conditional operators.
        var sender = await _context.Users
            .Include(x => x.Departments)
            .Include(x => x.OwnedOrganization)
            .FirstOrDefaultAsync(u => u.Id == @event.assignedById, cancellationToken)!;
        // When there is no sender, the interpolation gives " ", which Trim turns into an empty
        // string.
        var senderName = $"{sender?.FirstName} {sender?.LastName}".Trim();
        var senderDesignation = sender?.JobTitle ?? "Admin";
        // Precedence for the department is the owned organization's name, then the first
        // department's name, then "Admin Department".
        var senderDepartment = sender?.OwnedOrganization?.Name ?? sender?.Departments?.FirstOrDefault()?.Name ?? "Admin Department";
        
        body = body.Replace("{Sender_Name}", WebUtility.HtmlEncode(senderName ?? "Admin"));
        body = body.Replace("{Designation}", WebUtility.HtmlEncode(senderDesignation));
        body = body.Replace("{Department}", WebUtility.HtmlEncode(senderDepartment));
        
        // This notification goes to the assignee and is the only one here that carries the built
        // email subject and body.
        await _systemNotificationService.CreateNotificationAsync(new CreateSystemNotificationRequest
        {
            UserId = user.Id,
            NotificationType = SystemNotificationTypeEnum.LearningPathAssignment,
            Module = NotificationModuleEnum.TrainingManagement,
            Audience = NotificationAudienceEnum.User,
            Title = "Assigned New Learning Path",
            Description = $"A new learning path \"{@event.learningPath.Title}\" has been assigned to you.",
            Priority = NotificationPriorityEnum.Medium,
            TriggeringEvent = "AssignLearningPath",
            AssociatedItemType = "Learning Path",
            AssociatedItemId = @event.learningPath.Id,
            AssociatedItemTitle = @event.learningPath.Title,
            EmailSubject = "Assigned New Learning Path",
            EmailBody = body
        });

        var assigneeId = user.Id;
        // Guid.Empty means no parent was found for the assignee.
        var firmAdminId = await _extractParentService.GetParentIdAsync(assigneeId);
        // The admin copy is skipped when there is no parent or when the assignee is their own
        // parent, so one person never gets both notifications.
        if (firmAdminId != Guid.Empty && firmAdminId != assigneeId)
        {
            // The admin notification has no email fields, uses the Admin audience and a separate
            // TriggeringEvent, and adds labels.
            await _systemNotificationService.CreateNotificationAsync(new CreateSystemNotificationRequest
            {
                UserId = firmAdminId,
                NotificationType = SystemNotificationTypeEnum.LearningPathAssignment,
                Module = NotificationModuleEnum.TrainingManagement,
                Audience = NotificationAudienceEnum.Admin,
                Title = "Assigned New Learning Path",
                Description = $"{user.FirstName} has been assigned learning path \"{@event.learningPath.Title}\".",
                Priority = NotificationPriorityEnum.Medium,
                TriggeringEvent = "AssignLearningPath_Admin",
                AssociatedItemType = "Learning Path",
                AssociatedItemId = @event.learningPath.Id,
                AssociatedItemTitle = @event.learningPath.Title,
                Labels = new List<string> { "Training", "LearningPath", "Admin" }
            });
        }
    }
}
