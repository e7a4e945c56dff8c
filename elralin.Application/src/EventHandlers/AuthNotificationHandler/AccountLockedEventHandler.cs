/*
 * Emails the locked user when an AccountLocked notification is handled. The AccountLocked.html
 * template from the Profile group is sent unchanged to the user's address with a fixed subject. No
 * placeholders are filled, and exceptions from the loader or sender are not caught here.
 */
using MediatR;
using elralin.Domain.Entities.UserAggregate.Events.LoginEvents;
using elralin.Domain.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace elralin.Application.EventHandlers.AuthNotificationHandler;

public class AccountLockedEventHandler : INotificationHandler<AccountLocked>
{
    private readonly IEmailSender _emailSender;
    private readonly IEmailTemplateLoader _templateLoader;

    public AccountLockedEventHandler(IEmailSender emailSender, IEmailTemplateLoader templateLoader)
    {
        _emailSender = emailSender;
        _templateLoader = templateLoader;
    }

    public async Task Handle(AccountLocked @event, CancellationToken cancellationToken)
    {
        var to = @event.User.Email.Address;
        var body = await _templateLoader.LoadAsync("Profile", "AccountLocked.html", cancellationToken);
        await _emailSender.SendEmailAsync(to, "Account Locked", body);
    }
}
