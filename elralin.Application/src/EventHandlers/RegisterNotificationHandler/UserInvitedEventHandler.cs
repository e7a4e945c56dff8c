/*
 * Sends the invitation email when a user is invited. It loads the UserInvited template and
 * substitutes the invitation token, the invitee's name, the front-end base URL, the inviting
 * parent's name, and the invitee's first role and first department. The finished email is sent to
 * the invitee's address. Afterwards the handler sets the user's status from the send result, so
 * handling the event changes the event's user object as a side effect.
 */
namespace elralin.Application.EventHandlers.RegisterNotificationHandler;

using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Domain.Entities.UserAggregate.Events.RegisterAccountEvents;
using MediatR;
using Shared.Enums.User;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Domain.Interfaces;

public class UserInvitedEventHandler : INotificationHandler<UserInvited>
{
    private readonly IEmailSender _emailSender;
    private readonly IEmailTemplateLoader _templateLoader;
    private readonly IHostEnvironment _env;
    private readonly IConfiguration _configuration;

    public UserInvitedEventHandler(IEmailSender emailSender, IEmailTemplateLoader templateLoader, IHostEnvironment env, IConfiguration configuration)
    {
        _emailSender = emailSender;
        _templateLoader = templateLoader;
        _env = env;
        _configuration = configuration;
    }

    public async Task Handle(UserInvited @event, CancellationToken cancellationToken)
    {
        var to = @event.User.Email.Address;
        // Sender name from parent user if available
        var senderName = ((@event.User.Parent?.FirstName + " " + @event.User.Parent?.LastName)?.Trim());

        // Receiver name from target user
        var receiverName = (@event.User.FirstName + " " + @event.User.LastName).Trim();

        // Only the first role and the first department are shown; UserDepartments is null-checked
        // before its first entry is taken.
        var userRole = @event.User.UserRoles.FirstOrDefault()?.Role?.Name;

        var userDepartment = @event.User.UserDepartments?.FirstOrDefault()?.Department?.Name;

        var frontendUrlProd = _configuration["FrontEnd:URL"];
        var frontendUrlDev = _configuration["FrontEnd:LocalURL"];
        // Development uses FrontEnd:LocalURL and every other environment uses FrontEnd:URL.
        var frontendUrl = _env.IsDevelopment() ? frontendUrlDev : frontendUrlProd;

        var templateContent = await _templateLoader.LoadAsync("Register", "UserInvited.html", cancellationToken);
        while (templateContent.Contains("{InvitationToken}"))
        {
            // The access token is inserted without HTML encoding, while the names, role and
            // department below are encoded.
            templateContent = templateContent.Replace("{InvitationToken}", @event.Token.Access);
        }
        // A single Replace still substitutes every occurrence, so the if-form covers templates
        // with repeated placeholders just as the while-form does.
        if (templateContent.Contains("{UserName}"))
        {
            templateContent = templateContent.Replace("{UserName}", WebUtility.HtmlEncode(receiverName));
        }
        while (templateContent.Contains("{frontendUrl}"))
        {
            templateContent = templateContent.Replace("{frontendUrl}", frontendUrl);
        }
        if (templateContent.Contains("{senderName}"))
        {
            templateContent = templateContent.Replace("{senderName}", WebUtility.HtmlEncode(senderName));
        }
        while (templateContent.Contains("{roleName}"))
        {
            templateContent = templateContent.Replace("{roleName}", WebUtility.HtmlEncode(userRole));
        }
        while (templateContent.Contains("{userDepartment}"))
        {
            templateContent = templateContent.Replace("{userDepartment}", WebUtility.HtmlEncode(userDepartment));
        }
        var response = await _emailSender.SendEmailAsync(to, "You have been invited to join JalreRen", templateContent);
        // Only status code 200 marks the user Active; any other code, such as 202 or 500, leaves
        // the user Uninvited.
        @event.User.Status = response.StatusCode == 200 ? UserStatus.Active : UserStatus.Uninvited;
    }
}
