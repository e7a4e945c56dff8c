/*
 * Emails the assignee of a training when that training changes. The training's category chooses
 * the subject, the label and the button text; the TrainingUpdated template is then filled with
 * those, the training title, the updating user's name and a link to the company training list. The
 * result goes to the assigned user's address, with the link base taken from FrontEnd:LocalURL in
 * Development and from FrontEnd:URL elsewhere.
 */
using System.Net;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using elralin.Domain.Entities.UserAggregate.Events.Training;
using elralin.Domain.Interfaces;
using elralin.Shared.Enums.Training;

namespace elralin.Application.EventHandlers.TrainingNotificationEventHandler;

public class TrainingUpdatedEventHandler : INotificationHandler<TrainingUpdated>
{
    private readonly IEmailSender _emailSender;
    private readonly IEmailTemplateLoader _templateLoader;
    private readonly IHostEnvironment _env;
    private readonly IConfiguration _configuration;

    public TrainingUpdatedEventHandler(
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

    public async Task Handle(TrainingUpdated @event, CancellationToken cancellationToken)
    {
        var to = @event.AssignedTraining.AssignedTo.Email.Address;

        var category = @event.AssignedTraining.Training?.Category ?? TrainingCategoryEnum.None;
        // Paired categories share wording, e.g. UploadedPolicy gives ("Policy has been updated.",
        // "Policy", "View Policy"); None, which a missing training produces, and any unlisted
        // category fall to the generic Training texts.
        var (subject, categoryLabel, buttonLabel) = category switch
        {
            TrainingCategoryEnum.Policies or TrainingCategoryEnum.UploadedPolicy =>
                ("Policy has been updated.", "Policy", "View Policy"),
            TrainingCategoryEnum.Procedures or TrainingCategoryEnum.UploadedProcedure =>
                ("Procedure has been updated.", "Procedure", "View Procedure"),
            TrainingCategoryEnum.Course =>
                ("Course has been updated.", "Course", "View Course"),
            TrainingCategoryEnum.ComplianceCourse =>
                ("Compliance Course has been updated.", "Compliance Course", "View Compliance Course"),
            _ =>
                ("Training has been updated.", "Training", "View Training"),
        };

        // With no training or no updater, both parts interpolate as empty and Trim reduces the
        // result to an empty string.
        var updatedBy =
            $"{@event.AssignedTraining.Training?.UpdatedBy?.FirstName} {@event.AssignedTraining.Training?.UpdatedBy?.LastName}"
                .Trim();

        var frontendUrlProd = _configuration["FrontEnd:URL"];
        var frontendUrlDev = _configuration["FrontEnd:LocalURL"];

        var frontendUrl = _env.IsDevelopment()
            ? frontendUrlDev
            : frontendUrlProd;


        string emailBody =
            await _templateLoader.LoadAsync("Training", "TrainingUpdated.html", cancellationToken);
        // The label texts come only from the fixed switch literals above, so they go in without
        // HTML encoding, while the title and the updater name are encoded.
        emailBody = emailBody.Replace("{CategoryLabel}", categoryLabel);
        emailBody = emailBody.Replace("{ButtonLabel}", buttonLabel);
        // This reads Training.Title with a null check, like the category line above, so a
        // missing training leaves the name blank.
        if (emailBody.Contains("{training_name}"))
            emailBody = emailBody.Replace("{training_name}", WebUtility.HtmlEncode(@event.AssignedTraining.Training?.Title));

        // Each {frontendUrl} becomes the base followed by /user-mode/trainings/company, e.g. base
        // B gives B/user-mode/trainings/company.
        while (emailBody.Contains("{frontendUrl}"))
            emailBody = emailBody.Replace("{frontendUrl}", frontendUrl+ "/user-mode/trainings/company");

        if (emailBody.Contains("{updatedBy}"))
            emailBody = emailBody.Replace("{updatedBy}", WebUtility.HtmlEncode(updatedBy));

        await _emailSender.SendEmailAsync(to, subject, emailBody);
    }
}
