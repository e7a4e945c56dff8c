// Stand-in for the Google Cloud Storage bucket, which can't be had here: keeps the files in a
// local folder (setting LocalStorage:Folder) and links to them under LocalStorage:BaseUrl, where
// the program serves that folder. The start picks it instead of GoogleCloudStorageService when the
// folder is set.
using System.Dynamic;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace elralin.Infrastructure.CloudStorage;

public class LocalFileStorageService(IConfiguration configuration) : IFileStorageService
{
    private readonly string _folder = Path.GetFullPath(configuration["LocalStorage:Folder"]!);
    private readonly string _baseUrl = (configuration["LocalStorage:BaseUrl"] ?? "").TrimEnd('/');

    public Task<dynamic> GetFileUrlAsync(string fileName, int timeOutInMinutes = 30)
    {
        if (fileName == null)
            return Task.FromResult<dynamic>(Response(404, "Please provide a filename", ""));

        var location = $"{_baseUrl}/{string.Join('/', fileName.Split('/').Select(Uri.EscapeDataString))}";
        return Task.FromResult<dynamic>(Response(200, "File url fetched successfully!", location));
    }

    public async Task<dynamic> UploadFileAsync(IFormFile fileContent, string fileName, string? fileContentType = null)
    {
        await using var stream = File.Create(PathOf(fileName));
        await fileContent.CopyToAsync(stream);
        return Response(200, "File uploaded successfully!");
    }

    public async Task<dynamic> UploadStreamFileAsync(Stream fileStream, string fileName, string? fileContentType = "image/png")
    {
        if (fileStream.CanSeek)
            fileStream.Position = 0;

        await using var stream = File.Create(PathOf(fileName));
        await fileStream.CopyToAsync(stream);
        return Response(200, "File uploaded successfully!");
    }

    public Task<dynamic> DuplicateFileAsync(string originalFileName, string newFileName) =>
        Run(() => File.Copy(PathOf(originalFileName), PathOf(newFileName), overwrite: true), "File duplicated successfully!.");

    public Task<dynamic> DeleteFileAsync(string fileName) =>
        Run(() => File.Delete(PathOf(fileName, mustExist: true)), "File deleted successfully!.");

    public Task<dynamic> UploadBase64FileAsync(string base64File, string fileName) =>
        Run(() => File.WriteAllBytes(PathOf(fileName), Convert.FromBase64String(base64File.Split(",")[1])), "File uploaded successfully!");

    public Task<byte[]> DownloadAsync(string fileName) => File.ReadAllBytesAsync(PathOf(fileName, mustExist: true));

    private string PathOf(string fileName, bool mustExist = false)
    {
        var path = Path.GetFullPath(Path.Combine(_folder, fileName));
        if (!path.StartsWith(_folder + Path.DirectorySeparatorChar))
            throw new ArgumentException($"'{fileName}' is outside the storage folder.");
        if (mustExist && !File.Exists(path))
            throw new FileNotFoundException($"No object named '{fileName}'.");

        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        return path;
    }

    private static Task<dynamic> Run(Action action, string message)
    {
        try
        {
            action();
            return Task.FromResult<dynamic>(Response(200, message));
        }
        catch (Exception ex)
        {
            return Task.FromResult<dynamic>(Response(500, ex.Message));
        }
    }

    private static dynamic Response(int status, string message, string? location = null)
    {
        dynamic response = new ExpandoObject();
        response.Status = status;
        response.Message = message;
        if (location is not null)
            response.Location = location;

        return response;
    }
}
