/*
 * Describes one HIPAA documentation entry of a service provider, with its source, summary, status
 * and attachments. Each date appears three times as strings: combined, date part and time part.
 */
namespace elralin.Application.Responses;

public class HipaaDocumentationResponse
{
    public Guid Id { get; set; }
    public string DocumentType { get; set; } = null!;
    public string SourceType { get; set; } = null!;
    public string? UrlLink { get; set; }
    public string? TextNote { get; set; }
    public string Summary { get; set; } = null!;
    public string EffectiveDate { get; set; } = null!;
    public string EffectiveDateDate { get; set; } = null!;
    public string EffectiveDateTime { get; set; } = null!;
    /// <summary>
    /// The review date and its two parts are nullable together, unlike the effective date, so an
    /// entry may have no next review set.
    /// </summary>
    public string? NextReviewDate { get; set; }
    public string? NextReviewDateDate { get; set; }
    public string? NextReviewDateTime { get; set; }
    public string? InternalNotes { get; set; }
    public string Status { get; set; } = null!;
    public Guid ServiceProviderId { get; set; }
    public string CreatedAt { get; set; } = null!;
    public string CreatedAtDate { get; set; } = null!;
    public string CreatedAtTime { get; set; } = null!;
    public string CreatedByName { get; set; } = null!;
    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    public List<HipaaDocumentationAttachmentResponse> Attachments { get; set; } = new();
}

public class HipaaDocumentationAttachmentResponse
{
    public string Url { get; set; } = null!;
    public string FileName { get; set; } = null!;
    public string ExtensionType { get; set; } = null!;
}
