/*
 * Describes an agreement sent to a service provider, with every timestamp already formatted as
 * combined, date and time strings and with its attachments listed. Status and upload type are
 * plain strings here.
 */
using elralin.Shared.Enums;

namespace elralin.Application.Responses;

public class GetSpAgreementResponse
{
    public Guid Id { get; set; }
    public string Title { get; set; } = null!;
    public string CategoryName { get; set; } = null!;
    public string AssignedAt { get; set; } = null!;
    public string AssignedAtDate { get; set; } = null!;
    public string AssignedAtTime { get; set; } = null!;
    public string Status { get; set; } = null!;
    public string UploadType { get; set; } = null!;
    public string UploadedAt { get; set; } = null!;
    public string UploadedAtDate { get; set; } = null!;
    public string UploadedAtTime { get; set; } = null!;
    public string LinkUrl { get; set; } = null!;
    public string Body { get; set; } = null!;
    public string? SignedAgreementUrl { get; set; }

    /// <summary>
    /// Starts as an empty list, so an agreement without attachments reads as empty rather than
    /// null.
    /// </summary>
    public List<AgreementAttachmentResponse> Attachments { get; set; } = new();
}

/// <summary>
/// Names one attached file by its URL, file name and extension text.
/// </summary>
public class AgreementAttachmentResponse
{
    public string Url { get; set; } = null!;
    public string FileName { get; set; } = null!;
    public string ExtensionType { get; set; } = null!;
}
