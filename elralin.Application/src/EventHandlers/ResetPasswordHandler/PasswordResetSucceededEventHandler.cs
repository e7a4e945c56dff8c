/*
 * Confirms a completed password reset by email. The ResetPassword group's
 * PasswordResetSuccess.html gets the encoded full name in {UserName} and the environment-specific
 * frontend base URL in {frontendUrl}. It is then sent to the user's address with a fixed subject.
 * Unlike the reset-request mail, no token is involved.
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
    public class PasswordResetSucceededEventHandler : INotificationHandler<PasswordResetSucceeded>
    {
        private readonly IEmailSender _emailSender;
        private readonly IEmailTemplateLoader _templateLoader;
        private readonly IHostEnvironment _env;
        private readonly IConfiguration _configuration;

        public PasswordResetSucceededEventHandler(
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

        public async Task Handle(PasswordResetSucceeded @event, CancellationToken cancellationToken)
        {
            var to = @event.User.Email.Address;
            // For FirstName "Ann" and an empty LastName, the trimmed name is "Ann". Encoding keeps
            // characters such as < and & from being read as HTML.
            var userName = WebUtility.HtmlEncode($"{@event.User.FirstName} {@event.User.LastName}".Trim());

            var prodFrontendUrl = _configuration["FrontEnd:URL"];
            var localFrontendUrl = _configuration["FrontEnd:LocalURL"];
            // Under Development the link base is FrontEnd:LocalURL, otherwise FrontEnd:URL. A
            // missing key becomes null, and Replace then removes the token.
            var frontendUrl = _env.IsDevelopment() ? localFrontendUrl : prodFrontendUrl;

            var body = await _templateLoader.LoadAsync("ResetPassword", "PasswordResetSuccess.html", cancellationToken);
            // The encoded name is reused for every match. A single pass replaces every "{UserName}"
            // token present in the template.
            if (body.Contains("{UserName}")){
                
                body = body.Replace("{UserName}", userName);
            }
            // One Replace fills every match, so the loop normally exits after its first pass.
            while ( body.Contains("{frontendUrl}")){
                
                body = body.Replace("{frontendUrl}", frontendUrl);
            }


            await _emailSender.SendEmailAsync(to, "Password Reset Successfully!", body);
        }
    }
}
