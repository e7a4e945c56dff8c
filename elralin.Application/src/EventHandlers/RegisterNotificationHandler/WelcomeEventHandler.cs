/*
 * Runs when a user registers. It attaches default display settings to the user (the Asia/Karachi
 * timezone, a month-abbreviation date format and a 12-hour time format with an AM/PM designator)
 * and sends the WelcomeOnBoard template unchanged to the user's address.
 */
using System;

namespace elralin.Application.EventHandlers.RegisterNotificationHandler;

using System.Threading;
using System.Threading.Tasks;
using Domain.Entities.UserAggregate.Events.RegisterAccountEvents;
using MediatR;
using Shared.Enums.User;
using Domain.Interfaces;

public class WelcomeEventHandler : INotificationHandler<UserRegistered>
{
    private readonly IEmailSender _emailSender;
    private readonly IEmailTemplateLoader _templateLoader;
    
    public WelcomeEventHandler(IEmailSender emailSender, IEmailTemplateLoader templateLoader)
    {
        _emailSender = emailSender;
        _templateLoader = templateLoader;
    }
    public async Task Handle(UserRegistered @event, CancellationToken cancellationToken)
    {
        var userEmail = @event.User.Email.Address;
        
        // setting default values
        var setting = new Domain.Entities.UserAggregate.Setting()
        {
            Timezone = "Asia/Karachi",
            DateFormat = "MMM dd, yyyy",
            TimeFormat = "hh:mm tt"
        };
        
        // This replaces any Setting already on the event's user object, and it happens before the
        // email is sent, so the defaults are in place even if sending throws.
        @event.User.Setting = setting;
        
        // No placeholders are substituted, so the template must be complete as stored.
        var templateContent = await _templateLoader.LoadAsync("Register", "WelcomeOnBoard.html", cancellationToken);
        await _emailSender.SendEmailAsync(userEmail, "Welcome On Board", templateContent);
    }
}
