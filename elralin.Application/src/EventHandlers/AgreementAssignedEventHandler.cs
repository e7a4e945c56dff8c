/*
 * Turns an AgreementAssigned event into two outputs: an HTML email to the event's address, and
 * then an in-app notification for the sender's parent account. The email is built from the
 * Agreement template and carries a link to the public agreement view plus the sender's name,
 * organization and picture. The parent id from IExtractParentService ties the pieces together: it
 * selects the organization whose UserId matches it, and it becomes the notification's recipient.
 * User, organization and service provider rows are read through DatabaseContext, and the picture
 * comes from the media attachment service. The email is awaited first, so if sending throws, no
 * notification is created.
 */
using System.Net;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.common;
using elralin.Domain.Entities.MediaAttachmentAggregate;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Domain.Interfaces;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.EventHandlers;

/// <summary>
/// MediatR invokes Handle for each published AgreementAssigned notification; every dependency
/// arrives through the constructor and the handler keeps no other state between calls.
/// </summary>
public class AgreementAssignedEventHandler : INotificationHandler<AgreementAssigned>
{
    private readonly IEmailSender _emailSender;
    private readonly IEmailTemplateLoader _templateLoader;
    private readonly IHostEnvironment _env;
    private readonly IConfiguration _configuration;
    private readonly IMediaAttachmentUploadService _mediaAttachmentService;
    private readonly DatabaseContext _context;
    private readonly IExtractParentService _extractParent;
    private readonly ISystemNotificationService _systemNotificationService;

    public AgreementAssignedEventHandler(
        IEmailSender emailSender,
        IEmailTemplateLoader templateLoader,
        IHostEnvironment env,
        IConfiguration configuration,
        IMediaAttachmentUploadService mediaAttachmentService,
        DatabaseContext context,
        IExtractParentService extractParent,
        ISystemNotificationService systemNotificationService)
    {
        _extractParent = extractParent;
        _emailSender = emailSender;
        _templateLoader = templateLoader;
        _env = env;
        _configuration = configuration;
        _mediaAttachmentService = mediaAttachmentService;
        _context = context;
        _systemNotificationService = systemNotificationService;
    }

    public async Task Handle(AgreementAssigned @event, CancellationToken cancellationToken)
    {
        var to = @event.Email;
        var spid = @event.Agreement.ServiceProviderId;
        var agreementId = @event.Agreement.Id;
        var frontendUrlProd = _configuration["FrontEnd:URL"];
        var frontendUrlDev = _configuration["FrontEnd:LocalURL"];

        // Development hosts link to FrontEnd:LocalURL and all others to FrontEnd:URL; a missing
        // key gives null, which the string interpolation below renders as empty.
        var frontendUrl = _env.IsDevelopment()
            ? frontendUrlDev
            : frontendUrlProd;


        string emailBody =
            await _templateLoader.LoadAsync("Agreement", "agreement.html", cancellationToken);

        // Recipient email (URL-escaped), service provider id and agreement id are inserted into the
        // query string; the whole URL is HTML-encoded later when placed in the template.
        string finalUrl = $"{frontendUrl}/public/service-provider-view-agreement?email={Uri.EscapeDataString(to)}&sp={spid}&agreementId={agreementId}";

        // Get the sender's information from the agreement
        var senderUserId = @event.Agreement.UserId;
        
        // Use the extract parent service to get the correct Organization ID
        var parentId = await _extractParent.GetParentIdAsync(senderUserId);
        
        // Get sender information
        var senderUser = await _context.Users.Where(u => u.Id == senderUserId).FirstOrDefaultAsync(cancellationToken);
        // These defaults keep each sender placeholder filled when the user or the organization row
        // is not found.
        string senderName = "Sender"; // Default fallback name
        string senderOrganization = "Organization"; // Default fallback organization
        if (senderUser != null)
        {
            // Null or empty name parts interpolate as empty and Trim drops the stray space, e.g.
            // FirstName "Ana" with LastName null gives "Ana"; if both are blank the result is
            // empty and the fallback below applies.
            senderName = $"{senderUser.FirstName} {senderUser.LastName}".Trim();
            if (string.IsNullOrWhiteSpace(senderName))
            {
                senderName = "Sender"; // Fallback if name is empty
            }
        }
        
        // The organization is matched by its UserId against the resolved parent id, not against
        // the sender's own id; if no row matches, the fallback organization name stays.
        var organization = await _context.Organizations.Where(o => o.UserId == parentId).FirstOrDefaultAsync(cancellationToken);
        if (organization != null)
        {
            senderOrganization = organization.Name;
        }
        
        // Get sender's profile picture
        string avatarUrl = "https://storage.googleapis.com/example-public-bucket/lms-images/user-icon.png"; // Default avatar
        // The attachment lookup runs only for a found user, and an attachment with an empty
        // FilePath keeps the default avatar.
        if (senderUser != null)
        {
            var userMediaAttachment = await _mediaAttachmentService.GetAttachmentForAsync<Domain.Entities.UserAggregate.User>(senderUser.Id);
            if (userMediaAttachment != null && !string.IsNullOrEmpty(userMediaAttachment.FilePath))
            {
                avatarUrl = userMediaAttachment.FilePath;
            }
        }
        
        // Replace template placeholders
        emailBody = emailBody.Replace("{AgreementUrl}", WebUtility.HtmlEncode(finalUrl));
        // Each value is HTML-encoded before insertion, and string.Replace swaps every occurrence,
        // so a name such as "A & B" appears as "A &amp; B" in the body.
        emailBody = emailBody.Replace("{SenderName}", WebUtility.HtmlEncode(senderName));
        emailBody = emailBody.Replace("{SenderOrganization}", WebUtility.HtmlEncode(senderOrganization));
        emailBody = emailBody.Replace("{SenderProfilePicture}", WebUtility.HtmlEncode(avatarUrl));

        await _emailSender.SendEmailAsync(to, "HIPAA Agreement", emailBody);
        
        // Send system notification to the sender
        if (parentId != Guid.Empty)
        {
            // Get service provider name for a more meaningful notification
            var spName = (await _context.ServiceProviders
                .FirstOrDefaultAsync(s => s.Id == spid, cancellationToken))?.Name ?? "Service Provider";
            
            // Only a non-empty parent id gets a notification. It is addressed to that parent with
            // the Admin audience and points back to the service provider by spid, named from the
            // provider row, or "Service Provider" if the row is missing; EmailSubject and
            // EmailBody stay at their empty defaults.
            await _systemNotificationService.CreateNotificationAsync(new CreateSystemNotificationRequest
            {
                UserId = parentId,
                NotificationType = SystemNotificationTypeEnum.HipaaAgreementAddedForServiceProvider,
                Module = NotificationModuleEnum.HipaaCompliance,
                Audience = NotificationAudienceEnum.Admin,
                Title = "HIPAA agreement added for service provider",
                Description = $"HIPAA agreement has been added for service provider: {spName}.",
                Priority = NotificationPriorityEnum.Medium,
                TriggeringEvent = nameof(AgreementAssigned),
                AssociatedItemType = "Service Provider",
                AssociatedItemId = spid,
                AssociatedItemTitle = spName,
                Labels = new List<string> { "HIPAA", "Agreement", "Service Provider" }
            });
        }
    }
}
