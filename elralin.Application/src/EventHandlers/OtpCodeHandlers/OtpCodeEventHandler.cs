/*
 * Emails a one-time code when an OtpSent notification is handled. The OTP type chooses the
 * template and the subject. The code is written into every {{optCode}} placeholder, and the mail
 * goes to the address carried on the event, not one read from a user entity.
 */
using MediatR;
using elralin.Application.Interfaces;
using elralin.Domain.Entities.Common.Events;
using elralin.Domain.Interfaces;
using elralin.Shared.Enums;
using System.Threading;
using System.Threading.Tasks;
namespace elralin.Application.EventHandlers.OtpCodeHandlers
{
    public class OtpCodeEventHandler : INotificationHandler<OtpSent>
    {

        private readonly IEmailSender _emailSender;
        private readonly IEmailTemplateLoader _templateLoader;

        public OtpCodeEventHandler(IEmailSender emailSender, IEmailTemplateLoader templateLoader)
        {
            _emailSender = emailSender;
            _templateLoader = templateLoader;
        }

        public async Task Handle(OtpSent @event, CancellationToken cancellationToken)
        {
            var otpCode = @event.Otp.Code;

            string body;
            string subject;

            // Only TwoFactorAuth has its own template. The other types share
            // ChangePasswordOtp.html and differ only in subject.
            switch (@event.Otp.Type)
            {
                case OtpType.TwoFactorAuth:
                    body = await _templateLoader.LoadAsync("Otp", "MfaOtp.html", cancellationToken);
                    subject = "MFA Verification Code";
                    break;
                case OtpType.PasswordReset:
                    body = await _templateLoader.LoadAsync("Otp", "ChangePasswordOtp.html", cancellationToken);
                    subject = "OTP CODE FOR RESET";
                    break;
                // EmailVerification and any OtpType value not listed both end up here and get the
                // "OTP Verification Code" subject.
                case OtpType.EmailVerification:
                default:
                    body = await _templateLoader.LoadAsync("Otp", "ChangePasswordOtp.html", cancellationToken);
                    subject = "OTP Verification Code";
                    break;
            }

            // Replace substitutes every occurrence at once, so the loop body normally runs a
            // single time. The code is inserted without HTML encoding.
            while (body.Contains("{{optCode}}")){
                body = body.Replace("{{optCode}}", otpCode);

            }

            await _emailSender.SendEmailAsync(@event.EmailAddress, subject, body);
        }

    }
}
