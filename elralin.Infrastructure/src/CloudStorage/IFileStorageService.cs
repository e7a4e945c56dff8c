using Microsoft.AspNetCore.Http;

namespace elralin.Infrastructure.CloudStorage;

/// <summary>
/// The file store. Each call answers with an object holding Status (200 on success, else 404 or
/// 500) and Message; GetFileUrlAsync adds Location, the link to the file.
/// </summary>
public interface IFileStorageService
{
    Task<dynamic> GetFileUrlAsync(string fileName, int timeOutInMinutes = 30);
    Task<dynamic> UploadFileAsync(IFormFile fileContent, string fileName, string? fileContentType = null);
    Task<dynamic> UploadStreamFileAsync(Stream fileStream, string fileName, string? fileContentType = "image/png");
    Task<dynamic> DuplicateFileAsync(string originalFileName, string newFileName);
    Task<dynamic> DeleteFileAsync(string fileName);
    Task<dynamic> UploadBase64FileAsync(string base64File, string fileName);

    /// <summary>
    /// The stored file's bytes.
    /// </summary>
    Task<byte[]> DownloadAsync(string fileName);
}
