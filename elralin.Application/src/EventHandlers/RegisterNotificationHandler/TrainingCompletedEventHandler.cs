/*
 * Handles a TrainingCompleted event by choosing category-specific wording and a front-end link
 * from the completed training's category. It fills the "trainingCompleted.html" template and
 * emails the assignee directly through IEmailSender, not through a system notification. It then
 * resolves a parent id for the assignee, and when that id is non-empty and differs from the
 * assignee, it creates an admin-audience system notification. The title and item type of that
 * notification come from ITrainingCategoryMetadataFactory for the same category. Wording, URL and
 * metadata therefore all key off the single category value computed at the start.
 */
using System.Net;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.TrainingCategoryInfo;
using elralin.Domain.Entities.UserAggregate.Events.RegisterAccountEvents;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Enums.Training;
using TrainingCategoryEnum = elralin.Shared.Enums.Training.TrainingCategoryEnum;

namespace elralin.Application.EventHandlers.RegisterNotificationHandler;

public class TrainingCompletedEventHandler : INotificationHandler<TrainingCompleted>
{
    private readonly IEmailSender _emailSender;
    private readonly IEmailTemplateLoader _templateLoader;
    private readonly IHostEnvironment _env;
    private readonly IConfiguration _configuration;
    private readonly ISystemNotificationService _systemNotificationService;
    private readonly IExtractParentService _extractParentService;
    private readonly ITrainingCategoryMetadataFactory _metadataFactory;

    public TrainingCompletedEventHandler(
        IEmailSender emailSender, IEmailTemplateLoader templateLoader,
        IHostEnvironment env, IConfiguration configuration,
        ISystemNotificationService systemNotificationService, IExtractParentService extractParentService,
        ITrainingCategoryMetadataFactory metadataFactory)
    {
        _emailSender = emailSender;
        _templateLoader = templateLoader;
        _env = env;
        _configuration = configuration;
        _systemNotificationService = systemNotificationService;
        _extractParentService = extractParentService;
        _metadataFactory = metadataFactory;
    }

    public async Task Handle(TrainingCompleted @event, CancellationToken cancellationToken)
    {
        // The recipient address is read from AssignedTo.Email with no null checks along the path.
        var to = @event.trainingCOmpleted.AssignedTo.Email.Address;
        // A null Training gives default(TrainingCategoryEnum), the value 0, which then drives the
        // wording, URL and metadata choices below.
        var category = @event.trainingCOmpleted.Training?.Category ?? default(TrainingCategoryEnum);

        // Each arm yields subject, heading, lowercase type word and button text; the Hippa
        // variants of policies and procedures share the plain wording, while HippaCourses gets
        // "Compliance Course". For example, Procedures gives ("Procedure Completed", "Procedure
        // Completed", "procedure", "See Procedure"), and any category without its own arm gets the
        // generic "Training" set.
        var (subject, completionTitle, completionType, buttonLabel) = category switch
        {
            TrainingCategoryEnum.Policies or TrainingCategoryEnum.HippaPolicies
                => ("Policy Completed", "Policy Completed", "policy", "See Policy"),
            TrainingCategoryEnum.Procedures or TrainingCategoryEnum.HippaProcedures
                => ("Procedure Completed", "Procedure Completed", "procedure", "See Procedure"),
            TrainingCategoryEnum.Courses
                => ("Course Completed", "Course Completed", "course", "See Course"),
            TrainingCategoryEnum.HippaCourses
                => ("Compliance Course Completed", "Compliance Course Completed", "compliance course", "See Compliance Course"),
            _
                => ("Training Completed", "Training Completed", "training", "See Training")
        };

        var feUrlLive = _configuration["FrontEnd:URL"];
        var feUrlLocal = _configuration["FrontEnd:LocalURL"];
        var feUrl = _env.IsDevelopment() ? feUrlLocal : feUrlLive;
        // The switch result is appended to the path, e.g. HippaCourses gives feUrl +
        // "/user-mode/trainings/hippa-courses"; categories without their own arm link to
        // "company".
        var trainingUrl = feUrl + "/user-mode/trainings/" + category switch
        {
            TrainingCategoryEnum.Policies or TrainingCategoryEnum.HippaPolicies => "policies",
            TrainingCategoryEnum.Procedures or TrainingCategoryEnum.HippaProcedures => "procedures",
            TrainingCategoryEnum.Courses => "courses",
            TrainingCategoryEnum.HippaCourses => "hippa-courses",
            _ => "company"
        };

        // The category strings and the URL are inserted without HTML encoding; only the training
        // title below is encoded.
        var template = await _templateLoader.LoadAsync("Assigned", "trainingCompleted.html", cancellationToken);
        template = template.Replace("{CompletionTitle}", completionTitle);
        template = template.Replace("{CompletionType}", completionType);
        template = template.Replace("{ButtonLabel}", buttonLabel);
        template = template.Replace("{trainingUrl}", trainingUrl);
        // The title is read only when the template contains the token, and it is HTML-encoded
        // before insertion.
        if (template.Contains("{TrainingTitle}"))
        {
            template = template.Replace("{TrainingTitle}", WebUtility.HtmlEncode(@event.trainingCOmpleted.Training.Title));
        }
        
        // The subject comes from the category tuple above.
        await _emailSender.SendEmailAsync(to, subject, template);

        var assigneeId = @event.trainingCOmpleted.AssignedToId;
        // Guid.Empty means no parent was found for the assignee.
        var firmAdminId = await _extractParentService.GetParentIdAsync(assigneeId);

        // The same rule as for assignments applies: no admin notification is created when there is
        // no parent or when the learner is their own parent.
        if (firmAdminId != Guid.Empty && firmAdminId != assigneeId)
        {
            // Only non-blank name parts are joined, so a missing first or last name leaves no
            // extra space, e.g. first "Ann" and last null give "Ann".
            var learnerName = string.Join(" ",
                new[] { @event.trainingCOmpleted.AssignedTo?.FirstName, @event.trainingCOmpleted.AssignedTo?.LastName }
                    .Where(s => !string.IsNullOrWhiteSpace(s))).Trim();
            // If both name parts are blank, the email address is used, and if that is also
            // missing, the text "A user".
            if (string.IsNullOrWhiteSpace(learnerName))
                learnerName = @event.trainingCOmpleted.AssignedTo?.Email?.Address ?? "A user";

            var courseTitle = @event.trainingCOmpleted.Training?.Title ?? "Training";

            // The factory maps the category to the notification title and item type, so admin
            // wording follows the same category as the email.
            var metadata = _metadataFactory.GetMetadata(category);

            // The description reads, for example, "<learnerName> has completed
            // \"<courseTitle>\"."; this admin notification carries no email fields.
            await _systemNotificationService.CreateNotificationAsync(new CreateSystemNotificationRequest
            {
                UserId = firmAdminId,
                NotificationType = SystemNotificationTypeEnum.UserCompletedTraining,
                Module = NotificationModuleEnum.TrainingManagement,
                Audience = NotificationAudienceEnum.Admin,
                Title = metadata.NotificationTitle,
                Description = $"{learnerName} has completed \"{courseTitle}\".",
                Priority = NotificationPriorityEnum.Medium,
                TriggeringEvent = "TrainingCompleted",
                AssociatedItemType = metadata.AssociatedItemType,
                AssociatedItemId = @event.trainingCOmpleted.TrainingId,
                AssociatedItemTitle = courseTitle,
                Labels = new List<string> { "Training", "Completed" }
            });
        }
    }
}
