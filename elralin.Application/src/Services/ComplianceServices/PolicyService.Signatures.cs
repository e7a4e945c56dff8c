/*
 * Deletes a policy with its dependent records, builds a download link for the policy's stored
 * document, and reads, creates and updates compliance signatures. Each operation resolves the
 * caller and maps them through _extractParent to a parent account id, which scopes the lookup of
 * the record the operation starts from. Changes are staged on the shared _context and committed by
 * a single SaveChangesAsync per write method, and a zero-row save is reported as not modified.
 * Every method except DownloadPolicyAsync catches exceptions, logs them through _logger and
 * returns a server error carrying the inner exception's message when there is one.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Domain.Entities.CertificateAggregate;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Result;

namespace elralin.Application.Services.ComplianceServices;

public partial class PolicyService : IPolicyService, IAppService
{
    /// <summary>
    /// Removes the policy along with its compliance document, its signature record, the two
    /// Signature rows that record points to, and every PolicyUsers link. Each removal is only
    /// staged until the one SaveChangesAsync at the end, so all the rows are sent in a single save
    /// instead of piecemeal.
    /// </summary>
    public async Task<ApiResult> DeleteAsync(Guid id)
    {
        try
        {
            var activeUser = await GetActiveUserAsync();
            if (activeUser is null)
                return ApiResult.ResponseUnauthorized("No active user session.");

            Guid parentId = await _extractParent.GetParentIdAsync(activeUser.Id);

            // Matching on both Id and the parent id means a policy owned by another parent returns
            // NotFound instead of being deleted. The child lookups below key only on the policy id
            // and rely on this ownership check having passed.
            var existing = await _context.Policies.FirstOrDefaultAsync(p => p.Id == id && p.UserId == parentId);
            if (existing == null)
                return ApiResult.ResponseNotFound("Policy not found.");

            // --- Delete document record ---
            var existingPolicyDocument = await _context.ComplianceDocuments
                .FirstOrDefaultAsync(p => p.PolicyId == existing.Id && p.EntityType == EntityTypeEnum.Policy);
            // Only the first matching document is removed; if several documents share this
            // PolicyId and EntityType, the others remain.
            if (existingPolicyDocument is not null)
            {
                _context.ComplianceDocuments.Remove(existingPolicyDocument);
            }

            // --- Delete associated signatures ---
            var existingPolicySignature = await _context.ComplianceSignatures
                .FirstOrDefaultAsync(p => p.EntityId == existing.Id && p.EntityTypeId == (int)EntityTypeEnum.Policy);
            if (existingPolicySignature is not null)
            {
                // The signature record holds only the ids of its sender and provider Signature
                // rows, so each row is loaded and removed separately and skipped when missing. For
                // example, a signature that was sent but never provided removes just the sender
                // row here.
                var existingPolicySenderSignature = await _context.Signatures.FirstOrDefaultAsync(p => p.Id == existingPolicySignature.SenderSignatureId);
                if (existingPolicySenderSignature != null)
                {
                    _context.Signatures.Remove(existingPolicySenderSignature);
                }

                var existingPolicyProviderSignature = await _context.Signatures.FirstOrDefaultAsync(p => p.Id == existingPolicySignature.ProviderSignatureId);
                if (existingPolicyProviderSignature != null)
                {
                    _context.Signatures.Remove(existingPolicyProviderSignature);
                }

                _context.ComplianceSignatures.Remove(existingPolicySignature);
            }

            // --- Delete policy users ---
            var policyUsers = await _context.PolicyUsers
                .Where(p => p.PolicyId == id)
                .ToListAsync();

            if (policyUsers != null && policyUsers.Any())
            {
                _context.PolicyUsers.RemoveRange(policyUsers);
            }

            // The policy is removed last among the staged changes, and SaveChangesAsync returning
            // 0 means no row was deleted, which is reported as not modified.
            _context.Policies.Remove(existing);
            if (await _context.SaveChangesAsync() == 0)
                return ApiResult.ResponseNotModified("Unable to delete policy.");

            return ApiResult.ResponseSuccess("Policy deleted successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
            // The inner exception's message is preferred because database errors from the save
            // usually carry their detail there.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Looks up the caller through _currentUser and requires a matching Users row, unlike the other
    /// methods, which use GetActiveUserAsync. There is no try/catch here, so exceptions propagate
    /// to the caller.
    /// </summary>
    public async Task<ApiResult<Responses.DownloadFileResponse>> DownloadPolicyAsync(Guid policyId)
    {
        var userInfo = _currentUser.GetCurrentUser();

        var user = await _context.Users
            .FirstOrDefaultAsync(u => u.Id == userInfo.Id);

        if (user == null)
        {
            return ApiResult<Responses.DownloadFileResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
        }
        
        Guid parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
        
        // Filtering on parentId is the ownership check: a policy id belonging to another parent
        // yields NotFound.
        var existingPolicyDocument = await _context.ComplianceDocuments
            .Where(p => p.PolicyId == policyId && p.EntityType == EntityTypeEnum.Policy && p.UserId == parentId)
            .FirstOrDefaultAsync();

        if (existingPolicyDocument is null)
            return ApiResult<Responses.DownloadFileResponse>.ResponseNotFound("File not found for given policy id.");

        var response = new Responses.DownloadFileResponse();
        // The storage key is the document's UniqueFileName, and the 30 is passed through to
        // GetFileUrlAsync unchanged.
        var fileUrlResult = await _fileStorage.GetFileUrlAsync(existingPolicyDocument.UniqueFileName, 30);
        // Only a 200 status fills Url. Any other status still returns success with Url left at its
        // default, so callers must check Url rather than the result status.
        if (fileUrlResult.Status == 200)
        {
            response.Url = fileUrlResult.Location;
        }
        return ApiResult<Responses.DownloadFileResponse>.ResponseSuccess(response);
    }
    
    public async Task<ApiResult<ICollection<Responses.ComplianceManagement.HIPPA_Compliance.ComplianceSignatureResponse>>> GetAllSignaturesAsync()
    {
        try
        {
            var user = await GetActiveUserAsync();
            if (user is null) return ApiResult<ICollection<Responses.ComplianceManagement.HIPPA_Compliance.ComplianceSignatureResponse>>.ResponseUnauthorized("No active user session.");
            Guid parentId = await _extractParent.GetParentIdAsync(user.Id);
            // Include loads the sender and provider Signature rows in the same query so the mapper
            // can fill them. The filter is only on owner, so signatures of every entity type under
            // this parent are returned.
            var items = await _context.ComplianceSignatures
                .Include(ps => ps.SenderSignature)
                .Include(ps => ps.ProviderSignature)
                .Where(ps => ps.UserId == parentId)
                .ToListAsync();

            // An empty set is reported as NotFound rather than as a successful empty collection.
            if (!items.Any()) return ApiResult<ICollection<Responses.ComplianceManagement.HIPPA_Compliance.ComplianceSignatureResponse>>.ResponseNotFound("No policy signatures found.");
            return ApiResult.ResponseSuccess(_mapper.Map<ICollection<Responses.ComplianceManagement.HIPPA_Compliance.ComplianceSignatureResponse>>(items));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
            return ApiResult<ICollection<Responses.ComplianceManagement.HIPPA_Compliance.ComplianceSignatureResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<ApiResult<Responses.ComplianceManagement.HIPPA_Compliance.ComplianceSignatureResponse>> GetSignatureByIdAsync(Guid id)
    {
        try
        {
            var user = await GetActiveUserAsync();
            if (user is null) return ApiResult<Responses.ComplianceManagement.HIPPA_Compliance.ComplianceSignatureResponse>.ResponseUnauthorized("No active user session.");
            
            Guid parentId = await _extractParent.GetParentIdAsync(user.Id);
            
            // Requiring both the id and the parent id means a valid signature id owned by another
            // parent gives NotFound.
            var item = await _context.ComplianceSignatures
                .Include(ps => ps.SenderSignature)
                .Include(ps => ps.ProviderSignature)
                .Where(ps => ps.Id == id && ps.UserId == parentId)
                .FirstOrDefaultAsync();

            if (item is null) return ApiResult<Responses.ComplianceManagement.HIPPA_Compliance.ComplianceSignatureResponse>.ResponseNotFound("Policy signature not found.");

            return ApiResult.ResponseSuccess(_mapper.Map<Responses.ComplianceManagement.HIPPA_Compliance.ComplianceSignatureResponse>(item));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
            return ApiResult<Responses.ComplianceManagement.HIPPA_Compliance.ComplianceSignatureResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<ApiResult> CreateSignatureAsync(Requests.ComplianceManagement.HIPPA_Compliance.Policy.CreatePolicySignatureRequest request)
    {
        try
        {
            // Validation runs before any user or database lookup, so an invalid request returns
            // BadRequest with the validator's errors and no query is made.
            await request.ValidateAsync();
            if (!request.IsValid) return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

            var user = await GetActiveUserAsync();
            if (user is null) return ApiResult.ResponseUnauthorized("No active user session.");
            
            Guid parentId = await _extractParent.GetParentIdAsync(user.Id);
            
            var policy = await _context.ComplianceSignatures
                .Where(p => p.EntityId == request.PolicyId && p.UserId == parentId)
                .FirstOrDefaultAsync();

            if (policy is not null)
                request.PolicyId = policy.EntityId;

            // A new signature carries only sender details. Provider fields and ProviderSignatureId
            // are left unset here and can be set later through UpdateSignatureAsync.
            var entity = new ComplianceSignature
            {
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow,
                EntityId = request.PolicyId,
                UserId = parentId,
                SenderCompany = request.SenderCompany,
                SenderName = request.SenderName,
                SentAt = request.SentAt,
                SenderSignatureId = request.SenderSignatureId
            };
            _context.ComplianceSignatures.Add(entity);
            // Both CreatedAt and UpdatedAt are taken from UtcNow, and a save that writes no row is
            // reported as not modified.
            if (await _context.SaveChangesAsync() == 0) return ApiResult.ResponseNotModified("Policy signature not created.");
            return ApiResult.ResponseSuccess("Policy signature created successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<ApiResult> UpdateSignatureAsync(Requests.ComplianceManagement.HIPPA_Compliance.Policy.UpdatePolicySignatureRequest request)
    {
        try
        {
            await request.ValidateAsync();
            if (!request.IsValid) return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

            var user = await GetActiveUserAsync();
            if (user is null) return ApiResult.ResponseUnauthorized("No active user session.");
            
            Guid parentId = await _extractParent.GetParentIdAsync(user.Id);
            
            // The record must match both the request id and the caller's parent, which keeps an
            // update from reaching another parent's signature.
            var entity = await _context.ComplianceSignatures
                .Where(ps => ps.Id == request.Id && ps.UserId == parentId)
                .FirstOrDefaultAsync();
            
            if (entity is null) return ApiResult.ResponseNotFound("Policy signature not found.");

            // --- Map updated values ---
            entity.EntityId = request.PolicyId;
            // Every field is overwritten from the request, including EntityId above and the
            // provider fields. A value the client leaves out therefore replaces the stored value
            // with whatever the request holds.
            entity.SenderCompany = request.SenderCompany;
            entity.SenderName = request.SenderName;
            entity.SentAt = request.SentAt;
            entity.SenderSignatureId = request.SenderSignatureId;
            entity.ProviderCompany = request.ProviderCompany;
            entity.ProviderName = request.ProviderName;
            entity.ProvidedAt = request.ProvidedAt;
            entity.ProviderSignatureId = request.ProviderSignatureId;
            // UpdatedAt is refreshed on each call, so even a request repeating the stored values
            // changes this row and is saved.
            entity.UpdatedAt = DateTime.UtcNow;

            // --- Save changes ---
            if (await _context.SaveChangesAsync() == 0)
                return ApiResult.ResponseNotModified("No changes detected for policy signature update.");

            return ApiResult.ResponseSuccess("Policy signature updated successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
            // Same handling as the other methods: the error is logged, and the inner message is
            // returned when present, otherwise the outer one.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
