/*
 * Sends the account-verification email for a newly registered user. It loads the
 * AccountVerification template and substitutes the user's full name, the verification access token
 * and the environment-specific front-end base URL. The email goes to the user's address with a
 * fixed subject. The send response is not inspected, and no user state is changed.
 */
namespace elralin.Application.EventHandlers.RegisterNotificationHandler;

using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Domain.Entities.UserAggregate.Events.RegisterAccountEvents;
using MediatR;
using Shared.Enums.User;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Domain.Interfaces;

public class VerificationEmailEventHandler : INotificationHandler<UserVerificationEmailSent>
{
    private readonly IEmailSender _emailSender;
    private readonly IEmailTemplateLoader _templateLoader;
    private readonly IHostEnvironment _env;
    private readonly IConfiguration _configuration;

    public VerificationEmailEventHandler(IEmailSender emailSender, IEmailTemplateLoader templateLoader, IHostEnvironment env, IConfiguration configuration)
    {
        _emailSender = emailSender;
        _templateLoader = templateLoader;
        _env = env;
        _configuration = configuration;
    }
    public async Task Handle(UserVerificationEmailSent @event, CancellationToken cancellationToken)
    {
        var userEmail = @event.User.Email.Address;
        // Trim drops the joining space when a part is empty; FirstName "Ana" with an empty
        // LastName gives "Ana".
        var userName = $"{@event.User.FirstName} {@event.User.LastName}".Trim();
        var frontendUrlProd = _configuration["FrontEnd:URL"];
        var frontendUrlDev = _configuration["FrontEnd:LocalURL"];
        // Development uses FrontEnd:LocalURL and every other environment uses FrontEnd:URL, which
        // the template typically uses to build its verification link.
        var frontendUrl = _env.IsDevelopment() ? frontendUrlDev : frontendUrlProd;

        var templatecontent = await _templateLoader.LoadAsync("Register", "AccountVerification.html", cancellationToken);
        if (templatecontent.Contains("{UserName}"))
        {
            templatecontent = templatecontent.Replace("{UserName}", WebUtility.HtmlEncode(userName));
        }
        while (templatecontent.Contains("{VerificationToken}"))
        {
            // The token is inserted raw, unlike the HTML-encoded user name.
            templatecontent = templatecontent.Replace("{VerificationToken}", @event.Token.Access); 
        }
        while (templatecontent.Contains("{frontendUrl}"))
        {
            templatecontent = templatecontent.Replace("{frontendUrl}", frontendUrl);
        }
            
        await _emailSender.SendEmailAsync(userEmail, "Account Verification", templatecontent);
    }
}
