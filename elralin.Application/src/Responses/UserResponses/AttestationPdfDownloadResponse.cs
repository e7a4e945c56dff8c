/*
 * Carries a generated attestation PDF's bytes and its download file name.
 */
namespace elralin.Application.Responses.UserResponses;

public class AttestationPdfDownloadResponse
{
    public byte[] PdfBytes { get; set; } = [];
    public string FileName { get; set; } = string.Empty;
}
