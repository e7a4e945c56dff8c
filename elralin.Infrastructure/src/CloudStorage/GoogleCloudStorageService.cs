/*
 * Wraps a Google Cloud Storage bucket behind IFileStorageService so callers can upload, copy,
 * delete, download and get time-limited signed links for objects. The constructor loads a
 * service-account credential from a JSON file in the "Configuration" folder beside the executing
 * assembly and reads the bucket name from configuration. Every operation then uses that shared
 * credential and bucket name. Every operation except the signed-link one opens its own storage
 * client and disposes it when done. Except DownloadAsync, each operation returns a dynamic object
 * with Status (200 or 500, or 404 for a null file name) and Message instead of throwing, so
 * callers must check Status.
 */
using Google.Apis.Auth.OAuth2;
using Google.Cloud.Storage.V1;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MimeTypes.Core;
using System.Dynamic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace elralin.Infrastructure.CloudStorage;

public class GoogleCloudStorageService : IFileStorageService
{


    #region Constants

    //C# code to get the folder of the current executing assembly
    private static readonly string RootFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

    //C# code to combine variable RootFolderPath and static folder (or a path) (referring to the folder "Configuration" where my credentials json file is located)
    private static readonly string FolderPath = Path.Combine(RootFolderPath, "Configuration");

    private const string ConfigurationFolderName = "Configuration";

    #endregion

    #region Dependencies Injection


    private readonly ILogger<GoogleCloudStorageService> _logger;

    #endregion



    #region Local Variable


    /// <summary>
    /// Loaded once in the constructor and shared by every method; it is both the identity for
    /// storage clients and the signing key for URLs.
    /// </summary>
    private readonly GoogleCredential _googleCredential;

    /// <summary>
    /// Read once from "BucketSettings:BucketName"; if the key is absent the configuration indexer
    /// yields null, and each later call to the bucket fails at that point rather than here.
    /// </summary>
    private readonly string _bucketName;

    #endregion

    #region Constructor

    public GoogleCloudStorageService(
        ILogger<GoogleCloudStorageService> logger,
        IConfiguration configuration
        )
    {
        _logger = logger;

        // All objects handled by this service live in this single bucket; copies use it as both
        // source and destination.
        _bucketName = configuration["BucketSettings:BucketName"];


        // C# code to combines the path string of the current executing folder and the "Configuration" folder name 
        string googleAuthFilePath = Path.Combine(FolderPath, "service-account-credentials.json");

        try
        {
            //C# code that put the google service account credential coming from the file that contain service account credentials
            _googleCredential = GoogleCredential.FromFile(googleAuthFilePath);


        }
        catch (Exception ex)
        {
            // Only the exception message is logged, so the file path tried is not recorded here.
            _logger.LogError("Error while configuring google cloud storage: (Inside constructor): " + ex.Message);
            // Rethrowing lets construction fail, so the service cannot exist without a credential.
            throw;
        }


    }

    #endregion

    #region Support Methods


    [Obsolete("Obsolete")]
    public async Task<dynamic> GetFileUrlAsync(string fileName, int timeOutInMinutes = 30)
    {
        // Status, Message and Location are added at run time, so callers read them by name without
        // compile-time checking.
        dynamic response = new ExpandoObject();

        try
        {
            // Only null is rejected here; an empty name goes on to signing.
            if (fileName == null)
            {
                response.Status = 404;
                response.Message = "Please provide a filename";
                response.Location = "";

                return response;
            }

            // Signing needs the credential's service-account form, which holds the private key
            // used for the signature.
            var urlSigner = UrlSigner.FromCredential((_googleCredential.UnderlyingCredential as ServiceAccountCredential)!);

            // The link expires timeOutInMinutes after signing, so with the default of 30 a URL
            // signed now stops working half an hour later.
            var url = await urlSigner.SignAsync(_bucketName, fileName, TimeSpan.FromMinutes(timeOutInMinutes));

            response.Status = 200;
            response.Message = "File url fetched successfully!";
            response.Location = url;

            return response;

        }
        catch (Exception ex)
        {
             // The inner exception's message is preferred when there is one, since it usually
             // carries the underlying cause; the same message goes back to the caller.
             _logger.LogError("Google Cloud Storage -> (File Read Error): " + (ex.InnerException?.Message ?? ex.Message));

            response.Status = 500;
            // On failure no Location is set, so a caller reading it must check Status first.
            response.Message = ex.InnerException?.Message ?? ex.Message;

            return response;
        }
    }

    #endregion

    #region Upload image and multipart files methods

    public async Task<dynamic> UploadFileAsync(IFormFile fileContent, string fileName, string? fileContentType = null)
    {
        dynamic response = new ExpandoObject();

        try
        {
            // Copy the IFormFile into a memory stream
            using (var memoryStream = new MemoryStream())
            {
                // The whole upload is buffered in memory before sending, so large files cost their
                // full size in RAM.
                await fileContent.CopyToAsync(memoryStream);

                // Copying leaves the position at the end; without this rewind the upload would
                // read zero bytes.
                memoryStream.Position = 0;

                // Instantiate a storage client. (google cloud storage client)
                using (var storageClient = await StorageClient.CreateAsync(_googleCredential))
                {
                    // Pass the memory stream to Cloud Storage
                    if (fileContentType is not null)
                    {
                        // An explicit content type wins over the one that came with the form file.
                        await storageClient.UploadObjectAsync(_bucketName, fileName, fileContentType, memoryStream);
                    }
                    else
                    {
                        // Falls back to the content type the client declared for the uploaded form
                        // file.
                        await storageClient.UploadObjectAsync(_bucketName, fileName, fileContent.ContentType, memoryStream);

                    }

                    response.Status = 200;
                    response.Message = "File uploaded successfully!";

                    return response;
                }


            }



        }
        catch (Exception ex)
        {
            _logger.LogError("Google Cloud Storage -> (Upload File Error): " + (ex.InnerException?.Message ?? ex.Message));

            response.Status = 500;
            response.Message = ex.InnerException?.Message ?? ex.Message;

            return response;
        }

    }

    /// <summary>
    /// Callers that omit the content type get "image/png"; passing null explicitly sends null
    /// instead.
    /// </summary>
    public async Task<dynamic> UploadStreamFileAsync(Stream fileStream, string fileName, string? fileContentType = "image/png")
    {
        dynamic response = new ExpandoObject();

        try
        {
            using var storageClient = await StorageClient.CreateAsync(_googleCredential);

            // A seekable stream is rewound so data already read is still uploaded; a non-seekable
            // stream is sent from wherever it currently stands.
            if (fileStream.CanSeek)
                fileStream.Position = 0;

            await storageClient.UploadObjectAsync(_bucketName, fileName, fileContentType, fileStream);

            response.Status = 200;
            response.Message = "File uploaded successfully!";

            return response;
        }
        catch (Exception ex)
        {
            _logger.LogError("Google Cloud Storage -> (Upload Stream File Error): " + (ex.InnerException?.Message ?? ex.Message));

            response.Status = 500;
            response.Message = ex.InnerException?.Message ?? ex.Message;

            return response;
        }

    }
    #endregion

    #region Duplicate and delete methods

    /// <summary>
    /// The copy stays inside the same bucket; only the object name changes.
    /// </summary>
    public async Task<dynamic> DuplicateFileAsync(string originalFileName, string newFileName)
    {
        dynamic response = new ExpandoObject();

        try
        {
            // Instantiate a storage client.
            using (var storageClient = await StorageClient.CreateAsync(_googleCredential))
            {
                //C# code to copy an object from one location to another
                await storageClient.CopyObjectAsync(_bucketName, originalFileName, _bucketName, newFileName);

                response.Status = 200;
                response.Message = "File duplicated successfully!.";

                return response;

            }

        }
        catch (Exception ex)
        {
            _logger.LogError("Google Cloud Storage -> (Duplicate File Error): : " + (ex.InnerException?.Message ?? ex.Message));

            response.Status = 500;
            response.Message = ex.InnerException?.Message ?? ex.Message;

            return response;
        }

    }

    /// <summary>
    /// Any failure, including a name that does not exist, is reported as Status 500 rather than
    /// thrown.
    /// </summary>
    public async Task<dynamic> DeleteFileAsync(string fileName)
    {
        dynamic response = new ExpandoObject();

        try
        {
            // Instantiate a storage client.
            using (var storageClient = await StorageClient.CreateAsync(_googleCredential))
            {
                await storageClient.DeleteObjectAsync(_bucketName, fileName);

                response.Status = 200;
                response.Message = "File deleted successfully!.";

                return response;

            }

        }
        catch (Exception ex)
        {
            // it is executed when an error occurs
            _logger.LogError("Google Cloud Storage -> (Delete File Error): : " + (ex.InnerException?.Message ?? ex.Message));

            response.Status = 500;
            response.Message = ex.InnerException?.Message ?? ex.Message;

            return response;
        }

    }
    #endregion


    /// <summary>
    /// Unlike the other operations this has no catch, so storage errors reach the caller as
    /// exceptions.
    /// </summary>
    public async Task<byte[]> DownloadAsync(string fileName)
    {
        using var storageClient = await StorageClient.CreateAsync(_googleCredential);
        using var memoryStream = new MemoryStream();
        await storageClient.DownloadObjectAsync(_bucketName, fileName, memoryStream);

        // The whole object is returned as one array, so its full size is held in memory.
        return memoryStream.ToArray();
    }

    #region Base 64 Methods

    public async Task<dynamic> UploadBase64FileAsync(string base64File, string fileName)
    {
        dynamic response = new ExpandoObject();

        try
        {

            // Expects a data URL and keeps only the text after the first comma, e.g.
            // "data:image/png;base64,iVBOR..." gives "iVBOR..."; input with no comma throws, which
            // is caught and reported as 500.
            byte[] fileContent = Convert.FromBase64String(base64File.Split(",")[1]); //c# code to convert the base64 part of a data url string to bytes

            using (MemoryStream ms = new MemoryStream(fileContent))
            {
                // The content type comes from the file name's extension, not from the data URL
                // header.
                string extension = Path.GetExtension(fileName);
                // An extension the map does not recognize falls back to application/octet-stream.
                string contentType = MimeTypeMap.GetMimeType(extension, "application/octet-stream");

                // Instantiate a storage client.
                using (var storageClient = await StorageClient.CreateAsync(_googleCredential))
                {
                    await storageClient.UploadObjectAsync(_bucketName, fileName, contentType, ms);


                    response.Status = 200;
                    response.Message = "File uploaded successfully!";

                    return response;


                }


            }


        }
        catch (Exception ex)
        {
            // it is executed when an error occurs
            _logger.LogError("Google Cloud Storage -> (Upload Base64 File Error): : " + (ex.InnerException?.Message ?? ex.Message));

            response.Status = 500;
            response.Message = ex.InnerException?.Message ?? ex.Message;

            return response;
        }

    }
    #endregion
}
