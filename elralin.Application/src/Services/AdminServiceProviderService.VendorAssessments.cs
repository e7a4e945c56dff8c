/*
 * Admin operations on a service provider's vendor assessment records: soft-deleting HIPAA
 * documentation, uploading a new vendor assessment, and replacing an existing assessment
 * document's file while setting the provider's risk level. Each public method first resolves the
 * current user against the Users table. The upload and update methods scope the service provider
 * lookup to the parent id from _extractParent. Files are written through _fileStorage under a
 * configured folder before the related rows are saved, and a failed upload returns early. Any
 * exception is caught, logged and returned as a server error carrying the innermost available
 * message.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.Domain.Entities;
using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Result;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace elralin.Application.Services;

public partial class AdminServiceProviderService : IAdminServiceProviderService, IAppService
{
    /// <summary>
    /// Soft delete: the row is kept and flagged, not removed, so it stays in the table for later
    /// reads.
    /// </summary>
    public async Task<ApiResult> DeleteHipaaDocumentationAsync(Guid docId)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var user = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            if (user is null)
            {
                return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
            }

            // Already-deleted rows are filtered out, so deleting the same id twice returns
            // NotFound on the second call.
            var d = await _context.ServiceProviderHipaaDocumentations.FirstOrDefaultAsync(h =>
                h.Id == docId && !h.IsDeleted);
            if (d == null)
            {
                return ApiResult.ResponseNotFound("No such HIPAA documentation found against the provided id.");
            }

            d.IsDeleted = true;
            d.UpdatedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync();
            return ApiResult.ResponseSuccess("HIPAA documentation has been deleted successfully!");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in AdminServiceProviderService: {Message}", e.Message);
            // Prefers the inner exception's message, so errors that are wrapped by another
            // exception (for example database failures wrapped by EF Core's DbUpdateException)
            // show the underlying cause.
            return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
        }
    }
    public async Task<ApiResult> UploadVendorAssessmentAsync(UploadVendorAssessmentRequest request)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var user = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            if (user is null)
            {
                return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
            }

            // The parent id serves both as the ownership filter for the provider and as the UserId
            // stamped on every record created below.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // A provider that exists but is soft-deleted or owned by another parent is reported as
            // not found, the same as an unknown id.
            var serviceProvider =
                await _context.ServiceProviders.FirstOrDefaultAsync(q =>
                    q.Id == request.ServiceProviderId && !q.IsDeleted && q.UserId == parentId);

            if (serviceProvider == null)
            {
                return ApiResult.ResponseNotFound("No such service provider found against the provided id.");
            }

            // Matched by exact template name, taking the first non-deleted match; every uploaded
            // vendor assessment is linked to this template.
            var template = await _context.ComplianceAssessmentTemplates
                .FirstOrDefaultAsync(t => t.Name == "Security Risk Assessment" && !t.IsDeleted);

            if (template == null)
            {
                return ApiResult.ResponseNotFound("Security Risk Assessment template not found. Please ensure the template is configured.");
            }

            // Folder lookup falls back from the VendorAssessments key to ServiceProviderDocs; only
            // when both are blank does the call fail, before anything is uploaded.
            var folder = _configuration["FilePaths:VendorAssessments"];
            if (string.IsNullOrWhiteSpace(folder))
            {
                folder = _configuration["FilePaths:ServiceProviderDocs"];
                if (string.IsNullOrWhiteSpace(folder))
                {
                    return ApiResult.ResponseBadRequest(
                        "File path configuration for 'VendorAssessments' is not set. Please configure 'FilePaths:VendorAssessments' or 'FilePaths:ServiceProviderDocs' in appsettings.");
                }
            }

            // The null-conditional makes a missing File yield null here, so a request without a
            // file gets BadRequest rather than a NullReferenceException below.
            if (string.IsNullOrWhiteSpace(request.File?.FileName))
            {
                return ApiResult.ResponseBadRequest("File name cannot be empty.");
            }

            // Strips directory parts sent by the client, e.g. "dir/report.pdf" becomes
            // "report.pdf"; a name ending in a separator becomes empty, which the next check
            // rejects.
            var storedFileName = Path.GetFileName(request.File.FileName);
            if (string.IsNullOrWhiteSpace(storedFileName))
            {
                return ApiResult.ResponseBadRequest("File name cannot be empty.");
            }

            // The GUID prefix keeps two uploads with the same name from overwriting each other,
            // giving the guid_name form that ExtractFileName later strips.
            var uniqueFileName = Guid.NewGuid() + "_" + storedFileName;
            var fullFilePath = Path.Combine(folder, uniqueFileName);

            // Only status 200 counts as success; any other status skips all database work and
            // returns BadRequest at the end.
            var uploaded = await _fileStorage.UploadFileAsync(request.File, fullFilePath);
            if (uploaded.Status == 200)
            {
                // The next number comes from the parent's most recently created non-deleted
                // instance, e.g. "ETC-0042" gives 42, then 43, then "ETC-0043"; if there is no
                // instance or the id does not parse, numbering starts at 1.
                var latestInstance = await _context.ComplianceAssessmentInstances
                    .Where(i => !i.IsDeleted && i.UserId == parentId)
                    .OrderByDescending(i => i.CreatedAt)
                    .FirstOrDefaultAsync();
                var nextNumber = 1;
                if (latestInstance != null && !string.IsNullOrEmpty(latestInstance.AssessmentId))
                {
                    // Replace removes every "ETC-" occurrence in the string, not only a leading
                    // one.
                    var parts = latestInstance.AssessmentId.Replace("ETC-", "");
                    if (int.TryParse(parts, out var current))
                        nextNumber = current + 1;
                }

                // D4 pads to at least four digits, so 7 becomes "ETC-0007" while 12345 prints in
                // full.
                var assessmentId = $"ETC-{nextNumber:D4}";

                var instance = new ComplianceAssessmentInstance
                {
                    AssessmentId = assessmentId,
                    ComplianceAssessmentTemplateId = template.Id,
                    Status = ComplianceAssessmentInstanceStatus.Completed,
                    Type = ComplianceAssessmentInstanceType.Supplemental,
                    UserId = parentId,
                    ServiceProviderId = request.ServiceProviderId,
                    AssessmentType = ComplianceAssessmentType.Vendor,
                    VendorStatus = VendorRiskAssessmentStatus.Uploaded,
                    CreatedAt = DateTime.UtcNow,
                    CompletedAt = DateTime.UtcNow,
                    CompletedById = user.Id
                };
                // Saved on its own first so the instance row is stored before its Id is used for
                // the media upload and the notification.
                _context.ComplianceAssessmentInstances.Add(instance);
                await _context.SaveChangesAsync();
                // The same file is sent a second time through _media, keyed by the instance Id
                // under "VendorAssessments" with the Vendor type as an int.
                await _media.UploadOrReplaceAsync<ComplianceAssessmentInstance>(instance.Id, "VendorAssessments", request.File, (int)ComplianceAssessmentType.Vendor);

                // FilePath holds the GUID-prefixed storage path, while FileName keeps the client's
                // name unchanged, without the Path.GetFileName stripping used for storage.
                var doc = new ServiceProviderDocument
                {
                    ServiceProviderId = request.ServiceProviderId,
                    FilePath = fullFilePath,
                    FileName = request.File.FileName,
                    FileType = Path.GetExtension(request.File.FileName),
                    DocumentType = ServiceProviderDocumentTypeEnum.VendorAssessment,
                    CreatedById = user.Id,
                    UserId = parentId,
                    CreatedAt = DateTime.UtcNow,
                };
                _context.ServiceProviderDocuments.Add(doc);

                // The manual risk level overwrites the provider's current value and is saved in
                // the same SaveChanges as the new document row.
                serviceProvider.RiskLevel = request.ManualRiskLevel;
                serviceProvider.UpdatedAt = DateTime.UtcNow;

                await _context.SaveChangesAsync();
                
                // Send notification to parent about vendor assessment upload
                await _systemNotificationService.CreateNotificationAsync(new CreateSystemNotificationRequest
                {
                    UserId = parentId,
                    NotificationType = SystemNotificationTypeEnum.RiskAssessmentStatusUpdate,
                    Module = NotificationModuleEnum.RiskAssessments,
                    Audience = NotificationAudienceEnum.Admin,
                    Title = "Risk assessment status updated",
                    Description = "Vendor risk assessment has been uploaded for service provider.",
                    Priority = NotificationPriorityEnum.Medium,
                    TriggeringEvent = "VendorAssessmentUploaded",
                    AssociatedItemType = "Risk Assessment",
                    AssociatedItemId = instance.Id,
                    AssociatedItemTitle = "Vendor assessment for service provider",
                    Labels = new List<string> { "Risk Assessment", "Vendor", "Uploaded" }
                });
                
                return ApiResult.ResponseSuccess("Vendor assessment has been uploaded successfully!");
            }

            // Reached only when storage returned a non-200 status; nothing has been written to the
            // database at this point.
            return ApiResult.ResponseBadRequest("Failed to upload vendor assessment file.");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in AdminServiceProviderService: {Message}", e.Message);
            return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
        }
    }
    /// <summary>
    /// Looks up the document by id alone; the file replacement is optional, but the provider's risk
    /// level is overwritten on every successful call.
    /// </summary>
    public async Task<ApiResult> UpdateVendorAssessmentAsync(UpdateVendorAssessmentRequest request)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var user = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            if (user is null)
            {
                return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
            }

            var vendorAssessmentDoc = await _context.ServiceProviderDocuments.FirstOrDefaultAsync(d =>
                d.Id == request.Id && !d.IsDeleted);

            if (vendorAssessmentDoc == null)
            {
                return ApiResult.ResponseNotFound("No such vendor assessment document found against the provided id.");
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var serviceProvider = await _context.ServiceProviders.FirstOrDefaultAsync(q =>
                q.Id == request.ServiceProviderId && !q.IsDeleted && q.UserId == parentId);
            if (serviceProvider == null)
            {
                return ApiResult.ResponseNotFound("No such service provider found against the provided id.");
            }

            // Without a file only the risk level changes and the document row is left untouched.
            if (request.File is not null)
            {
                var folder = _configuration["FilePaths:VendorAssessments"];
                if (string.IsNullOrWhiteSpace(folder))
                {
                    folder = _configuration["FilePaths:ServiceProviderDocs"];
                    if (string.IsNullOrWhiteSpace(folder))
                    {
                        return ApiResult.ResponseBadRequest(
                            "File path configuration for 'VendorAssessments' is not set. Please configure 'FilePaths:VendorAssessments' or 'FilePaths:ServiceProviderDocs' in appsettings.");
                    }
                }

                if (string.IsNullOrWhiteSpace(request.File.FileName))
                {
                    return ApiResult.ResponseBadRequest("File name cannot be empty.");
                }

                var storedFileName = Path.GetFileName(request.File.FileName);
                if (string.IsNullOrWhiteSpace(storedFileName))
                {
                    return ApiResult.ResponseBadRequest("File name cannot be empty.");
                }

                var uniqueFileName = Guid.NewGuid() + "_" + storedFileName;
                var fullFilePath = Path.Combine(folder, uniqueFileName);

                // The new file is uploaded before the old one is deleted, so a failed upload
                // leaves the existing file and record as they were.
                var uploaded = await _fileStorage.UploadFileAsync(request.File, fullFilePath);
                if (uploaded.Status == 200)
                {
                    if (!string.IsNullOrWhiteSpace(vendorAssessmentDoc.FilePath))
                    {
                        // Deletion is attempted only after a successful upload and only when a
                        // previous path is recorded.
                        await _fileStorage.DeleteFileAsync(vendorAssessmentDoc.FilePath);
                    }

                    vendorAssessmentDoc.FilePath = fullFilePath;
                    vendorAssessmentDoc.FileName = request.File.FileName;
                    vendorAssessmentDoc.FileType = Path.GetExtension(request.File.FileName);
                    vendorAssessmentDoc.UpdatedAt = DateTime.UtcNow;
                }
                else
                {
                    // Unlike the upload method, a failed storage upload here is reported as a
                    // server error instead of a bad request.
                    return ApiResult.ResponseServerError("Failed to upload the file. Please try again.");
                }
            }

            serviceProvider.RiskLevel = request.ManualRiskLevel;
            serviceProvider.UpdatedAt = DateTime.UtcNow;

            // One save commits both the document changes (if a file was sent) and the provider's
            // risk level.
            await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess("Vendor assessment has been updated successfully!");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in AdminServiceProviderService: {Message}", e.Message);
            return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
        }
    }

    /// <summary>
    /// Recovers a display name from a stored path or URL, e.g.
    /// ".../VendorAssessments/abc_My%20Report.pdf" gives "My Report.pdf"; null or blank input gives
    /// an empty string.
    /// </summary>
    private static string ExtractFileName(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return string.Empty;
        }

        try
        {
            // Handle both Google Storage URLs and local paths
            var uri = new Uri(filePath, UriKind.RelativeOrAbsolute);
            // For an absolute URI only the path part is used, so query strings and host are
            // dropped; a relative path like "folder/x.pdf" is used as given.
            var fileName = Path.GetFileName(uri.IsAbsoluteUri ? uri.AbsolutePath : filePath);
            
            // Decode URL encoding if present
            fileName = WebUtility.UrlDecode(fileName);
            
            // Remove GUID prefix if present (format: guid_filename.ext)
            if (fileName.Contains("_"))
            {
                // Splitting with a count of 2 cuts only at the first underscore, e.g.
                // "abc_my_file.pdf" gives "my_file.pdf"; a name with no prefix but an underscore,
                // like "my_file.pdf", also loses its first part and becomes "file.pdf".
                var parts = fileName.Split('_', 2);
                if (parts.Length > 1)
                {
                    // With at most two parts, this join just returns the text after the first
                    // underscore.
                    fileName = string.Join("_", parts.Skip(1));
                }
            }
            
            // On any exception during parsing, the catch below returns the input string unchanged.
            return fileName;
        }
        catch
        {
            // If URI parsing fails, try simple path extraction
            return filePath;
        }
    }
}
