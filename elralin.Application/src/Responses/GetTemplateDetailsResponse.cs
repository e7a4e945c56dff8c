/*
 * Details one template for display: its content, category, creator, type and creation time, plus
 * optional sender signature data.
 */
using elralin.Shared.Enums;

namespace elralin.Application.Responses;

public class GetTemplateDetailsResponse
{
    public Guid Id { get; set; }
    public string Title { get; set; } = null!;
    public string Body { get; set; } = null!;
    public string PdfUrl { get; set; } = null!;
    public Guid ServiceProviderCategoryId { get; set; }
    public string CategoryName { get; set; } = null!;
    public string CreatedByName { get; set; } = null!;
    public ServiceProviderUploadTypeEnum Type { get; set; }
    public string CreatedAt { get; set; } = null!;
    public string CreatedAtDate { get; set; } = null!;
    public string CreatedAtTime { get; set; } = null!;
    /// <summary>
    /// The signature fields are all nullable, so a template without a sender signature leaves them
    /// null; the signing time comes as combined, date and time strings.
    /// </summary>
    public string? SignatureUrl { get; set; }
    public string? SenderSignedAt { get; set; }
    public string? SenderSignedAtDate { get; set; }
    public string? SenderSignedAtTime { get; set; }
}
