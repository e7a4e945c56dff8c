/*
 * Reads, creates and updates HIPAA documentation records for service providers. Each method first
 * resolves the current user through _currentUser and checks that the user exists in the database,
 * returning an unauthorized result if not. Reading maps the entity with _mapper, converts its
 * timestamps to the caller's timezone and formats them with date and time formats taken from the
 * JWT, and adds a time-limited file URL as an attachment. Creating and updating store the
 * document's content as an uploaded file, a URL link or a text note, chosen by SourceType. Every
 * exception is logged and returned as a server error carrying the inner exception message when
 * there is one.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Result;

namespace elralin.Application.Services;

public partial class AdminServiceProviderService : IAdminServiceProviderService, IAppService
{
    /// <summary>
    /// Returns one document with display-ready dates and, when a stored file exists, one
    /// attachment. The document lookup filters only by id and the soft-delete flag.
    /// </summary>
    public async Task<ApiResult<HipaaDocumentationResponse>> GetHipaaDocumentationByIdAsync(Guid docId)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

            var user = await _context.Users
                .Where(query => query.Id == userInfo.Id)
                .FirstOrDefaultAsync();

            if (user is null)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            // Include loads the CreatedBy navigation together with the document, so it is
            // available when the entity is mapped below.
            var hipaaDoc = await _context.ServiceProviderHipaaDocumentations
                .Include(h => h.CreatedBy)
                .Where(h => h.Id == docId && !h.IsDeleted)
                .FirstOrDefaultAsync();

            if (hipaaDoc is null)
                return ApiResult.ResponseNotFound("No such HIPAA documentation found against the provided id.");

            // The timezone and both format strings come from the token's claims, not from the user
            // row that was loaded above.
            var userTimezone = _jwtToken.ExtractTimezone();
            var userDateFormat = _jwtToken.ExtractDateFormat();
            var userTimeFormat = _jwtToken.ExtractTimeFormat();

            var response = _mapper.Map<HipaaDocumentationResponse>(hipaaDoc);

            // Format dates
            var localCreatedAt = _timezoneHelper.ConvertToLocalTime(hipaaDoc.CreatedAt, userTimezone);
            // Each date is exposed three ways: the combined value joins the date format and the
            // time format with one space, and the other two use each format alone. For example,
            // formats "dd/MM/yyyy" and "HH:mm" give a combined pattern of "dd/MM/yyyy HH:mm".
            response.CreatedAt = localCreatedAt.ToString($"{userDateFormat} {userTimeFormat}");
            response.CreatedAtDate = localCreatedAt.ToString(userDateFormat);
            response.CreatedAtTime = localCreatedAt.ToString(userTimeFormat);

            if (hipaaDoc.EffectiveDate.HasValue)
            {
                var localEffectiveDate = _timezoneHelper.ConvertToLocalTime(hipaaDoc.EffectiveDate.Value, userTimezone);
                response.EffectiveDate = localEffectiveDate.ToString($"{userDateFormat} {userTimeFormat}");
                response.EffectiveDateDate = localEffectiveDate.ToString(userDateFormat);
                response.EffectiveDateTime = localEffectiveDate.ToString(userTimeFormat);
            }
            else
            {
                // The three fields are set to null explicitly, so no value produced by the mapping
                // remains when the entity has no effective date.
                response.EffectiveDate = null;
                response.EffectiveDateDate = null;
                response.EffectiveDateTime = null;
            }

            if (hipaaDoc.NextReviewDate.HasValue)
            {
                var localNextReviewDate = _timezoneHelper.ConvertToLocalTime(hipaaDoc.NextReviewDate.Value, userTimezone);
                response.NextReviewDate = localNextReviewDate.ToString($"{userDateFormat} {userTimeFormat}");
                response.NextReviewDateDate = localNextReviewDate.ToString(userDateFormat);
                response.NextReviewDateTime = localNextReviewDate.ToString(userTimeFormat);
            }
            else
            {
                // Same rule as the effective date: with no review date, all three formatted fields
                // end up null.
                response.NextReviewDate = null;
                response.NextReviewDateDate = null;
                response.NextReviewDateTime = null;
            }

            // Add attachment if file exists
            if (!string.IsNullOrWhiteSpace(hipaaDoc.FilePath) && !string.IsNullOrWhiteSpace(hipaaDoc.FileName))
            {
                // Runs only when both FilePath and FileName are non-blank. The generated URL is
                // requested with a 30 minute timeout.
                var fileUrlResult = await _fileStorage.GetFileUrlAsync(hipaaDoc.FilePath, timeOutInMinutes: 30);
                // Any status other than 200 skips the attachment and the call still succeeds, so
                // the response simply has no attachment.
                if (fileUrlResult.Status == 200)
                {
                    var fileUrl = fileUrlResult.Location;
                    // The extension is returned without its leading dot, so "plan.pdf" gives
                    // "pdf"; a name with no extension gives an empty string.
                    var fileExtension = Path.GetExtension(hipaaDoc.FileName)?.TrimStart('.') ?? string.Empty;

                    response.Attachments.Add(new HipaaDocumentationAttachmentResponse
                    {
                        Url = fileUrl,
                        FileName = hipaaDoc.FileName,
                        ExtensionType = fileExtension
                    });
                }
            }

            return ApiResult<HipaaDocumentationResponse>.ResponseSuccess(response);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
            // The client receives the inner exception's message when present, otherwise the
            // exception's own message.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Creates an Active document under the caller's parent account. Any uploaded file is stored
    /// before the database row is added.
    /// </summary>
    public async Task<ApiResult> CreateHipaaDocumentationAsync(CreateHipaaDocumentationRequest request)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

            var user = await _context.Users
                .Where(query => query.Id == userInfo.Id)
                .FirstOrDefaultAsync();

            if (user is null)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            // The parent id is used twice: to check that the service provider belongs to it, and
            // as the new document's UserId.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // The provider must match the requested id, must not be soft-deleted, and must belong
            // to the parent; otherwise the result is not found.
            var serviceProviderExists = await _context.ServiceProviders
                .Where(q => q.Id == request.ServiceProviderId && !q.IsDeleted && q.UserId == parentId)
                .FirstOrDefaultAsync();

            if (serviceProviderExists is null)
                return ApiResult.ResponseNotFound("No such service provider found against the provided id.");

            // Status is always Active on creation. CreatedById records the acting user, while
            // UserId records the parent account.
            var newHipaaDoc = new ServiceProviderHipaaDocumentation
            {
                ServiceProviderId = request.ServiceProviderId,
                DocumentType = request.DocumentType,
                SourceType = request.SourceType,
                Summary = request.Summary,
                EffectiveDate = request.EffectiveDate,
                NextReviewDate = request.NextReviewDate,
                InternalNotes = request.InternalNotes,
                Status = HipaaDocumentStatusEnum.Active,
                CreatedById = user.Id,
                UserId = parentId,
                CreatedAt = DateTime.UtcNow
            };

            // Handle file upload if sourceType is File
            if (request.SourceType == Shared.Enums.HipaaSourceTypeEnum.UploadedFile && request.File is not null)
            {
                // The storage folder is read only when a file is uploaded. If it is missing, the
                // method returns a bad request before anything is stored or saved.
                var filePath = _configuration["FilePaths:HipaaDocumentation"];
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    return ApiResult.ResponseBadRequest("File path configuration for 'HipaaDocumentation' is not set. Please configure 'FilePaths:HipaaDocumentation' in appsettings.");
                }

                // Backslashes become forward slashes so that GetFileName strips client-side
                // folders whichever separator was used, and a new GUID prefix keeps stored names
                // distinct. For example, "C:\docs\plan.pdf" becomes "plan.pdf", which is stored as
                // "{guid}_plan.pdf".
                var fileName = $"{Guid.NewGuid()}_{Path.GetFileName(request.File.FileName.Replace('\\', '/'))}";
                var fullFilePath = Path.Combine(filePath, fileName);

                var uploadResult = await _fileStorage.UploadFileAsync(request.File, fullFilePath);
                if (uploadResult.Status == 200)
                {
                    newHipaaDoc.FilePath = fullFilePath;
                    // FilePath holds the generated storage path. FileName keeps the name exactly
                    // as the client sent it, and the read method uses it for display and for the
                    // extension.
                    newHipaaDoc.FileName = request.File.FileName;
                }
                else
                {
                    // A failed upload returns before the entity is added, so no row is written.
                    return ApiResult.ResponseServerError("Failed to upload the file. Please try again.");
                }
            }
            else if (request.SourceType == Shared.Enums.HipaaSourceTypeEnum.UrlLink)
            {
                // Only the field for the chosen source type is filled. An UploadedFile request
                // with no file therefore falls through every branch and is saved without any
                // content.
                newHipaaDoc.UrlLink = request.UrlLink;
            }
            else if (request.SourceType == Shared.Enums.HipaaSourceTypeEnum.TextNoteOnly)
            {
                newHipaaDoc.TextNote = request.TextNote;
            }

            // The row is persisted only here, after any upload has succeeded.
            _context.ServiceProviderHipaaDocumentations.Add(newHipaaDoc);
            await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess("HIPAA documentation has been created successfully!");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Overwrites the editable fields of an existing document and switches its content to match the
    /// requested source type.
    /// </summary>
    public async Task<ApiResult> UpdateHipaaDocumentationAsync(UpdateHipaaDocumentationRequest request)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

            var user = await _context.Users
                .Where(query => query.Id == userInfo.Id)
                .FirstOrDefaultAsync();

            if (user is null)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            // As in the read method, this lookup filters only by id and the soft-delete flag.
            var hipaaDoc = await _context.ServiceProviderHipaaDocumentations
                .Where(h => h.Id == request.Id && !h.IsDeleted)
                .FirstOrDefaultAsync();

            if (hipaaDoc is null)
                return ApiResult.ResponseNotFound("No such HIPAA documentation found against the provided id.");

            // Update basic fields
            hipaaDoc.DocumentType = request.DocumentType;
            // These assignments change the tracked entity, but SaveChangesAsync runs only at the
            // end, so any early return below leaves them unsaved.
            hipaaDoc.SourceType = request.SourceType;
            hipaaDoc.Summary = request.Summary;
            hipaaDoc.EffectiveDate = request.EffectiveDate;
            hipaaDoc.NextReviewDate = request.NextReviewDate;
            hipaaDoc.InternalNotes = request.InternalNotes;
            // Unlike creation, the status here is taken from the request.
            hipaaDoc.Status = request.Status;
            hipaaDoc.UpdatedAt = DateTime.UtcNow;

            // Handle file upload if sourceType is File
            if (request.SourceType == Shared.Enums.HipaaSourceTypeEnum.UploadedFile)
            {
                // An UploadedFile update without a new file keeps the existing stored file and its
                // name. In this branch, UrlLink and TextNote are not cleared.
                if (request.File is not null)
                {
                    var filePath = _configuration["FilePaths:HipaaDocumentation"];
                    if (string.IsNullOrWhiteSpace(filePath))
                    {
                        return ApiResult.ResponseBadRequest("File path configuration for 'HipaaDocumentation' is not set. Please configure 'FilePaths:HipaaDocumentation' in appsettings.");
                    }

                    var fileName = $"{Guid.NewGuid()}_{Path.GetFileName(request.File.FileName.Replace('\\', '/'))}";
                    var fullFilePath = Path.Combine(filePath, fileName);

                    var uploadResult = await _fileStorage.UploadFileAsync(request.File, fullFilePath);
                    if (uploadResult.Status == 200)
                    {
                        // Delete old file if exists
                        if (!string.IsNullOrWhiteSpace(hipaaDoc.FilePath))
                        {
                            // The old file is deleted only after the new upload has succeeded, so
                            // a failed upload keeps the previous file. The result of the delete
                            // call is not checked.
                            await _fileStorage.DeleteFileAsync(hipaaDoc.FilePath);
                        }

                        hipaaDoc.FilePath = fullFilePath;
                        hipaaDoc.FileName = request.File.FileName;
                    }
                    else
                    {
                        return ApiResult.ResponseServerError("Failed to upload the file. Please try again.");
                    }
                }
            }
            else if (request.SourceType == Shared.Enums.HipaaSourceTypeEnum.UrlLink)
            {
                // Switching to a link clears the file columns in the row, but it does not delete
                // the stored file from storage.
                hipaaDoc.UrlLink = request.UrlLink;
                // Clear file and text fields
                hipaaDoc.FilePath = null;
                hipaaDoc.FileName = null;
                hipaaDoc.TextNote = null;
            }
            else if (request.SourceType == Shared.Enums.HipaaSourceTypeEnum.TextNoteOnly)
            {
                // Switching to a text note clears the file and link columns. As with the link
                // branch, any stored file is left in storage.
                hipaaDoc.TextNote = request.TextNote;
                // Clear file and URL fields
                hipaaDoc.FilePath = null;
                hipaaDoc.FileName = null;
                hipaaDoc.UrlLink = null;
            }

            // This one save commits the field updates and any new file path together.
            await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess("HIPAA documentation has been updated successfully!");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
