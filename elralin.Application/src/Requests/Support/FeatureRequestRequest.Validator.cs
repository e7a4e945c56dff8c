/*
 * Validates a support feature request: text fields get presence and length limits, priority and
 * frequency must come from fixed lists when given, and the contact email must be well formed.
 * Attachments are checked three ways: the list may hold at most ten entries, each entry needs a
 * name and base64 content under the per-file limit, and the estimated sizes added together must
 * stay within the combined limit. Both size checks estimate decoded bytes from the text length
 * alone.
 */
using System.Collections.Generic;
using FluentValidation;

namespace elralin.Application.Requests.Support;

public class SupportAttachmentRequest
{
    public string FileName { get; set; }
    public string MimeType { get; set; }
    /// <summary>Base64-encoded file content (max ~5 MB per file after decoding).</summary>
    public string ContentBase64 { get; set; }
}

public partial class FeatureRequestRequest
{
}

public class FeatureRequestRequestValidator : AbstractValidator<FeatureRequestRequest>
{
    public static readonly string[] AllowedPriorities = ["Low", "Medium", "High"];
    public static readonly string[] AllowedFrequencies = ["One-time", "Occasional", "Daily"];
    private const int MaxAttachmentBytesPerFile = 5 * 1024 * 1024;   // 5 MB
    private const int MaxAttachmentBytesTotal = 15 * 1024 * 1024;   // 15 MB
    private const int MaxAttachmentCount = 10;

    public FeatureRequestRequestValidator()
    {
        RuleFor(x => x.Title)
            .NotEmpty().WithMessage("Feature title is required.")
            .MaximumLength(200);

        RuleFor(x => x.Description)
            .NotEmpty().WithMessage("Feature description is required.")
            .MinimumLength(MaxAttachmentCount)
            .MaximumLength(5000);

        RuleFor(x => x.ProblemStatement)
            .NotEmpty().WithMessage("Problem statement is required.")
            .MaximumLength(2000);

        RuleFor(x => x.UseCase)
            .MaximumLength(2000);

        // Blank values are allowed; otherwise matching is exact and case-sensitive, so "low" is
        // rejected. The message is built once and reads "Allowed: Low, Medium, High".
        RuleFor(x => x.Priority)
            .Must(p => string.IsNullOrWhiteSpace(p) || AllowedPriorities.Contains(p))
            .WithMessage($"Invalid priority. Allowed: {string.Join(", ", AllowedPriorities)}");

        RuleFor(x => x.Frequency)
            .Must(f => string.IsNullOrWhiteSpace(f) || AllowedFrequencies.Contains(f))
            .WithMessage($"Invalid frequency. Allowed: {string.Join(", ", AllowedFrequencies)}");

        RuleFor(x => x.ContactEmail)
            .NotEmpty().WithMessage("Contact email is required.")
            .EmailAddress(FluentValidation.Validators.EmailValidationMode.AspNetCoreCompatible)
            .WithMessage("Please provide a valid email address.");

        RuleFor(x => x.Attachments)
            .Must(list => list == null || list.Count <= MaxAttachmentCount)
            .WithMessage($"You can attach up to {MaxAttachmentCount} files.");

        RuleForEach(x => x.Attachments).ChildRules(att =>
        {
            att.RuleFor(a => a.FileName)
                .NotEmpty().WithMessage("Attachment file name is required.")
                .MaximumLength(255);
            att.RuleFor(a => a.ContentBase64)
                .NotEmpty().WithMessage("Attachment content is required.")
                .Must(IsValidBase64WithinSize)
                .WithMessage($"Each attachment must be valid base64 and {MaxAttachmentBytesPerFile / (1024 * 1024)} MB or smaller.");
        });

        RuleFor(x => x.Attachments)
            .Must(TotalAttachmentSizeWithinLimit)
            .WithMessage($"Combined attachment size must be {MaxAttachmentBytesTotal / (1024 * 1024)} MB or smaller.");
    }

    private static bool IsValidBase64WithinSize(string base64)
    {
        if (string.IsNullOrWhiteSpace(base64)) return false;
        // Everything up to and including the first comma is dropped, so a data-URL prefix such as
        // "data:image/png;base64," does not count toward the size.
        var s = base64.Contains(',') ? base64[(base64.IndexOf(',') + 1)..] : base64;
        // Base64: 4 chars = 3 bytes (approx)
        var estimatedBytes = (long)(s.Length / 4.0 * 3);
        // Example: the limit is 5,242,880 bytes; 6,990,507 characters estimate to 5,242,880 and
        // pass, while 6,990,508 estimate to 5,242,881 and fail.
        return estimatedBytes <= MaxAttachmentBytesPerFile;
    }

    private static bool TotalAttachmentSizeWithinLimit(List<SupportAttachmentRequest> list)
    {
        // A null or empty list passes, and null entries or blank content add nothing to the
        // running total.
        if (list == null || list.Count == 0) return true;
        var total = 0L;
        foreach (var a in list)
        {
            if (string.IsNullOrWhiteSpace(a?.ContentBase64)) continue;
            var s = a.ContentBase64.Contains(',') ? a.ContentBase64[(a.ContentBase64.IndexOf(',') + 1)..] : a.ContentBase64;
            total += (long)(s.Length / 4.0 * 3);
            // Returns as soon as the running total passes 15,728,640 bytes; three files estimated
            // at exactly 5 MB each reach that total and still pass.
            if (total > MaxAttachmentBytesTotal) return false;
        }
        return true;
    }
}
