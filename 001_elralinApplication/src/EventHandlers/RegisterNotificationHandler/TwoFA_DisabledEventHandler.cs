using MediatR;
using elralin.Domain.Entities.UserAggregate.Events.TwoFA_Events;
using elralin.Domain.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace elralin.Application.EventHandlers.RegisterNotificationHandler;

/// <summary>
/// This handler subscribes to TwoFAEnabled even though its template and subject describe disabling
/// 2FA. Every TwoFAEnabled event therefore runs both this and TwoFA_EnableEventHandler.
/// </summary>
public class TwoFA_DisabledEventHandler : INotificationHandler<TwoFAEnabled>
{

    private readonly IEmailSender _emailSender;
    private readonly IEmailTemplateLoader _templateLoader;

    public TwoFA_DisabledEventHandler(IEmailSender emailSender, IEmailTemplateLoader templateLoader)
    {
        _emailSender = emailSender;
        _templateLoader = templateLoader;
    }
    public async Task Handle(TwoFAEnabled @event, CancellationToken cancellationToken)
    {

        var to = @event.User.Email.Address;
        // Sends the 2FADisabled template unchanged, with no placeholders filled. Load or send
        // failures propagate.
        var body = await _templateLoader.LoadAsync("2FA", "2FADisabled.html", cancellationToken);
        await _emailSender.SendEmailAsync(to, "Disable Two Factor Authentication (2FA)", body);
    }
}
