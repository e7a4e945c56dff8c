namespace elralin.Domain.Interfaces;

using System.Dynamic;
using elralin.Domain.Dtos;

/// <summary>
/// Defines a service for sending emails to users.
/// </summary>
public interface IEmailSender
{
    /// <summary>
    /// Sends an email to the specified recipient.
    /// </summary>
    /// <param name="to">The recipient's email address.</param>
    /// <param name="subject">The subject of the email.</param>
    /// <param name="body">The body of the email.</param>
    /// <returns>A task that completes when the email has been sent.</returns>
    Task<dynamic> SendEmailAsync(string to, string subject, string body);

    /// <summary>
    /// Sends an email with attachments to the specified recipient.
    /// </summary>
    /// <param name="to">The recipient's email address.</param>
    /// <param name="subject">The subject of the email.</param>
    /// <param name="body">The body of the email.</param>
    /// <param name="attachments">List of files to attach to the email.</param>
    /// <param name="replyTo">Optional reply-to address.</param>
    /// <returns>A task that completes when the email has been sent.</returns>
    Task<dynamic> SendEmailWithAttachmentsAsync(string to, string subject, string body, 
        IEnumerable<EmailAttachmentDto> attachments, string? replyTo = null);
}
