/*
 * Emails the user when two-factor authentication is turned off. The 2FADisabled.html template from
 * the 2FA group is sent as loaded to the address on the event's user, with no placeholders filled.
 */
using MediatR;
using elralin.Domain.Entities.UserAggregate.Events.TwoFA_Events;
using elralin.Domain.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace elralin.Application.EventHandlers.RegisterNotificationHandler;

/// <summary>
/// Mails the user that two-factor authentication was disabled.
/// </summary>
public class TwoFA_DisabledEventHandler : INotificationHandler<TwoFADisabled>
{

    private readonly IEmailSender _emailSender;
    private readonly IEmailTemplateLoader _templateLoader;

    public TwoFA_DisabledEventHandler(IEmailSender emailSender, IEmailTemplateLoader templateLoader)
    {
        _emailSender = emailSender;
        _templateLoader = templateLoader;
    }
    public async Task Handle(TwoFADisabled @event, CancellationToken cancellationToken)
    {

        var to = @event.User.Email.Address;
        // Exceptions from loading or sending are not caught and reach whoever published the event.
        var body = await _templateLoader.LoadAsync("2FA", "2FADisabled.html", cancellationToken);
        await _emailSender.SendEmailAsync(to, "Disable Two Factor Authentication (2FA)", body);
    }
}
