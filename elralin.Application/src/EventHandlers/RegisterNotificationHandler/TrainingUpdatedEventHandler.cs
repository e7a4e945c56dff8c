/*
 * Handles a TrainingUpdated notification by e-mailing the user the training is assigned to. It
 * chooses the front-end base URL by hosting environment and reads the TrainingUpdated.html
 * template from disk for each event. It then replaces three markers: the training title, a link to
 * the company trainings page and the name of whoever updated it. IEmailSender sends the resulting
 * body.
 */
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using elralin.Domain.Entities.UserAggregate.Events.Training;
using elralin.Domain.Interfaces;
using System.Net;
using System.Reflection;

namespace elralin.Application.EventHandlers.RegisterNotificationHandler;

public class TrainingUpdatedEventHandler : INotificationHandler<TrainingUpdated>
{
    /// <summary>
    /// Declared above FolderPath because static initializers run in textual order and FolderPath is
    /// built from this value.
    /// </summary>
    private static readonly string RootFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    private static readonly string FolderPath = Path.Combine(RootFolderPath, EmailTemplatesFolderName);
    private const string EmailTemplatesFolderName = "EmailTemplates/Training";
    private readonly IEmailSender _emailSender;
    private readonly IHostEnvironment _env;
    private readonly IConfiguration _configuration;

    public TrainingUpdatedEventHandler(IEmailSender emailSender, IHostEnvironment env, IConfiguration configuration)
    {
        _emailSender = emailSender;
        _env = env;
        _configuration = configuration;
    }

    public async Task Handle(TrainingUpdated @event, CancellationToken cancellationToken)
    {
        var to = @event.AssignedTraining.AssignedTo.Email.Address;
        // Null parts concatenate as empty strings before Trim, so FirstName "Ana" with LastName
        // null gives "Ana " and then "Ana"; with no training or updater the result is an empty
        // string.
        string? updatedBy = (@event.AssignedTraining.Training?.UpdatedBy?.FirstName + " " + @event.AssignedTraining.Training?.UpdatedBy?.LastName).Trim();

        var prodFrontEndUrl = _configuration["FrontEnd:URL"];
        var localFrontEndUrl = _configuration["FrontEnd:LocalURL"];
        var frontendUrl = _env.IsDevelopment() ? localFrontEndUrl : prodFrontEndUrl;
        var filePath = Path.Combine(FolderPath, "TrainingUpdated.html");
        var htmlBody = await File.ReadAllTextAsync(filePath, cancellationToken);

        if (htmlBody.Contains("{training_name}"))
        {
            htmlBody = htmlBody.Replace("{training_name}", WebUtility.HtmlEncode(@event.AssignedTraining.Training!.Title));
        }

        while (htmlBody.Contains("{frontendUrl}"))
        {
            // Every marker becomes the same fixed path under the chosen base URL, inserted without
            // HTML encoding, unlike the title and name.
            htmlBody = htmlBody.Replace("{frontendUrl}", $"{frontendUrl}/user-mode/trainings/company");
        }

        if (htmlBody.Contains("{updatedBy}"))
        {
            htmlBody = htmlBody.Replace("{updatedBy}", WebUtility.HtmlEncode(updatedBy));
        }

        await _emailSender.SendEmailAsync(to, "Training has been updated.", htmlBody);
    }
}
