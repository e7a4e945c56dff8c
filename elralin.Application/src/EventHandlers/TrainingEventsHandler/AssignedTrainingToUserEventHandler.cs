/*
 * Builds and sends the notification for a training assigned to a user. It reads the front-end base
 * URL from configuration, the assigner's avatar from the media attachment service, and the
 * assigner's name, job title and organization or department from the database, then fills an HTML
 * email template with them. The training's category picks the notification type, wording and email
 * subject. One notification request, carrying the filled HTML as its email body, goes to the
 * assigned user. Any exception is written to standard error and not rethrown.
 */
using System.Net;
using System.Reflection;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.common;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Entities.UserAggregate.Events.RegisterAccountEvents;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Enums.Training;
using elralin.Domain.Interfaces;
using elralin.Infrastructure.Data.Context;
using Microsoft.Extensions.Options;

namespace elralin.Application.EventHandlers.TrainingEventsHandler;
/// <summary>
/// Because strings are immutable, replacing placeholders in the loaded template builds new strings
/// and cannot alter whatever copy the template loader keeps between events.
/// </summary>
public class AssignedTrainingToUserEventHandler : INotificationHandler<AssignedTrainingToUser>
{
    private const string EmailTemplatesFolderName = "EmailTemplates/Assigned";
    private static readonly string RootFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    private static readonly string FolderPath = Path.Combine(RootFolderPath, EmailTemplatesFolderName);

    private readonly ISystemNotificationService _systemNotificationService;
    /// <summary>
    /// The database context is only read here, to load the assigner; nothing in this handler saves
    /// changes.
    /// </summary>
    private readonly DatabaseContext _context;
    private readonly IEmailTemplateLoader _templateLoader;
    private readonly IMediaAttachmentUploadService _mediaAttachmentService;
    private readonly IConfiguration _configuration;
   
    private readonly IHostEnvironment _env;
    public AssignedTrainingToUserEventHandler(
      
        ISystemNotificationService systemNotificationService,
        DatabaseContext context,
        IEmailTemplateLoader templateLoader,
        IMediaAttachmentUploadService mediaAttachmentService,
        IHostEnvironment env,
        IConfiguration configuration)
    {
     
        _systemNotificationService = systemNotificationService;
        _context = context;
        _templateLoader = templateLoader;
        _mediaAttachmentService = mediaAttachmentService;
        _env = env;
        _configuration = configuration;
    }
    /// <summary>
    /// Steps run in a fixed order: resolve the URL and avatar, load the template, load the
    /// assigner, fill the shared placeholders, then fill the category text and send.
    /// </summary>
    public async Task Handle(AssignedTrainingToUser @event, CancellationToken cancellationToken)
    {
        try
        {
            // Both keys are read on every call. In the Development environment the LocalURL value
            // is used, otherwise URL. If the chosen key is missing, the value is null and
            // string.Replace then simply removes the {frontendUrl} placeholder.
            var assignedFeUrl = _configuration["FrontEnd:URL"];
            var assignedLocalFeUrl = _configuration["FrontEnd:LocalURL"];

            var frontendUrl = _env.IsDevelopment() ? assignedLocalFeUrl : assignedFeUrl;

            // Fetches the media attachment registered for the assigner as a User. When none comes
            // back, a fixed default icon URL is used as the avatar instead.
            var assignedBy = await _mediaAttachmentService
                .GetAttachmentForAsync<User>(@event.AssignedTraining.AssignedById);

            string imageUrl = assignedBy?.FilePath ?? "https://storage.googleapis.com/sample-public-bucket/lms-images/user-icon.png";


            var training = @event.AssignedTraining.Training;
            var assignedTo = @event.AssignedTraining.AssignedTo;


            // All placeholders below are plain-text substitutions on this string. A placeholder
            // that is not filled here stays literally in the email, and a replacement for a
            // placeholder the template lacks changes nothing.
            var html = await _templateLoader.LoadAsync("Assigned", "assignedTraining.html", cancellationToken);

            // The departments and owned organization are loaded eagerly because the department
            // fallback below reads both navigations. No matching user gives null, and every
            // assigner field then falls back to a default.
            var user = await _context.Users.Include(u => u.Departments).Include(x => x.OwnedOrganization).Where(u => u.Id == @event.AssignedTraining.AssignedById).FirstOrDefaultAsync(cancellationToken);

            // Concatenation turns null parts into empty strings, and Trim removes the leftover
            // space. For example, first name Ann with no last name gives Ann, and no user at all
            // gives an empty name.
            var fullName = (user?.FirstName + " " + user?.LastName).Trim();
            var designation = user?.JobTitle ?? "Admin";
            // An owned organization's name wins over departments; otherwise the first department
            // in the loaded collection is used. For example, no organization and departments
            // [Finance, HR] gives Finance, and neither gives Admin Department.
            var departmentName = user?.OwnedOrganization?.Name ?? user?.Departments?.FirstOrDefault()?.Name ?? "Admin Department";
            // Values taken from user records are HTML-encoded before insertion, so characters such
            // as < or & display as text in the email.
            html = html.Replace("{Sender_Name}", WebUtility.HtmlEncode(fullName ?? "Admin"));
            html = html.Replace("{Designation}", WebUtility.HtmlEncode(designation));
            html = html.Replace("{Department}", WebUtility.HtmlEncode(departmentName));
            // Greets the assigned user by name, taken from the event's AssignedTo rather than from
            // the database query above.
            html = html.Replace("{p1}", $"Good Morning {WebUtility.HtmlEncode(assignedTo.FirstName)} {WebUtility.HtmlEncode(assignedTo.LastName)},".Trim());
            // Repeats until no avatar placeholder remains in the template.
            while (html.Contains("{assigned_by_avatar}"))
            {
                html = html.Replace("{assigned_by_avatar}", imageUrl);
            }
            while (html.Contains("{frontendUrl}"))
            {
                html = html.Replace("{frontendUrl}", frontendUrl);
            }

            // The category selects one of five branches. Each fills {main_heading} and {p2} to
            // {p4}, then sends one notification to the assigned user with the HTML as it stands at
            // that point as the email body. The shared placeholders above must therefore already
            // be filled.
            if (training!.Category == TrainingCategoryEnum.Policies)
            {
                var productType = SystemNotificationTypeEnum.PolicyAssignment;
                var moduleName = "Policies";
                html = html.Replace("{main_heading}", "Policy Assignment");
                html = html.Replace("{p2}", "You have been assigned a policy that requires your acknowledgment.");
                // Only the email text is HTML-encoded. The notification Description below uses the
                // raw title, with a generic word substituted when the title is null.
                html = html.Replace("{p3}", "Policy:\u00A0" + WebUtility.HtmlEncode(training?.Title));
                html = html.Replace("{p4}", "Please log in to your account to review and acknowledge the policy.\u00A0");
                await _systemNotificationService.CreateNotificationAsync(new CreateSystemNotificationRequest
                {
                    UserId = assignedTo.Id,
                    NotificationType = productType,
                    Module = NotificationModuleEnum.TrainingManagement,
                    Title = "Policy Assigned",
                    Description = $"A new policy \"{training?.Title ?? "Policy"}\" has been assigned to you.",
                    Priority = NotificationPriorityEnum.Medium,
                    TriggeringEvent = nameof(AssignedTrainingToUser),
                    AssociatedItemType = moduleName,
                    AssociatedItemId = training?.Id,
                    AssociatedItemTitle = training?.Title,
                    EmailSubject = "Policy Assigned",
                    EmailBody = html,
                });
            }
            else if (training.Category == TrainingCategoryEnum.Procedures)
            {
                var productType = SystemNotificationTypeEnum.ProcedureAssignment;
                var moduleName = "Procedures";
                html = html.Replace("{main_heading}", "Procedure Assignment");
                html = html.Replace("{p2}", "You have been assigned a procedure that requires your acknowledgment.");
                html = html.Replace("{p3}", "Procedure:\u00A0" + WebUtility.HtmlEncode(training?.Title));
                html = html.Replace("{p4}", "Please log in to your account to review and acknowledge the procedure.");
                await _systemNotificationService.CreateNotificationAsync(new CreateSystemNotificationRequest
                {
                    UserId = assignedTo.Id,
                    NotificationType = productType,
                    Module = NotificationModuleEnum.TrainingManagement,
                    Title = "Procedure Assigned",
                    Description = $"A new procedure \"{training?.Title ?? "Procedure"}\" has been assigned to you.",
                    Priority = NotificationPriorityEnum.Medium,
                    TriggeringEvent = nameof(AssignedTrainingToUser),
                    AssociatedItemType = moduleName,
                    AssociatedItemId = training?.Id,
                    AssociatedItemTitle = training?.Title,
                    EmailSubject = "Procedure Assigned",
                    EmailBody = html,
                });
            }
            else if (training.Category == TrainingCategoryEnum.Courses)
            {
                // Regular courses and HIPAA-category courses share the CourseAssignment type,
                // heading and instructions. They differ in module name, the label before the
                // title, the notification title and the subject.
                var productType = SystemNotificationTypeEnum.CourseAssignment;
                var moduleName = "Courses";

                html = html.Replace("{main_heading}", "Course Assignment");
                html = html.Replace("{p2}", "You have been assigned a course that requires completion.");
                html = html.Replace("{p3}", "General Course:\u00A0" + WebUtility.HtmlEncode(training?.Title));
                html = html.Replace("{p4}", "Please log in to your account to begin the course.");
                await _systemNotificationService.CreateNotificationAsync(new CreateSystemNotificationRequest
                {
                    UserId = assignedTo.Id,
                    NotificationType = productType,
                    Module = NotificationModuleEnum.TrainingManagement,
                    Title = "General Course Assigned",
                    Description = $"A new general course \"{training?.Title ?? "Course"}\" has been assigned to you.",
                    Priority = NotificationPriorityEnum.Medium,
                    TriggeringEvent = nameof(AssignedTrainingToUser),
                    AssociatedItemType = moduleName,
                    AssociatedItemId = training?.Id,
                    AssociatedItemTitle = training?.Title,
                    EmailSubject = "General Course Assigned",
                    EmailBody = html,
                });
            }
            else if (training.Category == TrainingCategoryEnum.HippaCourses)
            {
                var productType = SystemNotificationTypeEnum.CourseAssignment;
                var moduleName = "HippaCourses";
                html = html.Replace("{main_heading}", "Course Assignment");
                html = html.Replace("{p2}", "You have been assigned a course that requires completion.");
                html = html.Replace("{p3}", "Complaince Course:\u00A0" + WebUtility.HtmlEncode(training?.Title));
                html = html.Replace("{p4}", "Please log in to your account to begin the course.");
                await _systemNotificationService.CreateNotificationAsync(new CreateSystemNotificationRequest
                {
                    UserId = assignedTo.Id,
                    NotificationType = productType,
                    Module = NotificationModuleEnum.TrainingManagement,
                    Title = "Compliance Course Assigned",
                    Description = $"A new compliance course \"{training?.Title ?? "Compliance Course"}\" has been assigned to you.",
                    Priority = NotificationPriorityEnum.Medium,
                    TriggeringEvent = nameof(AssignedTrainingToUser),
                    AssociatedItemType = moduleName,
                    AssociatedItemId = training?.Id,
                    AssociatedItemTitle = training?.Title,
                    EmailSubject = "Complaince Course Assigned",
                    EmailBody = html,
                });
            }
            else if (training.Category == TrainingCategoryEnum.HippaPolicies)
            {
                // HIPAA-category policies use a separate compliance type and a heading that covers
                // both policies and procedures, while the notification title names only a policy.
                var productType = SystemNotificationTypeEnum.CompliancePolicyProcedureAssigned;
                var moduleName = "HipaaPolicies";

                html = html.Replace("{main_heading}", "Policy/Procedure Assigned");
                html = html.Replace("{p2}", "A compliance policy/procedure has been assigned and requires your acknowledgment.");
                html = html.Replace("{p3}", "Policy:\u00A0" + WebUtility.HtmlEncode(training?.Title));
                html = html.Replace("{p4}", "Please log in to your account to review.");
                await _systemNotificationService.CreateNotificationAsync(new CreateSystemNotificationRequest
                {
                    UserId = assignedTo.Id,
                    NotificationType = productType,
                    Module = NotificationModuleEnum.TrainingManagement,
                    Title = "HIPAA Policy Assigned",
                    Description = $"A new HIPAA policy \"{training?.Title ?? "HIPAA Policy"}\" has been assigned to you.",
                    Priority = NotificationPriorityEnum.Medium,
                    TriggeringEvent = nameof(AssignedTrainingToUser),
                    AssociatedItemType = moduleName,
                    AssociatedItemId = training?.Id,
                    AssociatedItemTitle = training?.Title,
                    EmailSubject = "HIPAA Policy Assigned",
                    EmailBody = html,
                });
            }
            else
            {
                // Any category value not matched above lands here and is treated as company
                // training.
                var productType = SystemNotificationTypeEnum.CompanyTrainingAssignment;
                var moduleName = "Company Training";
                html = html.Replace("{main_heading}", "Company Training Assignment");
                html = html.Replace("{p2}", "You have been assigned\u00A0a company\u00A0training that requires your attention.");
                html = html.Replace("{p3}", "Training:\u00A0" + WebUtility.HtmlEncode(training?.Title));
                html = html.Replace("{p4}", "Please log in to your account to review and complete the training.");
                await _systemNotificationService.CreateNotificationAsync(new CreateSystemNotificationRequest
                {
                    UserId = assignedTo.Id,
                    NotificationType = productType,
                    Module = NotificationModuleEnum.TrainingManagement,
                    Title = "Training Assigned",
                    Description = $"A new training \"{training?.Title ?? "Training"}\" has been assigned to you.",
                    Priority = NotificationPriorityEnum.Medium,
                    TriggeringEvent = nameof(AssignedTrainingToUser),
                    AssociatedItemType = moduleName,
                    AssociatedItemId = training?.Id,
                    AssociatedItemTitle = training?.Title,
                    EmailSubject = "Company Training Assigned",
                    EmailBody = html,
                });
            }

        }
        catch (Exception ex)
        {
            // Failures are written to standard error instead of being rethrown, so the event's
            // publisher carries on. A failure before the send means no notification is created for
            // this assignment.
            Console.Error.WriteLine($"{nameof(AssignedTrainingToUserEventHandler)} failed: {ex}");


        }

    }

}
