/*
 * Emails the user when two-factor authentication is turned on. It uses the 2FA group's
 * 2FAEnabled.html template with no placeholders filled and a fixed subject.
 */
using MediatR;
using elralin.Domain.Entities.UserAggregate.Events.TwoFA_Events;
using elralin.Domain.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace elralin.Application.EventHandlers.RegisterNotificationHandler;

/// <summary>
/// Handles TwoFAEnabled by sending the 2FAEnabled template unchanged.
/// </summary>
public class TwoFA_EnableEventHandler : INotificationHandler<TwoFAEnabled>
{

    private readonly IEmailSender _emailSender;
    private readonly IEmailTemplateLoader _templateLoader;
    public TwoFA_EnableEventHandler(IEmailSender emailSender, IEmailTemplateLoader templateLoader)
    {
        _emailSender = emailSender;
        _templateLoader = templateLoader;
    }
    public async Task Handle(TwoFAEnabled @event, CancellationToken cancellationToken)
    {

        var to = @event.User.Email.Address;
        // The address comes from the event's user. A missing template or a failed send is not
        // caught here and propagates to the publisher.
        var body = await _templateLoader.LoadAsync("2FA", "2FAEnabled.html", cancellationToken);
        await _emailSender.SendEmailAsync(to, "Enable Two Factor Authentication (2FA)", body);
    }
}
