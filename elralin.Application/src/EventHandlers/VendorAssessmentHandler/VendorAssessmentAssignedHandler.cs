/*
 * Emails a vendor the link to a risk assessment when VendorAssessmentAssigned is published. The
 * VendorAssessment template receives a public URL that carries the instance's access token and
 * template id, and it also receives the bare frontend base. The filled template is sent to the
 * event's recipient address, with the base taken from FrontEnd:LocalURL in Development and from
 * FrontEnd:URL elsewhere.
 */
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using elralin.Application.Interfaces;
using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Domain.Interfaces;

namespace elralin.Application.EventHandlers.VendorAssessmentHandler;

public class VendorAssessmentAssignedHandler
    : INotificationHandler<VendorAssessmentAssigned>
{
    private readonly IEmailSender _emailSender;
    private readonly IEmailTemplateLoader _templateLoader;
    private readonly IHostEnvironment _env;
    private readonly IConfiguration _configuration;

    public VendorAssessmentAssignedHandler(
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

    public async Task Handle(VendorAssessmentAssigned @event, CancellationToken cancellationToken)
    {
        var to = @event.RecipientEmail;

        var frontendUrlProd = _configuration["FrontEnd:URL"];
        var frontendUrlDev = _configuration["FrontEnd:LocalURL"];

        var frontendUrl = _env.IsDevelopment()
            ? frontendUrlDev
            : frontendUrlProd;


        string emailBody =
            await _templateLoader.LoadAsync("VendorAssessment", "VendorAssessmentAssigned.html", cancellationToken);
        // The token and the template id are placed in the query string as they are, without URL
        // escaping, and the URL goes into the template without HTML encoding.
        var finalUrl =
            $"{frontendUrl}/public/vendor-assessment?token={@event.Instance.AccessToken}&templateId={@event.Instance.ComplianceAssessmentTemplateId}";

        while (emailBody.Contains("{VendorAssessmentUrl}"))
            emailBody = emailBody.Replace("{VendorAssessmentUrl}", finalUrl);

        while (emailBody.Contains("{frontendUrl}"))
            emailBody = emailBody.Replace("{frontendUrl}", frontendUrl);

        await _emailSender.SendEmailAsync(to, "Risk Assessment Assigned", emailBody);
    }
}
