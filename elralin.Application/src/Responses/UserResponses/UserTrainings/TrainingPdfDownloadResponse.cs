/*
 * Carries a generated training PDF's bytes and its download file name.
 */
namespace elralin.Application.Responses.UserResponses.UserTrainings;

public class TrainingPdfDownloadResponse
{
    public byte[] PdfBytes { get; set; } = [];
    public string FileName { get; set; } = string.Empty;
}
