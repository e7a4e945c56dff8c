/*
 * Turns a Training's stored cover image reference into a URL for TrainingFullDetailResponse by
 * asking the injected file storage service.
 */
using AutoMapper;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Infrastructure.CloudStorage;

namespace elralin.Application.Resolver;

public class GoogleStorageImageResolver : IValueResolver<Training, TrainingFullDetailResponse, string>
{
    private readonly IFileStorageService _fileStorage;

    public GoogleStorageImageResolver()
    {
    }

    public GoogleStorageImageResolver(IFileStorageService fileStorage)
    {
        _fileStorage = fileStorage;
    }

    public string? Resolve(Training source, TrainingFullDetailResponse destination, string destMember, ResolutionContext context)
    {
        // Assuming source.CoverImage contains the object name or URL
        if (string.IsNullOrEmpty(source.CoverImage))
            return null;

        // Handle async resolution synchronously (use with caution)
        var result = _fileStorage.GetFileUrlAsync(source.CoverImage, 30);
        // Resolve is synchronous, so the task is waited on and its result is read only after it
        // completes.
        result.Wait();
        // Only a result whose Status is 200 yields its Location. A null result or any other status
        // gives null.
        if (result.Result?.Status == 200)
            return result.Result.Location;
        return null;
    }
}
