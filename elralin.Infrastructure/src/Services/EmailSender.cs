/*
 * Builds a FluentEmail message, attaches files, sends it, and reports the outcome as a dynamic
 * object. A failed send is logged and returned, not thrown.
 */
using System.Dynamic;
using FluentEmail.Core;
using FluentEmail.Core.Models;
using Microsoft.Extensions.Logging;
using elralin.Domain.Dtos;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;

namespace elralin.Infrastructure.Services;

/// <summary>
/// Sends HTML mail through FluentEmail's configured sender. The answer holds StatusCode (200 when
/// sent, else 500) and Message.
/// </summary>
public sealed class EmailSender(IFluentEmailFactory emailFactory, ILogger<EmailSender> logger) : IEmailSender, IAppService
{
    /// <summary>
    /// A plain send is an attachment send with an empty list and no reply-to.
    /// </summary>
    public Task<dynamic> SendEmailAsync(string to, string subject, string body) =>
        SendEmailWithAttachmentsAsync(to, subject, body, []);

    public async Task<dynamic> SendEmailWithAttachmentsAsync(string to, string subject, string body,
        IEnumerable<EmailAttachmentDto> attachments, string? replyTo = null)
    {
        // The body is always sent as HTML.
        var email = emailFactory.Create().To(to).Subject(subject).Body(body, isHtml: true);
        if (replyTo is not null)
            email.ReplyTo(replyTo);

        foreach (var attachment in attachments)
        {
            // Each attachment's bytes are wrapped in a MemoryStream, with the name and MIME type
            // taken from the DTO.
            email.Attach(new Attachment
            {
                Filename = attachment.FileName,
                Data = new MemoryStream(attachment.Content),
                ContentType = attachment.MimeType
            });
        }

        var result = await email.SendAsync();
        if (!result.Successful)
            logger.LogError("Mail to {To} failed: {Errors}", to, string.Join("; ", result.ErrorMessages));

        // An ExpandoObject, so callers read StatusCode and Message dynamically.
        dynamic response = new ExpandoObject();
        response.StatusCode = result.Successful ? 200 : 500;
        // On failure the message is every error joined with "; ".
        response.Message = result.Successful ? "Email sent successfully." : string.Join("; ", result.ErrorMessages);
        return response;
    }
}
