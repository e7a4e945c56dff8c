/*
 * Agreement details for a public view, with both parties' names, signature URLs and signing times.
 */
using elralin.Shared.Enums;

namespace elralin.Application.Responses;

public class PublicUserAgreementDetailResponse
{
    public Guid Id { get; set; }
    public ServiceProviderUploadTypeEnum Type { get; set; }
    public string Body { get; set; } = null!;
    public string PdfUrl { get; set; } = null!;
    public AgreementStatusEnum Status { get; set; }

    // Sender details
    public string SenderCompanyName { get; set; } = null!;
    public string SenderName { get; set; } = null!;
    public string? SenderSignatureUrl { get; set; }
    public DateTime? SenderSignedAt { get; set; }

    // Provider details
    public string? ProviderCompanyName { get; set; }
    public string? ProviderName { get; set; }
    public string? ProviderSignatureUrl { get; set; }
    public DateTime? ProviderSignedAt { get; set; }
}
