/*
 * Emails a reminder about a pending training item, assessment or learning path. The event's entity
 * type chooses a template, the labels and a link into the frontend. The link's base URL comes from
 * configuration and depends on whether the host runs in Development. If a template is missing, the
 * code falls back first to GenericReminder.html and then to inline HTML built by
 * SendSimpleReminderEmail. Text taken from the event is HTML-encoded before it goes into the body.
 */
using MediatR;
using elralin.Domain.Entities.ReminderAggregate.Events;
using elralin.Domain.Interfaces;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Configuration;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace elralin.Application.EventHandlers.ReminderEventsHandler;

public class ReminderNotificationSentEventHandler : INotificationHandler<ReminderNotificationSent>
{
    private readonly IEmailSender _emailSender;
    private readonly IEmailTemplateLoader _templateLoader;
    private readonly IHostEnvironment _env;
    private readonly IConfiguration _configuration;

    public ReminderNotificationSentEventHandler(
        IEmailSender emailSender,
        IEmailTemplateLoader templateLoader,
        IHostEnvironment env,
        IConfiguration configuration)
    {
        _emailSender = emailSender;
        _templateLoader = templateLoader;
        _env = env;
        _configuration = configuration;
    }

    public async Task Handle(ReminderNotificationSent @event, CancellationToken cancellationToken)
    {
        var to = @event.UserEmail;
        // The labels depend on both the entity type and the training category. For example,
        // Training with Courses gives the subject "Reminder: Pending Course".
        var (categoryLabel, buttonLabel) = GetCategoryLabels(@event.EntityType, @event.TrainingCategory);
        var subject = $"Reminder: Pending {categoryLabel}";


        var prodFrontendUrl = _configuration["FrontEnd:URL"];
        var localFrontendUrl = _configuration["FrontEnd:LocalURL"];
        // Development reads FrontEnd:LocalURL and every other environment reads FrontEnd:URL. A
        // missing key gives null, so the links lose their host part.
        var frontendUrl = _env.IsDevelopment() ? localFrontendUrl : prodFrontendUrl;

        var templateFileName = GetEmailTemplateFileName(@event.EntityType);
        string body;
        // Only FileNotFoundException triggers the fallbacks. Any other loader error propagates out
        // of Handle.
        try
        {
            body = await _templateLoader.LoadAsync("Reminders", templateFileName, cancellationToken);
        }
        catch (System.IO.FileNotFoundException)
        {
            // The generic template itself is missing, so send a simple email
            if (templateFileName == "GenericReminder.html")
            {
                await SendSimpleReminderEmail(to, subject, @event, frontendUrl);
                return;
            }
            
            // Try to load generic template as fallback
            try
            {
                body = await _templateLoader.LoadAsync("Reminders", "GenericReminder.html", cancellationToken);
            }
            catch (System.IO.FileNotFoundException)
            {
                // If generic template also not found, send simple email
                await SendSimpleReminderEmail(to, subject, @event, frontendUrl);
                return;
            }
        }

        // Replace placeholders based on entity type
        body = body.Replace("{{userName}}", WebUtility.HtmlEncode(@event.UserName));
        body = body.Replace("{{entityName}}", WebUtility.HtmlEncode(@event.EntityName));
        body = body.Replace("{{entityType}}", categoryLabel);
        body = body.Replace("{{categoryLabel}}", categoryLabel);
        body = body.Replace("{{buttonLabel}}", buttonLabel);
        body = body.Replace("{{reminderMessage}}", WebUtility.HtmlEncode(@event.ReminderMessage));
        body = body.Replace("{{frontendUrl}}", GetEntityUrl(frontendUrl, @event.EntityType));

        await _emailSender.SendEmailAsync(to, subject, body);
    }

    /// <summary>
    /// Last-resort body, used when no template file could be read. It uses the same subject and
    /// entity link as the templated path.
    /// </summary>
    private async Task SendSimpleReminderEmail(
        string to, 
        string subject, 
        ReminderNotificationSent @event, 
        string frontendUrl)
    {
        // Fallback to simple inline HTML if template not found
        var body = $@"
            <html>
            <body>
                <h2>Reminder Notification</h2>
                <p>Dear {WebUtility.HtmlEncode(@event.UserName)},</p>
                <p>{WebUtility.HtmlEncode(@event.ReminderMessage)}</p>
                <p>Please complete your pending {WebUtility.HtmlEncode(@event.EntityType.ToLower())} at your earliest convenience.</p>
                <p><a href='{GetEntityUrl(frontendUrl, @event.EntityType)}'>Click here to view</a></p>
                <p>Best regards,<br/>BriveTix Team</p>
            </body>
            </html>";

        await _emailSender.SendEmailAsync(to, subject, body);
    }

    /// <summary>
    /// Returns the category label and the button text. The training category is only checked for
    /// the "Training" entity type. Training with HippaPolicies gives ("Policy", "View Policy").
    /// Training with no category, or any type not listed, gives ("Training", "View Training").
    /// </summary>
    private static (string CategoryLabel, string ButtonLabel) GetCategoryLabels(
        string entityType,
        TrainingCategoryEnum? trainingCategory)
    {
        if (entityType == "Training" && trainingCategory.HasValue)
        {
            return trainingCategory.Value switch
            {
                TrainingCategoryEnum.Policies or TrainingCategoryEnum.HippaPolicies
                    => ("Policy", "View Policy"),
                TrainingCategoryEnum.Procedures or TrainingCategoryEnum.HippaProcedures
                    => ("Procedure", "View Procedure"),
                TrainingCategoryEnum.Courses
                    => ("Course", "View Course"),
                TrainingCategoryEnum.HippaCourses
                    => ("Compliance Course", "View Compliance Course"),
                _ => ("Training", "View Training")
            };
        }

        return entityType switch
        {
            "KnowledgeAssessment" => ("Knowledge Assessment", "View Assessment"),
            "LearningPath" => ("Learning Path", "View Learning Path"),
            _ => ("Training", "View Training")
        };
    }

    /// <summary>
    /// Unknown entity types map to GenericReminder.html. That is the file name the catch in Handle
    /// compares against to skip a repeated load.
    /// </summary>
    private static string GetEmailTemplateFileName(string entityType)
    {
        return entityType switch
        {
            "Training" => "TrainingReminder.html",
            "KnowledgeAssessment" => "AssessmentReminder.html",
            "LearningPath" => "LearningPathReminder.html",
            _ => "GenericReminder.html"
        };
    }

    private string GetEntityTypeDisplayName(string entityType)
    {
        return entityType switch
        {
            "Training" => "Training",
            "KnowledgeAssessment" => "Knowledge Assessment",
            "LearningPath" => "Learning Path",
            _ => "Item"
        };
    }

    /// <summary>
    /// Appends a fixed path for each entity type, for example "{base}/user-mode/learning-paths" for
    /// LearningPath. Unknown types link to the base URL itself.
    /// </summary>
    private string GetEntityUrl(string baseUrl, string entityType)
    {
        return entityType switch
        {
            "Training" => $"{baseUrl}/user-mode/trainings/company",
            "KnowledgeAssessment" => $"{baseUrl}/user-mode/knowledge-assessments",
            "LearningPath" => $"{baseUrl}/user-mode/learning-paths",
            _ => baseUrl
        };
    }
}
