/*
 * Defines a support-contact request that validates itself by passing itself to
 * ContactSupportRequestValidator through LazyValidator and keeping the outcome in
 * ValidationResult. The validator requires a subject, category, description and email within
 * length limits, and restricts Category and optional Priority to fixed lists. Attachments are
 * limited by count, per-file size and combined size. Sizes are estimated from base64 text length
 * without decoding, after dropping any text up to and including the first comma.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.Support;


public class ContactSupportRequest : BaseRequestWithValidation
{
    public string? Subject { get; set; }
    public string? Category { get; set; }
    public string? Priority { get; set; }
    public string? Description { get; set; }
    public string? ContactEmail { get; set; }

    public List<SupportAttachmentRequest> Attachments { get; set; } = new();

    public string? UserAgent { get; set; }

    public override async Task ValidateAsync()
    {
        // Each call replaces any earlier ValidationResult with the result of a fresh run.
        ValidationResult = await LazyValidator.ValidateAsync<ContactSupportRequestValidator>(this);
    }
}

public class ContactSupportRequestValidator : AbstractValidator<ContactSupportRequest>
{
    private const int MaxAttachmentBytesPerFile = 5 * 1024 * 1024;   // 5 MB per file (decoded bytes)
    private const int MaxAttachmentBytesTotal   = 15 * 1024 * 1024;  // 15 MB combined (decoded bytes)
    private const int MaxAttachmentCount       = 10;

    public ContactSupportRequestValidator()
    {
        RuleFor(x => x.Subject)
            .NotEmpty().WithMessage("Subject is required.")
            .MaximumLength(200).WithMessage("Subject must be 200 characters or fewer.");

        RuleFor(x => x.Category)
            .NotEmpty().WithMessage("Category is required.")
            .Must(c => AllowedCategories.Contains(c))
            .WithMessage($"Invalid category. Allowed: {string.Join(", ", AllowedCategories)}");

        RuleFor(x => x.Priority)
            .Must(p => string.IsNullOrWhiteSpace(p) || AllowedPriorities.Contains(p))
            .WithMessage($"Invalid priority. Allowed: {string.Join(", ", AllowedPriorities)}");

        RuleFor(x => x.Description)
            .NotEmpty().WithMessage("Description is required.")
            .MinimumLength(10).WithMessage("Please give us a little more detail (at least 10 characters).")
            .MaximumLength(5000).WithMessage("Description must be 5000 characters or fewer.");

        RuleFor(x => x.ContactEmail)
            .NotEmpty().WithMessage("Contact email is required.")
            .EmailAddress().WithMessage("Please provide a valid email address.");

        // A null list passes this count check; 11 items fail it.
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

        // Per-file checks alone do not cap the total: four attachments of about 4 MB each pass
        // individually but sum to about 16 MB and fail here.
        RuleFor(x => x.Attachments)
            .Must(TotalAttachmentSizeWithinLimit)
            .WithMessage($"Combined attachment size must be {MaxAttachmentBytesTotal / (1024 * 1024)} MB or smaller.");
    }

    public static readonly string[] AllowedCategories = new[]
    {
        "Bug / Issue",
        "Account / Billing",
        "Document Signing",
        "Integration / API",
        "General Inquiry"
    };

    public static readonly string[] AllowedPriorities = new[]
    {
        "Low",
        "Medium",
        "High"
    };

    private static bool IsValidBase64WithinSize(string? base64)
    {
        if (string.IsNullOrWhiteSpace(base64)) return false;
        // Decoded byte count is ~ base64.Length * 3 / 4 (minus padding). Avoid the actual
        // decode so we don't allocate megabytes inside the validator.
        var stripped = base64.Contains(',') ? base64[(base64.IndexOf(',') + 1)..] : base64;
        // Each 4 base64 characters encode 3 bytes, so "abcd" gives 3. Padding is not subtracted,
        // so the estimate can exceed the true size by up to 2 bytes. With the 5 MB limit of
        // 5,242,880 bytes, up to 6,990,507 characters pass.
        var approxBytes = (long)(stripped.Length * 3.0 / 4.0);
        return approxBytes <= MaxAttachmentBytesPerFile;
    }

    private static bool TotalAttachmentSizeWithinLimit(List<SupportAttachmentRequest>? list)
    {
        // No attachments means nothing to sum, so the rule passes.
        if (list is null || list.Count == 0) return true;
        long total = 0;
        foreach (var a in list)
        {
            // Blank entries are skipped here because the per-item rule already reports them.
            if (string.IsNullOrWhiteSpace(a?.ContentBase64)) continue;
            var stripped = a.ContentBase64!.Contains(',') ? a.ContentBase64[(a.ContentBase64.IndexOf(',') + 1)..] : a.ContentBase64;
            total += (long)(stripped.Length * 3.0 / 4.0);
            // Returns as soon as the running total passes the limit, without reading the remaining
            // items.
            if (total > MaxAttachmentBytesTotal) return false;
        }
        return true;
    }
}
