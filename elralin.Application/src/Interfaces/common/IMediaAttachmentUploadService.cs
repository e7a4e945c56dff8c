/*
 * Declares generic attachment handling for any class that implements IMediaAttachmentable:
 * uploading or replacing a file for an owner, and fetching one or all attachments by id.
 */
using Microsoft.AspNetCore.Http;
using elralin.Shared.Abstractions;
using elralin.Domain.Entities.MediaAttachmentAggregate;
using elralin.Domain.Interfaces;

namespace elralin.Application.Interfaces.common;

public interface IMediaAttachmentUploadService : IAppService
{
    /// <summary>
    /// index is optional with a default of 1, and the result is a bool rather than an ApiResult.
    /// </summary>
    Task<bool> UploadOrReplaceAsync<T>(Guid ownerId, string fileBasePath, IFormFile file, int index = 1)
     where T : class, IMediaAttachmentable;

    Task<MediaAttachment> GetAttachmentForAsync<T>(Guid id) where T : class, IMediaAttachmentable;
    Task<List<MediaAttachment>> GetAttachmentsForAsync<T>(Guid id) where T : class, IMediaAttachmentable;
}
