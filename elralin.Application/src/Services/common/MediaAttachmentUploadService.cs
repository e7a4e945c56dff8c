using elralin.Application.Interfaces.common;
using elralin.Domain.Entities.MediaAttachmentAggregate;
using elralin.Domain.Interfaces;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Abstractions;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using elralin.Domain.Entities;

namespace elralin.Application.Services.common;

public class MediaAttachmentUploadService : IMediaAttachmentUploadService, IAppService
{
    private readonly DatabaseContext _context;
    private readonly IFileStorageService _fileStorage;
    private readonly IConfiguration _configuration;

    public MediaAttachmentUploadService(
        DatabaseContext context,
        IFileStorageService fileStorage,
        IConfiguration configuration)
    {
        _context = context;
        _fileStorage = fileStorage;
        _configuration = configuration;
    }

    public async Task<bool> UploadOrReplaceAsync<T>(
        Guid ownerId,
        string fileBasePath,
        IFormFile? file,
        int index = 1) where T : class, IMediaAttachmentable
    {
        if (file == null || string.IsNullOrWhiteSpace(file.FileName))
            return false;

        var basePath = _configuration["FilePaths:" + fileBasePath];
        if (string.IsNullOrWhiteSpace(basePath))
            return false;

        // 1) Always generate a NEW unique filename so the file is stored as a new object
        //    and cached URLs of the old file are not reused.
        var fileName = Path.GetFileName(file.FileName);
        if (string.IsNullOrWhiteSpace(fileName))
            fileName = "file";
        // The eight hex characters come from the start of a new Guid, so each upload gets a
        // different key. Example: "a.pdf" becomes "a.pdf_1f3c9b2e", which keeps the original
        // extension only as an inner part of the name.
        var uniqueFileName = $"{fileName}_{Guid.NewGuid().ToString("N").Substring(0, 8)}";
        var storagePath = Path.Combine(basePath, uniqueFileName);

        // 2) Find existing attachment for this owner/type/index (so we can delete the old file later)
        var typeName = typeof(T).Name;
        var existing = await _context.MediaAttachments
            .Where(x => x.MediaAttachmentableId == ownerId
                        && x.MediaAttachmentableType == typeName
                        && x.Index == index
                        && !x.IsDeleted)
            .FirstOrDefaultAsync();

        // Remember old path so we can delete the old version after successful upload
        string? oldStoragePath = null;
        if (existing is not null && !string.IsNullOrEmpty(existing.FilePath))
        {
            if (!existing.FilePath.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                && !existing.FilePath.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                oldStoragePath = existing.FilePath;
            }
            else if (existing.FilePath.Contains("%3A//") || existing.FilePath.Contains("%253A//") || existing.FilePath.Length > 1000)
            {
                // Try to recover the storage path from a corrupted URL
                oldStoragePath = ExtractFilePathFromCorruptedUrl(existing.FilePath);
            }
        }

        // 3) Upload the NEW file (with new filename); old file is still accessible during this
        dynamic uploadResponse = await _fileStorage.UploadFileAsync(file, storagePath);
        // Returning here leaves the database row and the old object untouched, so the attachment
        // still points at the previous file.
        if (uploadResponse.Status != 200)
            return false;

        // 4) Only after a confirmed successful upload, delete the OLD file (best effort, failures are ignored)
        if (!string.IsNullOrEmpty(oldStoragePath))
        {
            // The delete runs before SaveChangesAsync. If the later save fails, the row can still
            // name the object that was just deleted.
            try { await _fileStorage.DeleteFileAsync(oldStoragePath); }
            catch { /* ignore */ }
        }

        // 5) Update DB record to new storage path, location of new file
        if (existing is null)
        {
            var parent = await _context.Set<T>().FirstOrDefaultAsync(x => x.Id == ownerId);
            if (parent is null)
            {
                // Throwing after the upload leaves the new object in storage with no row pointing
                // to it.
                throw new InvalidOperationException($"Parent entity of type {typeName} with Id {ownerId} not found.");
            }

            var userId = await ExtractUserIdFromEntityAsync(parent, typeof(T));
            // Guid.Empty means no usable UserId was found. A record is never created without an
            // owning user.
            if (userId == Guid.Empty)
            {
                throw new InvalidOperationException($"Unable to extract UserId from parent entity {typeName} with Id {ownerId}. The entity may not have a UserId property or it may not be properly set.");
            }

            var newRecord = new MediaAttachment
            {
                FilePath = storagePath,
                MediaAttachmentableId = ownerId,
                MediaAttachmentableType = typeName,
                Index = index,
                UserId = userId,
                CreatedAt = DateTime.UtcNow
            };
            _context.MediaAttachments.Add(newRecord);
        }
        else
        {
            // The record is tracked because this query has no AsNoTracking, so the change is
            // persisted by the save below.
            existing.FilePath = storagePath;
            existing.UpdatedAt = DateTime.UtcNow;
        }

        await _context.SaveChangesAsync();
        return true;
    }

    public async Task<MediaAttachment?> GetAttachmentForAsync<T>(Guid id) where T : class, IMediaAttachmentable
    {
        var typeName = typeof(T).Name;
        // Without an Index filter this returns whichever non-deleted attachment the database
        // yields first. With several indexes per owner, the choice is not defined.
        var attachment = await _context.MediaAttachments
            .AsNoTracking()
            .Where(img => img.MediaAttachmentableId == id &&
                         img.MediaAttachmentableType == typeName &&
                         !img.IsDeleted)
            .FirstOrDefaultAsync();
            
        if (attachment is null)
            return null;
        
        // If it's a corrupted URL (contains %3A// or is too long), recover the file path and regenerate the URL
        if (attachment.FilePath.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
            attachment.FilePath.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            // Check if it's corrupted (contains %3A// or is too long) - try to recover by extracting the file path
            if (attachment.FilePath.Contains("%3A//") || attachment.FilePath.Contains("%253A//") || 
                attachment.FilePath.Length > 1000)
            {
                // Try to recover the file path from the corrupted URL and regenerate a fresh signed URL
                var recoveredPath = ExtractFilePathFromCorruptedUrl(attachment.FilePath);
                if (!string.IsNullOrEmpty(recoveredPath))
                {
                    // The 30 is passed straight to storage as the link lifetime. Each read
                    // produces a new link and does not write it back.
                    dynamic freshUrlResponse = await _fileStorage.GetFileUrlAsync(recoveredPath, 30);
                    if (freshUrlResponse.Status == 200)
                    {
                        // The entity is untracked, so replacing FilePath with a link changes only
                        // the returned copy, never the stored path.
                        attachment.FilePath = freshUrlResponse.Location;
                        return attachment;
                    }
                }
                // If recovery failed or URL generation failed, return null instead of corrupted URL
                return null;
            }
            // Valid HTTP URL - return as-is
            return attachment;
        }
        
        // It's a storage path, generate URL
        dynamic urlResponse = await _fileStorage.GetFileUrlAsync(attachment.FilePath, 30);
        if (urlResponse.Status != 200)
            return null;
        
        attachment.FilePath = urlResponse.Location;
        return attachment;
    }

    public async Task<List<MediaAttachment>?> GetAttachmentsForAsync<T>(Guid id) where T : class, IMediaAttachmentable
    {
        var typeName = typeof(T).Name;
        var attachments = await _context.MediaAttachments
            .AsNoTracking()
            .Where(img => img.MediaAttachmentableId == id && 
                         img.MediaAttachmentableType == typeName && 
                         !img.IsDeleted)
            .ToListAsync();
            
        // An empty result is reported as null, not as an empty list.
        if (attachments.Count == 0)
            return null;
        
        // Process each attachment to ensure valid URLs
        foreach (var attachment in attachments)
        {
            // If it's already a URL, check if it's a signed Google Storage URL (which is valid)
            if (attachment.FilePath.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                attachment.FilePath.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                // Check if it's corrupted (contains %3A// which indicates double-encoded URL) or if it's too long
                // If it's a valid Google Storage signed URL, it should not contain %3A//
                if (attachment.FilePath.Contains("%3A//") || attachment.FilePath.Contains("%253A//") || 
                    attachment.FilePath.Length > 1000) // Very long URLs are likely corrupted
                {
                    // URL is corrupted, try to extract the file path from the URL itself
                    // Google Storage URLs have the path after the bucket name
                    var recoveredPath = ExtractFilePathFromCorruptedUrl(attachment.FilePath);
                    if (!string.IsNullOrEmpty(recoveredPath))
                    {
                        // If recovery or link generation fails, the corrupted value stays in
                        // FilePath and is still returned, unlike the single-item read.
                        dynamic urlResponse = await _fileStorage.GetFileUrlAsync(recoveredPath, 30);
                        if (urlResponse.Status == 200)
                        {
                            attachment.FilePath = urlResponse.Location;
                        }
                    }
                }
                // If it's a valid signed URL, keep it as is
                continue;
            }
            
            // It's a storage path, generate URL
            dynamic fileUrlResponse = await _fileStorage.GetFileUrlAsync(attachment.FilePath, 30);
            // On a failed link request the raw storage path is returned in FilePath.
            if (fileUrlResponse.Status == 200)
            {
                attachment.FilePath = fileUrlResponse.Location;
            }
        }
        
        return attachments;
    }

    /// <summary>
    /// Extracts the file path from a corrupted Google Storage URL by finding known folder patterns
    /// Google Storage URLs have the structure: https://storage.googleapis.com/BUCKET_NAME/FILE_PATH?params
    /// </summary>
    private string? ExtractFilePathFromCorruptedUrl(string corruptedUrl)
    {
        try
        {
            // Known folder patterns that stored file paths start with
            var knownFolderPatterns = new[]
            {
                "ProfileImages",
                "OrganizationImages",
                "UserSignatures",
                "UserCertificates",
                "CertificateLogos",
                "Signatures",
                "TrainingCoverImage",
                "ModuleContentFiles",
                "TrainingAttachments",
                "ComplianceFiles",
                "ServiceProviderDocs",
                "HipaaDocumentation",
                "AssessmentDocuments",
                "RemediationEvidence"
            };
            
            // Find the first matching folder pattern in the URL
            foreach (var pattern in knownFolderPatterns)
            {
                // Patterns are tried in array order, and the first one found anywhere in the
                // string wins. "Signatures" comes after "UserSignatures", so "UserSignatures/x" is
                // matched by the longer name.
                int idx = corruptedUrl.IndexOf(pattern, StringComparison.OrdinalIgnoreCase);
                if (idx < 0)
                {
                    // Try URL-encoded version
                    var encodedPattern = Uri.EscapeDataString(pattern);
                    // These folder names contain no reserved characters, so the escaped form
                    // equals the plain one. This second search therefore finds nothing new.
                    idx = corruptedUrl.IndexOf(encodedPattern, StringComparison.OrdinalIgnoreCase);
                }
                
                if (idx >= 0)
                {
                    // Extract from the pattern start to the end of the URL (or to query string)
                    var filePath = corruptedUrl.Substring(idx);
                    
                    // Remove query parameters if present
                    if (filePath.Contains('?'))
                    {
                        // Example: "ProfileImages/a.png_1f3c9b2e?X-Goog-Signature=..." becomes
                        // "ProfileImages/a.png_1f3c9b2e".
                        filePath = filePath.Substring(0, filePath.IndexOf('?'));
                    }
                    
                    // Decode URL encoding
                    if (filePath.Contains('%'))
                    {
                        // This decodes only one level. A "%253A" sequence becomes "%3A", not ":".
                        try
                        {
                            // Try full decode first
                            filePath = Uri.UnescapeDataString(filePath);
                        }
                        catch
                        {
                            // If full decode fails, cut the path at the first encoded character
                            var pathIdx = filePath.IndexOf('%');
                            // If the first "%" is at position 0, the undecoded path is kept.
                            if (pathIdx > 0)
                            {
                                filePath = filePath.Substring(0, pathIdx);
                            }
                        }
                    }
                    
                    return filePath;
                }
            }
            
            // If no known pattern found, try to decode the entire URL and search again
            try
            {
                // This step handles a pattern whose letters are themselves percent-encoded. Here
                // the query is cut after the decode, so an encoded "?" (%3F) also ends the path.
                var decodedUrl = Uri.UnescapeDataString(corruptedUrl);
                foreach (var pattern in knownFolderPatterns)
                {
                    int idx = decodedUrl.IndexOf(pattern, StringComparison.OrdinalIgnoreCase);
                    if (idx >= 0)
                    {
                        var filePath = decodedUrl.Substring(idx);
                        if (filePath.Contains('?'))
                        {
                            filePath = filePath.Substring(0, filePath.IndexOf('?'));
                        }
                        return filePath;
                    }
                }
            }
            catch
            {
                // Ignore decode errors
            }
        }
        catch
        {
            // If parsing fails, return null
        }
        
        // Null means the delete step is skipped on upload, or the item is dropped on single read.
        return null;
    }
    
    /// <summary>
    /// Extracts the UserId from a Domain entity that has a UserId property
    /// </summary>
    private async Task<Guid> ExtractUserIdFromEntityAsync(object entity, Type entityType)
    {
        // Try to get UserId property directly
        var userIdProperty = entityType.GetProperty("UserId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        
        // Only a Guid-typed UserId counts. A Guid? or string property is ignored, and the lookup
        // falls through.
        if (userIdProperty != null && userIdProperty.PropertyType == typeof(Guid))
        {
            var userIdValue = userIdProperty.GetValue(entity);
            if (userIdValue != null && userIdValue is Guid userId && userId != Guid.Empty)
            {
                return userId;
            }
        }
        
        // For ComplianceAssessmentAnswer, try to get UserId from ComplianceAssessmentInstance
        if (entityType.Name == "ComplianceAssessmentAnswer")
        {
            var instanceIdProperty = entityType.GetProperty("ComplianceAssessmentInstanceId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if (instanceIdProperty != null)
            {
                var instanceId = instanceIdProperty.GetValue(entity);
                if (instanceId is Guid instanceGuid && instanceGuid != Guid.Empty)
                {
                    var assessmentInstance = await _context.Set<Domain.Entities.ComplianceManagement.ComplianceAssessment.ComplianceAssessmentInstance>()
                        .Where(x => x.Id == instanceGuid)
                        .Select(x => x.UserId)
                        .FirstOrDefaultAsync();
                    
                    // FirstOrDefaultAsync yields Guid.Empty when no instance exists, so a missing
                    // instance and an empty UserId are handled the same way.
                    if (assessmentInstance != Guid.Empty)
                    {
                        return assessmentInstance;
                    }
                }
            }
        }
        
        return Guid.Empty;
    }
}
