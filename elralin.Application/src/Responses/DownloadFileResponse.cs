/*
 * Wraps the single URL a caller uses to fetch a file.
 */
namespace elralin.Application.Responses;

public class DownloadFileResponse
{
    public string Url { get; set; } = null!;
}
