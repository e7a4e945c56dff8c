/*
 * Reads and creates service-provider templates for the signed-in admin, with every template owned
 * by the parent id resolved from the current user rather than by the user themselves. Reading
 * loads a template by id under that parent and formats its timestamps with the timezone, date
 * format and time format taken from the token. It also turns stored file paths for the uploaded
 * PDF and the sender signature into URLs through file storage. Creating checks that the chosen
 * category belongs to the same parent, then stores either inline body text or an uploaded PDF
 * path, uploads an optional signature, and saves. Both methods catch every exception and return a
 * server error.
 */
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using elralin.Infrastructure.CloudStorage;
using elralin.Shared.Enums;

namespace elralin.Application.Services
{
    public partial class AdminServiceProviderService : IAdminServiceProviderService, IAppService
    {
        /// <summary>
        /// The query filters on id and owner together, so a template that exists but belongs to
        /// another parent gets the same NotFound as a missing id.
        /// </summary>
        public async Task<ApiResult<GetTemplateDetailsResponse>> GetAllTemplateByIdAsync(Guid id)
        {
            try
            {
                // The token identity must still match a row in Users; if it does not, the caller
                // gets Unauthorized before any template lookup.
                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue."
                );
                }

                // Templates are saved with UserId set to this parent id (see CreateTemplateAsync),
                // so users who resolve to the same parent see the same templates.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Both navigation properties are read when the response is built (category title
                // and creator name), which is why they are included here.
                var template = await _context.ServiceProviderTemplates
                                            .Include(q => q.ServiceProviderCategory)
                                            .Include(q => q.CreatedBy)
                                            .Where(t=>t.UserId == parentId && t.Id == id)
                                            .FirstOrDefaultAsync();

                if (template == null)
                {
                    return ApiResult.ResponseNotFound("No such template found!");
                }

                // Each value is used as a DateTime format string, and the combined form joins them
                // with a space; for example, "dd/MM/yyyy" and "HH:mm" give "dd/MM/yyyy HH:mm".
                var userTimezone = _jwtToken.ExtractTimezone();
                var userDateFormat = _jwtToken.ExtractDateFormat();
                var userTimeFormat = _jwtToken.ExtractTimeFormat();

                var templateResponse = new GetTemplateDetailsResponse
                {
                    Id = template.Id,
                    Title = template.Title,
                    CategoryName = template.ServiceProviderCategory.Title,
                    CreatedAt = _timezoneHelper.ConvertToLocalTime(template.CreatedAt, userTimezone)
                        .ToString($"{userDateFormat} {userTimeFormat}"),
                    CreatedAtDate = _timezoneHelper.ConvertToLocalTime(template.CreatedAt, userTimezone)
                        .ToString(userDateFormat),
                    CreatedAtTime = _timezoneHelper.ConvertToLocalTime(template.CreatedAt, userTimezone)
                        .ToString(userTimeFormat),
                    CreatedByName = (template.CreatedBy.FirstName + " " + template.CreatedBy.LastName).Trim(),
                    Type = template.Type
                };

                // What Body holds depends on Type: for Create it is the template text, and for
                // Upload it is the storage path written by CreateTemplateAsync. For any other
                // type, neither Body nor PdfUrl is filled.
                if(template.Type == ServiceProviderUploadTypeEnum.Create)
                {
                    templateResponse.Body = template.Body;
                }
                if (template.Type == ServiceProviderUploadTypeEnum.Upload)
                {
                    var result = await _fileStorage.GetFileUrlAsync(template.Body, 30);
                    // Any status other than 200 leaves PdfUrl unset, and the request still
                    // succeeds.
                    if (result.Status == 200)
                         templateResponse.PdfUrl = result.Location;
                }
                
                templateResponse.ServiceProviderCategoryId = template.ServiceProviderCategoryId;
                // The signature URL and signed-at fields are filled only when a signature path is
                // stored and its URL lookup returns 200.
                if (!string.IsNullOrWhiteSpace(template.SenderSignature))
                {
                    var result = await _fileStorage.GetFileUrlAsync(template.SenderSignature, 30);
                    if (result.Status == 200)
                    {
                        templateResponse.SignatureUrl = result.Location;
                        // If there is a signature but no timestamp, all three signed-at fields are
                        // set to null explicitly.
                        if (template.SenderSignedAt.HasValue)
                        {
                            var utcSignedAt = _timezoneHelper.ConvertToLocalTime(template.SenderSignedAt.Value, userTimezone);
                            templateResponse.SenderSignedAt = utcSignedAt.ToString($"{userDateFormat} {userTimeFormat}");
                            templateResponse.SenderSignedAtDate = utcSignedAt.ToString(userDateFormat);
                            templateResponse.SenderSignedAtTime = utcSignedAt.ToString(userTimeFormat);
                        }
                        else
                        {
                            templateResponse.SenderSignedAt = null;
                            templateResponse.SenderSignedAtDate = null;
                            templateResponse.SenderSignedAtTime = null;
                        }
                    }
                }
                return ApiResult.ResponseSuccess(templateResponse);
            }
            catch (Exception ex)
            {
                // The full exception is logged, and the response carries the inner exception's
                // message when there is one, otherwise the outer message.
                _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        public async Task<ApiResult> CreateTemplateAsync(CreateTemplateRequest request)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue."
                );
                }

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // The category lookup is limited to the same parent, so a category id from another
                // parent is reported as not existing.
                var categoryExists = await _context.ServiceProviderCategories.AnyAsync(c => c.Id == request.ServiceProviderCategoryId && c.UserId == parentId);
                if (!categoryExists)
                {
                    return ApiResult.ResponseNotFound(
                  "The provided category does not exist on the server or is not accessible."
                  );
                }

                // The template is owned by the parent and records the current user as its creator.
                // SenderName is trimmed so that an empty last name leaves no trailing space; for
                // example, "Ana" + " " + "" becomes "Ana".
                var template = new ServiceProviderTemplate
                {
                    Title = request.Title,
                    SenderName = (user.FirstName + " " + user.LastName).Trim(),
                    ServiceProviderCategoryId = request.ServiceProviderCategoryId,
                    UserId = parentId,
                    CreatedById = userInfo.Id,
                    Type = request.Type,
                };

                if (request.Type == ServiceProviderUploadTypeEnum.Create)
                {
                    // A null body is stored as an empty string.
                    template.Body = request.Body ?? "";
                }
                else if (request.Type == ServiceProviderUploadTypeEnum.Upload && request.PdfFile != null)
                {

                    // The PDF is stored under the same configured folder as signatures. The Guid
                    // prefix keeps stored names distinct when two uploads share a file name, and
                    // Path.GetFileName keeps only the name part of the client-supplied file name.
                    var directoryPath = _configuration["FilePaths:Signature"];
                    string fileName = $"{Guid.NewGuid()}_{Path.GetFileName(request.PdfFile.FileName)}";
                    string fullFilePath = Path.Combine(directoryPath, fileName);

                    var uploadResponse = await _fileStorage.UploadFileAsync(request.PdfFile, fullFilePath);

                    // If the upload fails the request fails and no template is saved.
                    if (uploadResponse.Status == 200)
                    {
                        template.Body = fullFilePath;
                    }
                    else
                    {
                        return ApiResult.ResponseServerError("Failed to upload the file. Please try again.");
                    }
                }

                // The signature upload does not depend on Type and can accompany both body kinds.
                if (request.SenderSignature != null)
                {
                    var directoryPath = _configuration["FilePaths:Signature"];
                    string fileName = $"{Guid.NewGuid()}_{Path.GetFileName(request.SenderSignature.FileName)}";
                    string fullFilePath = Path.Combine(directoryPath, fileName);

                    var uploadResponse = await _fileStorage.UploadFileAsync(request.SenderSignature, fullFilePath);

                    if (uploadResponse.Status == 200)
                    {
                        template.SenderSignature = fullFilePath;
                        // The signed-at time comes from the request, and it is stored only when
                        // the signature upload succeeds.
                        template.SenderSignedAt = request.SenderSignedAt;
                    }
                    else
                    {
                        return ApiResult.ResponseServerError("Failed to upload the file. Please try again.");
                    }
                }


                // The insert and save run only after every requested upload has returned 200, so a
                // failed upload returns earlier and no template row is written.
                await _context.ServiceProviderTemplates.AddAsync(template);
                await _context.SaveChangesAsync();
                return ApiResult.ResponseSuccess("Template created successfully.");

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
