/*
 * Describes one agreement for display, pairing its content and status with the sender's and the
 * provider's names, signatures and signing times.
 */
using elralin.Shared.Enums;

namespace elralin.Application.Responses;

public class GetAgreementDetailsResponse
{
    public Guid Id { get; set; }
    public string Title { get; set; } = null!;
    public string Body { get; set; } = null!;
    public string PdfUrl { get; set; } = null!;
    public ServiceProviderUploadTypeEnum UploadType { get; set; }

    public AgreementStatusEnum Status { get; set; }

    // Sender details
    public string SenderCompanyName { get; set; } = null!;
    public string SenderName { get; set; } = null!;
    public DateTime? SenderSignedAt { get; set; }
    public string? SenderSignature { get; set; }

    // Provider details
    public string? ProviderCompanyName { get; set; }
    public string? ProviderName { get; set; }
    public DateTime? ProviderSignedAt { get; set; }
    public string? ProviderSignature { get; set; }
}
