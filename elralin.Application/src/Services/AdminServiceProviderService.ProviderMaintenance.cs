/*
 * Admin-side upkeep of service providers: editing a provider, attaching and removing its
 * documents, soft-deleting it, and paging through agreements. Every method first loads the current
 * session user from the database, then resolves a parent id with `_extractParent`. Each read or
 * write is filtered on `UserId == parentId`, so a record stored under a different parent is
 * reported as not found. Database changes are tracked on `_context` and written with a single
 * `SaveChangesAsync` per call. Any exception is logged and returned as a server-error result
 * instead of being thrown.
 */
using AutoMapper;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Extensions;
using elralin.Shared.Enums;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using elralin.Shared.Enums.ComplianceManagement;
using System.Linq.Expressions;
using ErrorList = elralin.Shared.Result.ErrorList;
using System.Text.Json;

namespace elralin.Application.Services;

public partial class AdminServiceProviderService : IAdminServiceProviderService, IAppService
{
    public async Task<ApiResult> UpdateProviderAsync(UpdateServiceProviderDetailRequest request)
    {
        try
        {
            // Validation must run before `IsValid` is read, because `IsValid` and
            // `ValidationResult` reflect the outcome of this call.
            await request.ValidateAsync();

            if (!request.IsValid)
            {
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
            }

            CurrentUser userInfo = this._currentUser.GetCurrentUser();
            // A null result means the session's user id no longer matches a stored user. That case
            // returns Unauthorized before any provider data is read.
            User? user = await this._context.Users.Where<User>((Expression<Func<User, bool>>)(query => query.Id == userInfo.Id)).FirstOrDefaultAsync();
            var isUserValid = user == null ? false : true;
            if (!isUserValid)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            // The parent id, not the caller's own id, is the owner key that provider, document and
            // agreement rows are stored and matched under.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // Matching both the id and the parent means a valid id owned by another parent gives
            // the same NotFound as an unknown id.
            var existingProvider = await _context.ServiceProviders
                .Where(q => q.Id == request.Id && q.UserId == parentId)
                .FirstOrDefaultAsync();

            if (existingProvider == null)
                return ApiResult.ResponseNotFound("No service provider found on the server!");

            // The risk level is recomputed from the incoming sensitivity and exposure on every
            // update. The stored value therefore always matches the two fields written below, and
            // no risk level is taken from the request.
            var calculatedRiskLevel = CalculateServiceProviderRiskLevel(request.DataSensitivity, request.PotentialRecordsExposure);

            existingProvider.Name = request.Name;
            existingProvider.Type = request.Type;
            existingProvider.DataSensitivity = request.DataSensitivity;
            existingProvider.PotentialRecordsExposure = request.PotentialRecordsExposure;
            existingProvider.RiskLevel = calculatedRiskLevel;
            existingProvider.Email = request.Email;
            existingProvider.FirstName = request.FirstName;
            // Optional text fields that are empty or whitespace are stored as null rather than as
            // blank strings. For example, a Phone of "  " is saved as null. Name, Email and
            // FirstName are copied exactly as sent.
            existingProvider.LastName = !string.IsNullOrWhiteSpace(request.LastName) ? request.LastName : null;
            existingProvider.Phone = !string.IsNullOrWhiteSpace(request.Phone) ? request.Phone : null;
            existingProvider.CountryCode = !string.IsNullOrWhiteSpace(request.CountryCode) ? request.CountryCode : null;
            existingProvider.IsBusinessAssociate = request.IsBusinessAssociate;
            existingProvider.AgreementType = request.AgreementType;
            // This is the same parent id the lookup matched on, so the assignment leaves ownership
            // unchanged.
            existingProvider.UserId = parentId;
            existingProvider.Website = !string.IsNullOrWhiteSpace(request.Website) ? request.Website : null;
            existingProvider.ServiceProvided = !string.IsNullOrWhiteSpace(request.ServiceProvided) ? request.ServiceProvided : null;
            existingProvider.DataStored = !string.IsNullOrWhiteSpace(request.DataStored) ? request.DataStored : null;

            await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess("You have successfully updated the service provider!");
        }
        catch (Exception ex)
        {
            // The error message returned is the immediate inner exception's message when there is
            // one, which for a wrapped database error is usually the more specific text. Otherwise
            // the outer message is used.
            _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<ApiResult> UploadDocumentAsync(UploadServiceProviderDocRequest request)
    {
        try
        {
            CurrentUser userInfo = this._currentUser.GetCurrentUser();
            User? user = await this._context.Users.Where<User>((Expression<Func<User, bool>>)(query => query.Id == userInfo.Id)).FirstOrDefaultAsync();
            var isUserValid = user == null ? false : true;
            if (!isUserValid)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var serviceProvider = await _context.ServiceProviders
                .Where(q => q.Id == request.ServiceProviderId && q.UserId == parentId)
                .FirstOrDefaultAsync();

            if (serviceProvider == null)
                return ApiResult.ResponseNotFound("Sorry! No such service provider found against the provided id.");

            // Each file gets its own document row. Rows are only added to the context inside the
            // loop, so a failed upload returns before `SaveChangesAsync` and no rows from this
            // request are saved. An empty file collection saves nothing and still reports success.
            foreach (var docFile in request.DocFiles)
            {
                ServiceProviderDocument serviceProviderDoc = new ServiceProviderDocument();
                serviceProviderDoc.ServiceProviderId = serviceProvider.Id;
                serviceProviderDoc.CreatedById = user.Id;
                serviceProviderDoc.UserId = parentId;
                // Documents uploaded through this method are always typed as Other.
                serviceProviderDoc.DocumentType = ServiceProviderDocumentTypeEnum.Other;

                // This is read from configuration on every iteration. If the key is absent,
                // `Path.Combine` throws on the null base path, and the exception ends up as a
                // server-error result.
                var basePath = _configuration[@"FilePaths:ServiceProviderDocs"];
                // Backslashes are turned into forward slashes first, because `Path.GetFileName`
                // splits only on '/' on some platforms. This way a client name like
                // "C:\docs\a.pdf" still reduces to "a.pdf".
                var storedFileName = Path.GetFileName(docFile.FileName.Replace('\\', '/'));
                // The GUID prefix keeps two uploads with the same original name from sharing a
                // storage path. For example, "a.pdf" becomes "<guid>_a.pdf".
                var uniqueName = $"{Guid.NewGuid()}_{storedFileName}";
                var fullFilePath = Path.Combine(basePath, uniqueName);

                var uploadResult = await _fileStorage.UploadFileAsync(docFile, fullFilePath);
                // Only a status of exactly 200 counts as a successful upload. Any other status
                // stops the whole request.
                if (uploadResult.Status == 200)
                {
                    // The extension keeps its leading dot, e.g. ".pdf". FileName keeps the
                    // client's original name, while FilePath holds the unique storage path built
                    // above.
                    var fileTypeWithDot = Path.GetExtension(docFile.FileName);

                    serviceProviderDoc.FileType = fileTypeWithDot;
                    serviceProviderDoc.FileName = docFile.FileName;
                    serviceProviderDoc.FilePath = fullFilePath;
                }
                else
                {
                    return ApiResult.ResponseServerError("The document could not be uploaded. Please try again.");
                }

                _context.ServiceProviderDocuments.Add(serviceProviderDoc);
            }

            await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess("Congrats! You have successfully uploaded the documents!");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<ApiResult> DeleteUploadedDocumentAsync(Guid id)
    {

        try
        {
            CurrentUser userInfo = this._currentUser.GetCurrentUser();
            User? user = await this._context.Users.Where<User>((Expression<Func<User, bool>>)(query => query.Id == userInfo.Id)).FirstOrDefaultAsync();
            var isUserValid = user == null ? false : true;
            if (!isUserValid)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // Documents are looked up by their own id together with the parent. The provider they
            // belong to is not checked here.
            var serviceProviderDoc = await _context.ServiceProviderDocuments
                .Where(q => q.Id == id && q.UserId == parentId)
                .FirstOrDefaultAsync();

            if (serviceProviderDoc == null)
                return ApiResult.ResponseNotFound("No such service provider doc found on the server!");

            // Only the tracked database row is removed here. This method makes no call to
            // `_fileStorage`.
            _context.ServiceProviderDocuments.Remove(serviceProviderDoc);

            await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess("Congrats! You have successfully removed the uploaded document!");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<ApiResult> RemoveProviderAsync(Guid id)
    {
        try
        {
            CurrentUser userInfo = this._currentUser.GetCurrentUser();
            User? user = await this._context.Users.Where<User>((Expression<Func<User, bool>>)(query => query.Id == userInfo.Id)).FirstOrDefaultAsync();
            var isUserValid = user == null ? false : true;
            if (!isUserValid)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var existingProvider = await _context.ServiceProviders
                .Where(q => q.Id == id && q.UserId == parentId)
                .FirstOrDefaultAsync();

            if (existingProvider == null)
                return ApiResult.ResponseNotFound("No such service provider found against the provided id.");

            // This is a soft delete: the row stays in the table with its flag set, and its
            // documents and agreements are not changed here.
            existingProvider.IsDeleted = true;
            await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess("You have successfully deleted the service provider.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }


    public async Task<ApiResult<PagedResult<GetAgreementListResponse>>> GetAllAgreementsAsync(GetServiceProviderRequest request)
    {
        try
        {
            CurrentUser userInfo = this._currentUser.GetCurrentUser();
            User? user = await this._context.Users.Where<User>((Expression<Func<User, bool>>)(query => query.Id == userInfo.Id)).FirstOrDefaultAsync();
            var isUserValid = user == null ? false : true;
            if (!isUserValid)
                return (ApiResult<PagedResult<GetAgreementListResponse>>)ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // Agreements are sorted newest first by CreatedAt before paging, so page boundaries
            // follow creation order. Include loads each agreement's ServiceProvider with it so the
            // mapping below can read it.
            var response = await _context.Agreements
                                    .Where(q => q.UserId == parentId)
                                    .Include(q => q.ServiceProvider)
                                    .OrderByDescending(q => q.CreatedAt)
                                    .ToPagedResultAsync(request.PageNumber, request.PageSize);

            // A page with no items is returned as NotFound rather than as an empty successful
            // page.
            if (response.Items.Count == 0)
                return (ApiResult<PagedResult<GetAgreementListResponse>>)ApiResult.ResponseNotFound(message: "No agreements found on the server!");

            // Only the items are mapped to response objects. The total count, page number and page
            // size are copied unchanged from the entity page into the new PagedResult.
            return ApiResult.ResponseSuccess(new PagedResult<GetAgreementListResponse>(items: _mapper.Map<List<GetAgreementListResponse>>(response.Items),
                                                                               totalCount: response.TotalCount,
                                                                               pageNumber: response.PageNumber,
                                                                               pageSize: response.PageSize));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
            return (ApiResult<PagedResult<GetAgreementListResponse>>)ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

}
