/*
 * Turns Support Center contact and feature-request submissions into HTML emails with optional
 * attachments and sends them through IEmailSender. Each public method validates the request and
 * returns only the first validation message on failure. It then resolves the recipient from
 * configuration, truncates the subject, builds the body, decodes attachments and sends, passing
 * the request's contact email as the last argument. The signed-in user, when one is found, only
 * adds an account context block to the body, and submissions without one still go out. Any
 * exception while building or sending is logged and turned into a fixed server-error message.
 */
using System.Net;
using System.Text;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Requests.Support;
using elralin.Domain.Dtos;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;

namespace elralin.Application.Services;

/// <summary>
/// Sends Support Center submissions by email with attachments. Recipient is
/// configurable via <c>SupportSettings:RecipientEmail</c>; defaults to the
/// shared support distribution if unset.
/// </summary>
public class SupportService : ISupportService, IAppService
{
    private const string DefaultRecipient = "app-support@helpdesk.example";

    private readonly IEmailSender _emailSender;
    private readonly ICurrentUserProvider _currentUser;
    private readonly DatabaseContext _context;
    private readonly IConfiguration _configuration;
    private readonly ILogger<SupportService> _logger;

    public SupportService(
        IEmailSender emailSender,
        ICurrentUserProvider currentUser,
        DatabaseContext context,
        IConfiguration configuration,
        ILogger<SupportService> logger)
    {
        _emailSender = emailSender;
        _currentUser = currentUser;
        _context = context;
        _configuration = configuration;
        _logger = logger;
    }

    /// <summary>
    /// Only the first validation error is returned; validation runs outside the try block, so an
    /// exception from ValidateAsync is not turned into the server-error result below.
    /// </summary>
    public async Task<ApiResult> SubmitContactSupportAsync(ContactSupportRequest request)
    {
        await request.ValidateAsync();
        if (!request.IsValid)
        {
            var firstError = request.ValidationResult.Errors.First().ErrorMessage;
            return ApiResult.ResponseBadRequest(firstError);
        }

        try
        {
            var user = await GetActiveUserOrNullAsync();
            var recipient = ResolveRecipient();
            var subject = Truncate(request.Subject, 120);
            var body = BuildContactBody(request, user);
            var attachments = MapAttachments(request.Attachments);

            // The contact email goes to the sender as its own argument as well as appearing in the
            // body; on failure the exception is logged but the client only gets the fixed message.
            await _emailSender.SendEmailWithAttachmentsAsync(recipient, subject, body, attachments, request.ContactEmail);
            return ApiResult.ResponseSuccess("Your request has been submitted. Our support team will get back to you shortly.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to send contact support email");
            return ApiResult.ResponseServerError("We couldn't deliver your message. Please try again in a moment.");
        }
    }

    /// <summary>
    /// Follows the same steps as SubmitContactSupportAsync, but the subject comes from Title and
    /// the body adds frequency, problem statement and an optional use case.
    /// </summary>
    public async Task<ApiResult> SubmitFeatureRequestAsync(FeatureRequestRequest request)
    {
        await request.ValidateAsync();
        if (!request.IsValid)
        {
            var firstError = request.ValidationResult.Errors.First().ErrorMessage;
            return ApiResult.ResponseBadRequest(firstError);
        }

        try
        {
            var user = await GetActiveUserOrNullAsync();
            var recipient = ResolveRecipient();
            var subject = Truncate(request.Title, 120);
            var body = BuildFeatureBody(request, user);
            var attachments = MapAttachments(request.Attachments);

            await _emailSender.SendEmailWithAttachmentsAsync(recipient, subject, body, attachments, request.ContactEmail);
            return ApiResult.ResponseSuccess("Thanks! Your feature request has been submitted.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to send feature request email");
            return ApiResult.ResponseServerError("We couldn't deliver your request. Please try again in a moment.");
        }
    }

    /// <summary>
    /// A configured value wins when non-empty; a whitespace-only value is not empty, so it is
    /// returned as is.
    /// </summary>
    private string ResolveRecipient()
    {
        var configured = _configuration["SupportSettings:RecipientEmail"];
        return string.IsNullOrEmpty(configured) ? DefaultRecipient : configured;
    }

    /// <summary>
    /// Null covers both a missing current-user info and an id with no Users row, so anonymous and
    /// stale sessions are handled alike.
    /// </summary>
    private async Task<User?> GetActiveUserOrNullAsync()
    {
        var info = _currentUser.GetCurrentUser();
        if (info == null) return null;
        return await _context.Users.FirstOrDefaultAsync(u => u.Id == info.Id);
    }

    /// <summary>
    /// Lazy iterator: nothing is decoded until the email sender enumerates the sequence, and each
    /// enumeration decodes again; a null list yields nothing and blank entries are skipped.
    /// </summary>
    private static IEnumerable<EmailAttachmentDto> MapAttachments(List<SupportAttachmentRequest>? source)
    {
        if (source == null) yield break;
        foreach (var a in source)
        {
            if (string.IsNullOrWhiteSpace(a?.ContentBase64)) continue;
            // Strip the optional "data:<mime>;base64," prefix if the client included it.
            var raw = a.ContentBase64!;
            // Everything up to and including the first comma is dropped, e.g. "abc,XYZ" gives
            // "XYZ"; a value with no comma is decoded whole.
            var commaIdx = raw.Contains(',') ? raw.IndexOf(',') + 1 : 0;
            var payload = raw.Substring(commaIdx);

            byte[] bytes;
            // Invalid base64 drops only that one file, while the remaining attachments and the
            // email itself still go out.
            try { bytes = Convert.FromBase64String(payload); }
            catch { continue; } // skip corrupted attachment instead of failing the whole request

            // A missing MIME type falls back to the generic binary type; FileName is passed
            // through as given.
            var mime = string.IsNullOrWhiteSpace(a.MimeType) ? "application/octet-stream" : a.MimeType!;
            yield return new EmailAttachmentDto(a.FileName, bytes, mime);
        }
    }

    /// <summary>
    /// Builds a complete HTML document with inline styles; every request value passes through Row
    /// or SectionBlock, both of which HTML-encode it.
    /// </summary>
    private static string BuildContactBody(ContactSupportRequest req, User? user)
    {
        var sb = new StringBuilder();
        sb.Append("<!DOCTYPE html><html><body style=\"font-family: Arial, sans-serif; color:#111827;\">");
        sb.Append("<h2 style=\"color:#027373; margin:0 0 12px;\">New Support Request</h2>");
        sb.Append(Row("Subject", req.Subject));
        sb.Append(Row("Category", req.Category));
        sb.Append(Row("Priority", string.IsNullOrWhiteSpace(req.Priority) ? "—" : req.Priority!));
        sb.Append(Row("Contact Email", req.ContactEmail));
        sb.Append(SectionBlock("Description", req.Description));
        sb.Append("<hr style=\"margin:16px 0;border:none;border-top:1px solid #E5E7EB;\">");
        sb.Append(BuildContextBlock(user, req.UserAgent));
        sb.Append("</body></html>");
        return sb.ToString();
    }

    /// <summary>
    /// Use Case is left out entirely when blank, whereas Description and Problem Statement always
    /// render and show a dash when empty.
    /// </summary>
    private static string BuildFeatureBody(FeatureRequestRequest req, User? user)
    {
        var sb = new StringBuilder();
        sb.Append("<!DOCTYPE html><html><body style=\"font-family: Arial, sans-serif; color:#111827;\">");
        sb.Append("<h2 style=\"color:#027373; margin:0 0 12px;\">New Feature Request</h2>");
        sb.Append(Row("Title", req.Title));
        sb.Append(Row("Priority", string.IsNullOrWhiteSpace(req.Priority) ? "—" : req.Priority!));
        sb.Append(Row("Frequency", string.IsNullOrWhiteSpace(req.Frequency) ? "—" : req.Frequency!));
        sb.Append(Row("Contact Email", req.ContactEmail));
        sb.Append(SectionBlock("Description", req.Description));
        sb.Append(SectionBlock("Problem Statement", req.ProblemStatement));
        if (!string.IsNullOrWhiteSpace(req.UseCase)) sb.Append(SectionBlock("Use Case / Benefit", req.UseCase!));
        sb.Append("<hr style=\"margin:16px 0;border:none;border-top:1px solid #E5E7EB;\">");
        sb.Append(BuildContextBlock(user, req.UserAgent));
        sb.Append("</body></html>");
        return sb.ToString();
    }

    /// <summary>
    /// User rows appear only for a resolved user and the device row only when a user agent was
    /// sent; the timestamp row is always added, taken from the server clock at build time in the
    /// sortable "u" format.
    /// </summary>
    private static string BuildContextBlock(User? user, string? userAgent)
    {
        var sb = new StringBuilder();
        sb.Append("<h3 style=\"color:#6B7280; font-size:13px; text-transform:uppercase; letter-spacing:.04em; margin:0 0 8px;\">Context</h3>");
        if (user != null)
        {
            // Trimming drops the stray space when one name part is empty, e.g. FirstName "X" with
            // an empty LastName gives "X" instead of "X ".
            sb.Append(Row("User", $"{user.FirstName} {user.LastName}".Trim()));
            sb.Append(Row("User ID", user.Id.ToString()));
            // A null Email gives a null value, which Row renders as a dash.
            sb.Append(Row("Account Email", user.Email?.Address));
        }
        if (!string.IsNullOrWhiteSpace(userAgent))
        {
            sb.Append(Row("Browser / Device", userAgent!));
        }
        sb.Append(Row("Submitted (UTC)", DateTime.UtcNow.ToString("u")));
        return sb.ToString();
    }

    /// <summary>
    /// Null or whitespace values render as an em dash; label and value are both HTML-encoded, so
    /// input such as "&lt;b&gt;" shows as literal text.
    /// </summary>
    private static string Row(string label, string? value)
    {
        var safe = string.IsNullOrWhiteSpace(value) ? "—" : WebUtility.HtmlEncode(value);
        return $"<p style=\"margin:4px 0;font-size:14px;\"><strong style=\"color:#374151;\">{WebUtility.HtmlEncode(label)}:</strong> <span style=\"color:#111827;\">{safe}</span></p>";
    }

    private static string SectionBlock(string label, string value)
    {
        // Encoding happens before the newline replacement, so the inserted br tags stay markup,
        // e.g. "a<b\nc" becomes "a&lt;b<br>c"; carriage returns are left in place.
        var safe = string.IsNullOrWhiteSpace(value) ? "—" : WebUtility.HtmlEncode(value).Replace("\n", "<br>");
        return $"<div style=\"margin:12px 0;\">" +
               $"<p style=\"margin:0 0 4px;font-size:13px;color:#6B7280;text-transform:uppercase;letter-spacing:.04em;\">{WebUtility.HtmlEncode(label)}</p>" +
               $"<div style=\"font-size:14px;line-height:1.5;color:#111827;background:#F9FAFB;border:1px solid #E5E7EB;border-radius:6px;padding:10px;\">{safe}</div>" +
               $"</div>";
    }

    /// <summary>
    /// Null becomes an empty string; a longer value keeps max-1 characters plus an ellipsis, so the
    /// result is exactly max long, e.g. a 150-character subject with max 120 becomes 119 characters
    /// plus "…".
    /// </summary>
    private static string Truncate(string? value, int max)
    {
        if (string.IsNullOrEmpty(value)) return value ?? string.Empty;
        return value.Length <= max ? value : value.Substring(0, max - 1) + "…";
    }
}
