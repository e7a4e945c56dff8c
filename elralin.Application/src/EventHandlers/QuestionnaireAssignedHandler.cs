/*
 * Handles a QuestionnaireAssigned notification by e-mailing the recipient a link to view the
 * assigned questionnaire. It picks the front-end base URL from configuration according to the
 * hosting environment. It reads the HTML template from disk on every event and replaces each
 * {RiskQuestionnaireUrl} marker with the escaped, HTML-encoded link. The injected IEmailSender
 * then sends the result.
 */
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using elralin.Domain.Entities;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Domain.Interfaces;
using System.Net;
using System.Reflection;

namespace elralin.Application.EventHandlers;

public class QuestionnaireAssignedHandler : INotificationHandler<QuestionnaireAssigned>
{
    /// <summary>
    /// Static initializers run in declaration order, so this must stay above FolderPath, which
    /// combines it; templates are looked up beside the executing assembly.
    /// </summary>
    private static readonly string RootFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    private static readonly string FolderPath = Path.Combine(RootFolderPath, EmailTemplatesFolderName);
    private const string EmailTemplatesFolderName = "EmailTemplates/Assigned";
    private readonly IEmailSender _emailSender;
    private readonly IHostEnvironment _env;
    private readonly IConfiguration _configuration;

    public QuestionnaireAssignedHandler(IEmailSender emailSender, IHostEnvironment env, IConfiguration configuration)
    {
        _emailSender = emailSender;
        _env = env;
        _configuration = configuration;
    }

    public async Task Handle(QuestionnaireAssigned @event, CancellationToken cancellationToken)

    {
        var to = @event.Email;
        var spid = @event.SpId;
        var assignedId = @event.Assigned.Id;

        var prodFrontEndUrl = _configuration["FrontEnd:URL"];
        var localFrontEndUrl = _configuration["FrontEnd:LocalURL"];
        // Development hosts get FrontEnd:LocalURL and all others get FrontEnd:URL; a missing key
        // yields null, which interpolates as empty, so the link would start with /public.
        var frontendUrl = _env.IsDevelopment() ? localFrontEndUrl : prodFrontEndUrl;
        var filePath = Path.Combine(FolderPath, "assigned.html");
        var htmlBody = await File.ReadAllTextAsync(filePath, cancellationToken);

        var url = $"{frontendUrl}/public/view-questionnaire?email={Uri.EscapeDataString(to ?? string.Empty)}&sp={Uri.EscapeDataString(spid.ToString())}&assignedId={Uri.EscapeDataString(assignedId.ToString() ?? string.Empty)}";
        // The URL is HTML-encoded because it is placed into markup, turning each "&" into "&amp;".
        var encodedUrl = WebUtility.HtmlEncode(url);
        while (htmlBody.Contains("{RiskQuestionnaireUrl}"))
        {
            htmlBody = htmlBody.Replace("{RiskQuestionnaireUrl}", encodedUrl);
        }

        await _emailSender.SendEmailAsync(to, "Assigned Risk Questionnaire ", htmlBody);
    }
}
