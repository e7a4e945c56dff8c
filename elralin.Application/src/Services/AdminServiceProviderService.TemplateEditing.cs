/*
 * Holds three admin operations: updating a service-provider template, deleting one, and listing a
 * service provider's HIPAA documentation. Each reads the current user, checks that the user row
 * exists, and resolves a parent id through _extractParent. Templates and documents are then
 * matched on UserId equal to that parent id, not on the caller's own id. Template changes go
 * through the EF Core context and are written with one SaveChangesAsync call. The listing maps
 * entities with AutoMapper, then rewrites their dates using the timezone and formats read from the
 * JWT and attaches file URLs from storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Result;

namespace elralin.Application.Services
{
    #region Admin Service Provider Service
    /// <summary>
    /// Service for managing service providers
    /// </summary>
    public partial class AdminServiceProviderService : IAdminServiceProviderService, IAppService
    {
        /// <summary>
        /// Updates a service provider template with the provided details
        /// </summary>
        /// <param name="request">Template update request containing all required data</param>
        /// <returns>ApiResult indicating success or failure</returns>
        public async Task<ApiResult> UpdateTemplateAsync(UpdateTemplateRequest request)
        {
            try
            {
                // An id that has no matching Users row returns Unauthorized before any template is
                // read.
                var userInfo = _currentUser.GetCurrentUser();
                var userExists = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (userExists is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Filtering on both the id and the parent id means a template owned by another
                // parent gives the same NotFound as a missing one.
                var template = await _context.ServiceProviderTemplates
                    .FirstOrDefaultAsync(t => t.Id == request.Id && t.UserId == parentId);

                if (template is null)
                {
                    return ApiResult.ResponseNotFound("No such template found on the server!");
                }

                // The category is checked only when it changes, so resending the current category
                // id skips the lookup.
                if (template.ServiceProviderCategoryId != request.ServiceProviderCategoryId)
                {
                    var serviceProviderCategoryExists = await _context.ServiceProviderCategories
                        .AnyAsync(c => c.Id == request.ServiceProviderCategoryId && c.UserId == parentId);

                    if (!serviceProviderCategoryExists)
                    {
                        return ApiResult.ResponseNotFound("No such category found on the server or is not accessible.");
                    }

                    template.ServiceProviderCategoryId = request.ServiceProviderCategoryId;
                }

                // Title and Type are overwritten on every call, whichever branch follows.
                template.Title = request.Title;
                template.Type = request.Type;

                if (request.Type == ServiceProviderUploadTypeEnum.Create)
                {
                    // A null Body is stored as an empty string, so Create templates never hold a
                    // null Body from this path.
                    template.Body = request.Body ?? "";
                }
                else if (request.Type == ServiceProviderUploadTypeEnum.Upload && request.PdfFile != null)
                {
                    // The PDF goes under the folder configured by the "FilePaths:Signature" key,
                    // the same key used for signatures below. Path.GetFileName drops any directory
                    // part of the client's file name, so "docs/form.pdf" becomes
                    // "<guid>_form.pdf".
                    var fileUploadPath = _configuration["FilePaths:Signature"];
                    var fileUniqueId = Guid.NewGuid().ToString() + "_" + Path.GetFileName(request.PdfFile.FileName);
                    string fullFilePath = Path.Combine(fileUploadPath, fileUniqueId);

                    // The stored Body is this storage path, not a URL.
                    var response = await _fileStorage.UploadFileAsync(request.PdfFile, fullFilePath);
                    // Body is updated only when the upload returns 200. A PDF request with no
                    // file keeps the previous Body, and a failed upload ends the update with an
                    // error.
                    if (response.Status == 200)
                    {
                        template.Body = fullFilePath;
                    }
                    else
                    {
                        // This returns before SaveChangesAsync, so the title, type and category
                        // already set on the tracked entity are not written by this call.
                        return ApiResult.ResponseServerError("Failed to upload the PDF file. The template was not updated.");
                    }
                }

                // A request without a signature file keeps any stored signature and signed time.
                if (request.SenderSignature != null)
                {
                    var fileUploadPath = _configuration["FilePaths:Signature"];
                    var fileUniqueId = Guid.NewGuid().ToString() + "_" + Path.GetFileName(request.SenderSignature.FileName);
                    string fullFilePath = Path.Combine(fileUploadPath, fileUniqueId);

                    // Unlike the PDF branch, a non-200 result here does not stop the update. The
                    // signature fields simply stay as they were.
                    var response = await _fileStorage.UploadFileAsync(request.SenderSignature, fullFilePath);
                    if (response.Status == 200)
                    {
                        template.SenderSignature = fullFilePath;
                        // SenderSignedAt is taken from the request only together with a newly
                        // stored signature file.
                        template.SenderSignedAt = request.SenderSignedAt;
                    }
                }

                // The sender name is rebuilt from the user making this update, not from the
                // request. Trim removes the joining space when a part is empty, so "Ana" and ""
                // give "Ana".
                template.SenderName = (userExists.FirstName + " " + userExists.LastName).Trim();
                
                template.UpdatedAt = DateTime.UtcNow;

                // The template is already tracked from the query above, and Update marks it as
                // modified before the save.
                _context.ServiceProviderTemplates.Update(template);
                await _context.SaveChangesAsync();

                return ApiResult.ResponseSuccess("Template updated successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
                // The inner exception's message is preferred because it usually carries the
                // database error behind a save failure.
                return ApiResult.ResponseServerError((ex.InnerException != null) ? ex.InnerException.Message : ex.Message);
            }
        }

        /// <summary>
        /// Deletes a template by its ID
        /// </summary>
        /// <param name="id">Template ID to delete</param>
        /// <returns>ApiResult indicating success or failure</returns>
        public async Task<ApiResult> DeleteTemplateAsync(Guid id)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var userExists = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (userExists is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
                // Deletion uses the same parent-id scope as the update, so only templates under
                // the caller's parent can be removed.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                var template = await _context.ServiceProviderTemplates
                    .FirstOrDefaultAsync(t => t.Id == id && t.UserId == parentId);

                if (template is null)
                {
                    return ApiResult.ResponseNotFound("Template not found.");
                }

                // This is a hard delete that removes the row. The HIPAA query below instead
                // filters out rows by an IsDeleted flag.
                _context.ServiceProviderTemplates.Remove(template);
                await _context.SaveChangesAsync();

                return ApiResult.ResponseSuccess("Template deleted successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
                // Failures are handled the same way as in the update: the error is logged and a
                // server error with the innermost available message is returned.
                return ApiResult.ResponseServerError((ex.InnerException != null) ? ex.InnerException.Message : ex.Message);
            }
        }

        /// <summary>
        /// Gets all HIPAA Documentation for a specific Service Provider with file URLs and timezone-converted dates
        /// </summary>
        /// <param name="serviceProviderId">Service provider ID</param>
        /// <returns>List of HIPAA documentations with URLs and timezone conversion</returns>
        public async Task<ApiResult<List<HipaaDocumentationResponse>>> GetHipaaDocumentationsAsync(Guid serviceProviderId)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var userExists = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                
                if (userExists is null)
                {
                    // The untyped result is cast to the generic type so the method's signature
                    // holds; the same cast appears on every early return.
                    return (ApiResult<List<HipaaDocumentationResponse>>)ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // The service provider only has to exist and not be soft-deleted. The parent-id
                // scope is applied to the documents, not to the provider.
                var serviceProviderExists = await _context.ServiceProviders
                   .Where(q => q.Id == serviceProviderId && !q.IsDeleted)
                   .FirstOrDefaultAsync();

                if (serviceProviderExists is null)
                    return (ApiResult<List<HipaaDocumentationResponse>>)ApiResult.ResponseNotFound("No such service provider found against the provided id.");

                // Documents are limited to this provider, not soft-deleted, and owned by the
                // parent id. CreatedBy is loaded with them, and they are sorted newest first so
                // the response keeps that order.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                
                // Fetch HIPAA Documentations for this Service Provider
                var hipaaDocs = await _context.ServiceProviderHipaaDocumentations
                    .Where(h => h.ServiceProviderId == serviceProviderId && !h.IsDeleted && h.UserId == parentId)
                    .Include(h => h.CreatedBy)
                    .OrderByDescending(h => h.CreatedAt)
                    .ToListAsync();

                // Get all required data at once
                var userTimezone = _jwtToken.ExtractTimezone();
                // The combined value is the date format, a space, then the time format. For
                // example, "MM/dd/yyyy" and "HH:mm" give "MM/dd/yyyy HH:mm".
                var userDateFormat = _jwtToken.ExtractDateFormat();
                var userTimeFormat = _jwtToken.ExtractTimeFormat();

                // The mapper output is kept only as a base. The date fields and attachments are
                // overwritten or filled in by the loop below from the original entities.
                var response = _mapper.Map<List<HipaaDocumentationResponse>>(hipaaDocs);
                
                // Create a dictionary for quick lookup of original entities
                var hipaaDocsDict = hipaaDocs.ToDictionary(h => h.Id);
                
                // The dictionary keyed by entity Id lets each mapped item find its source entity
                // without a nested search.
                foreach (var doc in response)
                {
                    // A mapped item whose Id has no source entity keeps the mapper's values
                    // unchanged.
                    if (hipaaDocsDict.TryGetValue(doc.Id, out var originalDoc))
                    {
                        // Convert UTC dates to user timezone with user format (using mapper output)
                        var createdAtLocal = _timezoneHelper.ConvertToLocalTime(originalDoc.CreatedAt, userTimezone);
                        // The dates stored in the database are treated as UTC and shifted to the
                        // user's timezone before the three string forms are produced.
                        doc.CreatedAt = createdAtLocal.ToString($"{userDateFormat} {userTimeFormat}");
                        doc.CreatedAtDate = createdAtLocal.ToString(userDateFormat);
                        doc.CreatedAtTime = createdAtLocal.ToString(userTimeFormat);
                        
                        // Missing dates are set to null explicitly, so the mapper's output for
                        // those fields is never returned.
                        if (originalDoc.EffectiveDate.HasValue)
                        {
                            var effectiveDateLocal = _timezoneHelper.ConvertToLocalTime(originalDoc.EffectiveDate.Value, userTimezone);
                            doc.EffectiveDate = effectiveDateLocal.ToString($"{userDateFormat} {userTimeFormat}");
                            doc.EffectiveDateDate = effectiveDateLocal.ToString(userDateFormat);
                            doc.EffectiveDateTime = effectiveDateLocal.ToString(userTimeFormat);
                        }
                        else
                        {
                            doc.EffectiveDate = null;
                            doc.EffectiveDateDate = null;
                            doc.EffectiveDateTime = null;
                        }
                        
                        // The next review date follows the same pattern: converted when present,
                        // and all three fields set to null when absent.
                        if (originalDoc.NextReviewDate.HasValue)
                        {
                            var nextReviewDateLocal = _timezoneHelper.ConvertToLocalTime(originalDoc.NextReviewDate.Value, userTimezone);
                            doc.NextReviewDate = nextReviewDateLocal.ToString($"{userDateFormat} {userTimeFormat}");
                            doc.NextReviewDateDate = nextReviewDateLocal.ToString(userDateFormat);
                            doc.NextReviewDateTime = nextReviewDateLocal.ToString(userTimeFormat);
                        }
                        else
                        {
                            doc.NextReviewDate = null;
                            doc.NextReviewDateDate = null;
                            doc.NextReviewDateTime = null;
                        }
                        
                        // Generate file URL
                        if (!string.IsNullOrWhiteSpace(originalDoc.FilePath) && !string.IsNullOrWhiteSpace(originalDoc.FileName))
                        {
                            // The URL is requested with the argument 30, and each document with a
                            // file costs one awaited storage call, made one after another.
                            var documentUrl = await _fileStorage.GetFileUrlAsync(originalDoc.FilePath, 30);
                            var uploadResult = documentUrl;
                            // A non-200 result leaves the document without an attachment instead
                            // of failing the whole list.
                            if (uploadResult.Status == 200)
                            {
                                // The extension is returned without its dot, so "report.pdf" gives
                                // "pdf", and a name with no extension gives an empty string.
                                string extension = System.IO.Path.GetExtension(originalDoc.FileName)?.TrimStart('.') ?? string.Empty;
                                
                                doc.Attachments.Add(new HipaaDocumentationAttachmentResponse {
                                    Url = uploadResult.Location,
                                    FileName = originalDoc.FileName,
                                    ExtensionType = extension
                                });
                            }
                        }
                    }
                }
                
                // Returns the rewritten list, which is empty when the provider has no matching
                // documents.
                return ApiResult<List<HipaaDocumentationResponse>>.ResponseSuccess(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
                // Failures here are logged and returned the same way as in the template methods,
                // after the same cast to the generic result type.
                return (ApiResult<List<HipaaDocumentationResponse>>)ApiResult.ResponseServerError((ex.InnerException != null) ? ex.InnerException.Message : ex.Message);
            }
        }
    }
    #endregion
}
