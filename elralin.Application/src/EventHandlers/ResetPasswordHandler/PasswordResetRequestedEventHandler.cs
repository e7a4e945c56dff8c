/*
 * Emails a password reset link when a PasswordResetRequested notification is handled. The
 * ResetPassword group's PasswordResetRequest.html is loaded and its single-brace tokens are
 * filled. {UserName} gets the event user's name, {UserToken} the event's access token, and
 * {frontendUrl} the frontend base URL chosen by environment.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using elralin.Domain.Entities.UserAggregate.Events.ResetPasswordEvents;
using elralin.Domain.Interfaces;
namespace elralin.Application.EventHandlers.ResetPasswordHandler
{
    public class PasswordResetRequestedEventHandler : INotificationHandler<PasswordResetRequested>
    {
        private readonly IEmailSender _emailSender;
        private readonly IEmailTemplateLoader _templateLoader;
        private readonly IHostEnvironment _env;
        private readonly IConfiguration _configuration;

        public PasswordResetRequestedEventHandler(
            IEmailSender emailSender,
            IEmailTemplateLoader templateLoader,
            IHostEnvironment env,
            IConfiguration configuration)
        {

            _emailSender = emailSender;
            _templateLoader = templateLoader;
            _env = env;
            _configuration = configuration;
        }

        public async Task Handle(PasswordResetRequested @event, CancellationToken cancellationToken)
        {
            var to = @event.User.Email.Address;
            // Trimming first keeps a lone first name free of a trailing space. Encoding keeps
            // markup in names from being rendered.
            var userName = WebUtility.HtmlEncode($"{@event.User.FirstName} {@event.User.LastName}".Trim());

            var prodFrontendUrl = _configuration["FrontEnd:URL"];
            var localFrontendUrl = _configuration["FrontEnd:LocalURL"];
            // Development uses FrontEnd:LocalURL, and any other environment uses FrontEnd:URL.
            var frontendUrl = _env.IsDevelopment() ? localFrontendUrl : prodFrontendUrl;

            var body = await _templateLoader.LoadAsync("ResetPassword", "PasswordResetRequest.html", cancellationToken);
            if (body.Contains("{UserName}")){
                body = body.Replace("{UserName}", userName);

            }
            // The access token and the URL are inserted without encoding. Each Replace already
            // covers every occurrence, so each loop body normally runs once.
            while (body.Contains("{UserToken}")){
                body = body.Replace("{UserToken}", @event.Token.Access);

            }
            while (body.Contains("{frontendUrl}")){
                body = body.Replace("{frontendUrl}", frontendUrl);

            }


            await _emailSender.SendEmailAsync(to, "Password Reset Request", body);
        }
    }
}
