/*
 * Emails a user whose account was verified. It loads the Login group's AccountVerified.html
 * template, puts the user's display name into {{userName}} and passes the result to the email
 * sender. Exceptions are not caught here.
 */
using MediatR;
using elralin.Domain.Entities.UserAggregate.Events.LoginEvents;
using elralin.Domain.Interfaces;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace elralin.Application.EventHandlers.AuthNotificationHandler;

public class AccountVerifiedEventHandler : INotificationHandler<AccountVerified>
{
    private readonly IEmailSender _emailSender;
    private readonly IEmailTemplateLoader _templateLoader;

    public AccountVerifiedEventHandler(IEmailSender emailSender, IEmailTemplateLoader templateLoader)
    {
        _emailSender = emailSender;
        _templateLoader = templateLoader;
    }

    public async Task Handle(AccountVerified @event, CancellationToken cancellationToken)
    {
        var to = @event.User.Email.Address;
        var body = await _templateLoader.LoadAsync("Login", "AccountVerified.html", cancellationToken);

        // Replace clears every match in one pass, so one check is enough even when the encoded
        // name itself contains the token.
        if (body.Contains("{{userName}}")){
            
            // The name is trimmed before encoding, so an empty last name gives "Ann" instead of
            // "Ann ". HtmlEncode turns characters such as < and & into entities, so they show as
            // text in the HTML body.
            body = body.Replace("{{userName}}", WebUtility.HtmlEncode($"{@event.User.FirstName} {@event.User.LastName}".Trim()));
        }

        await _emailSender.SendEmailAsync(to, "Account Verified", body);
    }
}
