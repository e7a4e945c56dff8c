/*
 * Wraps the URL where a training certificate file can be fetched.
 */
namespace elralin.Application.Responses.UserResponses.UserTrainings;
public class TrainingCertificateDownloadResponse
{
    public string FileUrl { get; set; } = null!;
}
