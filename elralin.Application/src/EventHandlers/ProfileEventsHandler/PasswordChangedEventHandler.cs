/*
 * Mails a password-change confirmation whenever MediatR publishes PasswordChanged: the injected
 * template loader reads the Profile template, and the injected sender delivers it to the user's
 * e-mail address.
 */
using MediatR;
using elralin.Domain.Entities.UserAggregate.Events.ProfileEvents;
using elralin.Domain.Interfaces;
using elralin.Shared.Enums;
using System.Threading;
using System.Threading.Tasks;

namespace elralin.Application.EventHandlers.ProfileEventsHandler
{
    /// <summary>
    /// Handles PasswordChanged by sending the fixed PasswordChanged.html template as is. No
    /// placeholders are filled, and load or send errors propagate.
    /// </summary>
    public class PasswordChangedEventHandler : INotificationHandler<PasswordChanged>
    {
        private readonly IEmailSender _emailSender;
private readonly IEmailTemplateLoader _templateLoader;

        public PasswordChangedEventHandler(IEmailSender emailSender, IEmailTemplateLoader templateLoader)
        {
            _emailSender = emailSender;
            _templateLoader = templateLoader;
        }

        public async Task Handle(PasswordChanged @event, CancellationToken cancellationToken)
        {
            var to = @event.User.Email.Address;

            // The load finishes before the send starts, so a template failure means no e-mail goes
            // out. The cancellation token reaches only the load, not the send.
            var body = await _templateLoader.LoadAsync("Profile", "PasswordChanged.html", cancellationToken);
            await _emailSender.SendEmailAsync(to, "Password Changed", body);
        }
    }
}
