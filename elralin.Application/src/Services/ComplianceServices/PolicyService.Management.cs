/*
 * Reads, lists, creates and updates compliance policies for the owner ID that _extractParent
 * resolves from the active user. Each public method first loads the active user and returns
 * Unauthorized when there is none, then limits every query and every new row to that parent ID.
 * Reads map Policy entities to PolicyResponse and format them with the time zone and date/time
 * formats taken from _jwtToken. Writes upload files through UploadPolicyAsync, stage
 * ComplianceDocument, Signature and ComplianceSignature rows on the shared _context, and commit
 * them all with one SaveChangesAsync call. Any exception is logged and returned as a server-error
 * result.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;
using elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.CertificateAggregate;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Enums.Training;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace elralin.Application.Services.ComplianceServices
{
    public partial class PolicyService : IPolicyService, IAppService
    {
        /// <summary>
        /// Loads one policy with its creator, category, type, document and signature pair, maps it
        /// to PolicyResponse, and fills the signature fields, using defaults where the policy has
        /// no stored signature.
        /// </summary>
        public async Task<ApiResult<PolicyResponse>> GetByIdAsync(Guid id)
        {
            try
            {
                var user = await GetActiveUserAsync();
                if (user == null)
                    return ApiResult.ResponseUnauthorized("No active user session.");
                var parentId = await _extractParent.GetParentIdAsync(user.Id);
                // The filter matches both the ID and the caller's parent ID, so a policy under
                // another owner is never returned. AsSplitQuery makes EF Core load the includes in
                // separate SQL queries instead of one wide join.
                var policy = await _context.Policies
                    .Include(x => x.CreatedBy)
                    .Include(x => x.PolicyCategory)
                    .Include(x => x.PolicyType)
                    .Include(x => x.ComplianceDocument)
                    .Include(x => x.ComplianceSignature)
                    .Where(p => p.Id == id && p.UserId == parentId)
                    .Include(p => p.ComplianceSignature.ProviderSignature)
                    .Include(p => p.ComplianceSignature.SenderSignature)
                    .Where(p => p.Id == id)
                    .AsSplitQuery()
                    .FirstOrDefaultAsync();
                // NotFound covers both a policy ID that does not exist and one that belongs to a
                // different parent ID.
                if (policy == null)
                    return ApiResult.ResponseNotFound("Policy not found.");

                var response = _mapper.Map<PolicyResponse>(policy);
                var timeZone = _jwtToken.ExtractTimezone();
                var dateFormat = _jwtToken.ExtractDateFormat();
                var timeFormat = _jwtToken.ExtractTimeFormat();
                // The single response is wrapped in a one-element collection so the same
                // formatting and file-path helpers serve both this method and the paged list.
                SetPolicyCreatedAtFormatted([response], timeZone, dateFormat, timeFormat);
                await SetFilesPaths([response]);
                // The sender and provider fields come from the stored ComplianceSignature; where it
                // holds none, from the calling user and the current UTC time. Both parties then get
                // the caller's organization name, or an empty string when the caller owns none.
                var signature = policy.ComplianceSignature;
                response.SenderCompany = signature?.SenderCompany ?? (user.OwnedOrganization != null ? user.OwnedOrganization.Name : string.Empty);
                response.SenderName = signature?.SenderName ?? (user.FirstName + " " + user.LastName).Trim();
                response.SentAt = signature?.SentAt ?? DateTime.UtcNow;
                response.ProviderCompany = signature?.ProviderCompany ?? (user.OwnedOrganization != null ? user.OwnedOrganization.Name : string.Empty);
                response.ProviderName = signature?.ProviderName ?? (user.FirstName + " " + user.LastName).Trim();
                response.ProvidedAt = signature?.ProvidedAt ?? DateTime.UtcNow;
                return ApiResult.ResponseSuccess(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
                // The inner exception's message is preferred because it usually carries the
                // database-level cause of the failure.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
        /// <summary>
        /// Returns one page of non-deleted policies owned by the caller's parent ID. The page can
        /// be narrowed to drafts or published policies and by an optional text search, and it is
        /// ordered newest first.
        /// </summary>
        public async Task<ApiResult<PagedResult<PolicyResponse>>> GetPoliciesByFilter(GetPoliciesRequest request)
        {
            try
            {
                var user = await GetActiveUserAsync();
                if (user is null)
                    return ApiResult.ResponseUnauthorized("No active user session.");
                var parentId = await _extractParent.GetParentIdAsync(user.Id);

                var query = _context.Policies
                    .Include(x => x.CreatedBy)
                    .Include(x => x.PolicyCategory)
                    .Include(x => x.PolicyType)
                    .Include(x => x.ComplianceDocument)
                    .Include(x => x.ComplianceSignature)
                    .Where(x => x.UserId == parentId && !x.IsDeleted)
                    .AsQueryable();
                // PolicyEnum.Draft selects unpublished policies, and any other value selects
                // published ones. No value returns both.
                query = request.Policy == PolicyEnum.Draft ? query.Where(x => !x.IsPublished) : query.Where(x => x.IsPublished);

                // Search runs only for non-blank text, on the column QueryType names.
                if (!string.IsNullOrWhiteSpace(request.SearchQuery))
                {
                    var search = request.SearchQuery.Trim();
                    // An unrecognised QueryType falls back to searching by policy name, so a
                    // search is never ignored. Null names and categories are excluded before
                    // Contains runs.
                    query = request.QueryType switch
                    {
                        GetPoliciesRequestQueryType.PolicyName => query.Where(x => x.PolicyName != null && x.PolicyName.Contains(search)),
                        GetPoliciesRequestQueryType.PolicyCategory => query.Where(x => x.PolicyCategory.Category != null && x.PolicyCategory.Category.Contains(search)),
                        GetPoliciesRequestQueryType.PolicyType => ApplyPolicyTypeFilter(query, search),
                        GetPoliciesRequestQueryType.AssignedTo => ApplyAssigneeTypeFilter(query, search),
                        GetPoliciesRequestQueryType.CreatedBy => query.Where(x => (x.CreatedBy.FirstName + " " + x.CreatedBy.LastName).Contains(search)),
                        _ => query.Where(x => x.PolicyName != null && x.PolicyName.Contains(search))
                    };
                }

                // Sorting happens before paging, so page 1 holds the most recently created
                // policies.
                var pagedResult = await query.OrderByDescending(x => x.CreatedAt).ToPagedResultAsync(request.PageNumber, request.PageSize);

                var timeZone = _jwtToken.ExtractTimezone();
                var dateFormat = _jwtToken.ExtractDateFormat();
                var timeFormat = _jwtToken.ExtractTimeFormat();
                // Each item is mapped and formatted on its own. SetFilesPaths is then awaited once
                // for the whole page rather than once per item.
                var policies = pagedResult.Items.Select(c =>
                {
                    var response = _mapper.Map<PolicyResponse>(c);
                    SetPolicyCreatedAtFormatted([response], timeZone, dateFormat, timeFormat);
                    return response;
                }).ToList();
                await SetFilesPaths(policies);
                // The mapped items are wrapped again with the total count, page number and page
                // size from the paged entity result, so paging metadata passes through unchanged.
                return ApiResult.ResponseSuccess(new PagedResult<PolicyResponse>(policies, pagedResult.TotalCount, pagedResult.PageNumber, pagedResult.PageSize));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Turns the search text into a set of PolicyAssigneeTypeEnum values. A value matches when
        /// its Display name, or its enum name if it has none, contains the text, ignoring case
        /// through invariant upper-casing. The query is then filtered to policies whose
        /// AssigneeType is in that set.
        /// </summary>
        private IQueryable<Policy> ApplyAssigneeTypeFilter(IQueryable<Policy> query, string search)
        {
            var upperSearch = search.ToUpperInvariant();
            var matchingAssigneeTypes = Enum.GetValues(typeof(PolicyAssigneeTypeEnum))
                .Cast<PolicyAssigneeTypeEnum>()
                .Where(e =>
                    (e.GetType().GetMember(e.ToString())[0]
                       .GetCustomAttribute<DisplayAttribute>()?.Name ?? e.ToString())
                    .ToUpperInvariant().Contains(upperSearch))
                .ToList();
            if (matchingAssigneeTypes.Any())
            {
                // A policy with no AssigneeType is treated as None. It matches only when None is
                // itself among the matched values. For example, if None's label contains the
                // search text, policies with a null AssigneeType are returned alongside those
                // stored with a matching value.
                query = query.Where(p => p.AssigneeType.HasValue && matchingAssigneeTypes.Contains(p.AssigneeType.Value) ||
                 !p.AssigneeType.HasValue && matchingAssigneeTypes.Contains(PolicyAssigneeTypeEnum.None));
            }
            else
            {
                // With no matching enum value, the query is forced to return nothing instead of
                // leaving the search unapplied.
                query = query.Where(p => false);
            }
            return query;
        }
        /// <summary>
        /// Works like the assignee filter but over PolicyTypes labels, comparing the matched enum
        /// values with each policy's TypeId. Nulls need no special case here.
        /// </summary>
        private IQueryable<Policy> ApplyPolicyTypeFilter(IQueryable<Policy> query, string search)
        {
            var upperSearch = search.ToUpperInvariant();
            var matchingTypeIds = Enum.GetValues(typeof(PolicyTypes))
                .Cast<PolicyTypes>()
                .Where(e =>
                    (e.GetType().GetMember(e.ToString())[0]
                       .GetCustomAttribute<DisplayAttribute>()?.Name ?? e.ToString())
                    .ToUpperInvariant().Contains(upperSearch))
                .ToList();
            if (matchingTypeIds.Any())
            {
                query = query.Where(p => matchingTypeIds.Contains(p.TypeId));
            }
            else
            {
                // A search that matches no type label yields an empty page rather than all
                // policies.
                query = query.Where(p => false);
            }
            return query;
        }
        /// <summary>
        /// Validates the request, then builds a new Policy under the caller's parent ID. It
        /// optionally adds an uploaded document and sender and provider signatures, and saves
        /// everything in one SaveChangesAsync call.
        /// </summary>
        public async Task<ApiResult> CreateAsync(CreatePolicyRequest request)
        {
            try
            {
                // Validation runs before the session check, so an invalid request gets BadRequest
                // even when no user is active.
                await request.ValidateAsync();
                if (!request.IsValid)
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                var user = await GetActiveUserAsync();
                if (user == null)
                    return ApiResult.ResponseUnauthorized("No active user session.");
                var parentId = await _extractParent.GetParentIdAsync(user.Id);
                string uniqueFileName = string.Empty;
                string originalFileName = string.Empty;

                // This row starts empty and is only added to the context later if at least one
                // signature branch below fills it.
                var compSignature = new ComplianceSignature();

                var policy = new Policy
                {
                    PolicyName = request.PolicyName,
                    PolicyDetail = request.PolicyDetail,
                    Progress = request.Progress,
                    PolicyCategoryId = request.PolicyCategoryId,
                    IsPublished = request.IsPublished,
                    CreatedById = user.Id,
                    TypeId = request.TypeId,
                    UserId = parentId,
                };

                // IsUploadedDocument is true only when an upload returned both file names. If a
                // document was sent but UploadPolicyAsync returned an empty name, the flag keeps
                // the Policy default.
                if (request.PolicyDocument != null)
                {
                    (uniqueFileName, originalFileName) = await UploadPolicyAsync(request.PolicyDocument);
                    // The document row is created only when both the stored unique name and the
                    // original name came back non-empty.
                    if (!string.IsNullOrEmpty(uniqueFileName) && !string.IsNullOrEmpty(originalFileName))
                    {
                        policy.IsUploadedDocument = true;
                        var policyDoc = new ComplianceDocument
                        {
                            CreatedById = user.Id,
                            FileName = originalFileName,
                            UniqueFileName = uniqueFileName,
                            PolicyId = policy.Id,
                            EntityType = EntityTypeEnum.Policy,
                            UserId = parentId
                        };
                        _context.ComplianceDocuments.Add(policyDoc);
                    }
                }
                else
                {
                    policy.IsUploadedDocument = false;
                }
                // A sender entry counts only when it includes a signature file. Company, name and
                // time alone are ignored.
                if (request.SenderSignature != null && request.SenderSignature.Signature != null)
                {
                    (uniqueFileName, originalFileName) = await UploadPolicyAsync(request.SenderSignature.Signature);
                    var document = new Signature
                    {
                        Path = uniqueFileName,
                        UserId = user.Id
                    };
                    _context.Signatures.Add(document);
                    compSignature.SenderCompany = request.SenderSignature.Company;
                    compSignature.SenderName = request.SenderSignature.Name;
                    // The ComplianceSignature points to the newly staged Signature by its Id. Both
                    // rows are committed together by the single SaveChangesAsync below.
                    compSignature.SenderSignatureId = document.Id;
                    compSignature.SentAt = request.SenderSignature.At;
                    compSignature.EntityId = policy.Id;
                    compSignature.EntityTypeId = (int)EntityTypeEnum.Policy;
                    compSignature.CreatedById = user.Id;
                }
                if (request.ProviderSignature != null && request.ProviderSignature.Signature != null)
                {
                    (uniqueFileName, originalFileName) = await UploadPolicyAsync(request.ProviderSignature.Signature);
                    var document = new Signature
                    {
                        Path = uniqueFileName,
                        UserId = user.Id
                    };
                    _context.Signatures.Add(document);
                    compSignature.ProviderCompany = request.ProviderSignature.Company;
                    compSignature.ProviderName = request.ProviderSignature.Name;
                    compSignature.ProviderSignatureId = document.Id;
                    compSignature.ProvidedAt = request.ProviderSignature.At;
                    compSignature.EntityId = policy.Id;
                    compSignature.EntityTypeId = (int)EntityTypeEnum.Policy;
                    compSignature.CreatedById = user.Id;
                }
                // EntityId is set only inside the sender or provider branch, so this checks
                // whether either signature was supplied before adding the row.
                if (compSignature.EntityId != Guid.Empty)
                {
                    compSignature.UserId = parentId;
                    _context.ComplianceSignatures.Add(compSignature);
                }
                _context.Policies.Add(policy);
                // One save commits the policy, its document and its signature rows together. A
                // result of zero or less is reported as NotModified, not as success.
                var saveResult = await _context.SaveChangesAsync();
                if (saveResult <= 0)
                    return ApiResult.ResponseNotModified("Policy not created.");
                return ApiResult.ResponseSuccess("Policy created successfully.");

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Overwrites a policy's editable fields, replaces its uploaded document when a new file is
        /// named, and replaces sender or provider signature files on its existing signature row.
        /// All of it is saved in one SaveChangesAsync call.
        /// </summary>
        public async Task<ApiResult> UpdateAsync(UpdatePolicyRequest request)
        {
            try
            {
                await request.ValidateAsync();
                if (!request.IsValid)
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                var user = await GetActiveUserAsync();
                if (user == null)
                    return ApiResult.ResponseUnauthorized("No active user session.");
                var parentId = await _extractParent.GetParentIdAsync(user.Id);
                // The lookup matches both the ID and the caller's parent ID, so a policy under
                // another owner reports NotFound.
                var existing = await _context.Policies.Where(p => p.Id == request.Id && p.UserId == parentId).FirstOrDefaultAsync();
                if (existing == null)
                    return ApiResult.ResponseNotFound("Policy not found.");

                // These fields are copied over unconditionally, so a null or default value in the
                // request replaces the stored value.
                existing.PolicyName = request.PolicyName;
                existing.PolicyDetail = request.PolicyDetail;
                existing.Progress = request.Progress;
                existing.PolicyCategoryId = request.PolicyCategoryId;
                existing.IsPublished = request.IsPublished;
                existing.TypeId = request.TypeId;


                string uniqueFileName = string.Empty;
                string originalFileName = string.Empty;
                // A replacement happens only when the incoming file has a non-empty Name.
                // Otherwise the existing document and IsUploadedDocument stay as they are.
                if ((!string.IsNullOrEmpty(request.PolicyDocument?.Name)))
                {
                    var doc = await _context.ComplianceDocuments.FirstOrDefaultAsync(x => x.PolicyId == existing.Id && x.EntityType == EntityTypeEnum.Policy);
                    // The old document row is marked for removal before uploading. If the upload
                    // then returns an empty name, no new row is added and the removal still goes
                    // through on save.
                    if (doc != null)
                        _context.ComplianceDocuments.Remove(doc);
                    (uniqueFileName, originalFileName) = await UploadPolicyAsync(request.PolicyDocument);
                    if (!string.IsNullOrEmpty(uniqueFileName) && !string.IsNullOrEmpty(originalFileName))
                    {
                        existing.IsUploadedDocument = true;
                        var policyDoc = new ComplianceDocument
                        {
                            CreatedById = user.Id,
                            FileName = originalFileName,
                            UniqueFileName = uniqueFileName,
                            PolicyId = existing.Id,
                            EntityType = EntityTypeEnum.Policy,
                            UserId = parentId
                        };
                        _context.ComplianceDocuments.Add(policyDoc);
                    }
                }

                // Only an existing ComplianceSignature for this policy and parent ID is changed.
                // This method never creates one, so signatures sent for a policy without one are
                // not stored.
                var existingCompSignature = await _context.ComplianceSignatures
                   .Where(p => p.EntityId == request.Id && p.EntityTypeId == (int)EntityTypeEnum.Policy && p.UserId == parentId)
                   .FirstOrDefaultAsync();
                if (existingCompSignature != null)
                {
                    if (request.SenderSignature != null && request.SenderSignature.Signature != null)
                    {
                        // A previous sender Signature row is deleted only when the stored ID is
                        // neither null nor Guid.Empty and the row is still found.
                        if (existingCompSignature.SenderSignatureId != null && existingCompSignature.SenderSignatureId != Guid.Empty)
                        {
                            var document = await _context.Signatures.FirstOrDefaultAsync(p => p.Id == existingCompSignature.SenderSignatureId);
                            if (document != null)
                                _context.Signatures.Remove(document);
                        }
                        (uniqueFileName, originalFileName) = await UploadPolicyAsync(request.SenderSignature.Signature);
                        var document1 = new Signature
                        {
                            Path = uniqueFileName,
                            UserId = user.Id
                        };
                        // The new Signature is staged and its Id linked, replacing the old
                        // reference. Company, name and time are also taken from the request.
                        _context.Signatures.Add(document1);
                        existingCompSignature.SenderCompany = request.SenderSignature.Company;
                        existingCompSignature.SenderName = request.SenderSignature.Name;
                        existingCompSignature.SenderSignatureId = document1.Id;
                        existingCompSignature.SentAt = request.SenderSignature.At;
                        existingCompSignature.EntityId = request.Id;
                        existingCompSignature.EntityTypeId = (int)EntityTypeEnum.Policy;
                    }
                    if (request.ProviderSignature != null && request.ProviderSignature.Signature != null)
                    {
                        // Uses the same replace-then-link steps as the sender branch, applied to
                        // the provider's signature ID.
                        if (existingCompSignature.ProviderSignatureId != null && existingCompSignature.ProviderSignatureId != Guid.Empty)
                        {
                            var document = await _context.Signatures.FirstOrDefaultAsync(p => p.Id == existingCompSignature.ProviderSignatureId);
                            if (document != null)
                                _context.Signatures.Remove(document);
                        }
                        (uniqueFileName, originalFileName) = await UploadPolicyAsync(request.ProviderSignature.Signature);
                        var document1 = new Signature
                        {
                            Path = uniqueFileName,
                            UserId = user.Id
                        };
                        _context.Signatures.Add(document1);
                        existingCompSignature.ProviderCompany = request.ProviderSignature.Company;
                        existingCompSignature.ProviderName = request.ProviderSignature.Name;
                        existingCompSignature.ProviderSignatureId = document1.Id;
                        existingCompSignature.ProvidedAt = request.ProviderSignature.At;
                        existingCompSignature.EntityId = request.Id;
                        existingCompSignature.EntityTypeId = (int)EntityTypeEnum.Policy;
                        // Only the provider branch reassigns CreatedById on the signature row to
                        // the current user.
                        existingCompSignature.CreatedById = user.Id;
                    }
                    // Update marks the whole signature row as modified, so every column is written
                    // on save, not only the ones changed above.
                    _context.ComplianceSignatures.Update(existingCompSignature);
                }
                // Update marks every Policy column as modified, so the save normally reports at
                // least one row even when the request repeats the stored values.
                _context.Policies.Update(existing);
                var saveResult = await _context.SaveChangesAsync();
                // A zero-row save result is returned as NotModified with a "no changes" message
                // rather than as an error.
                if (saveResult <= 0)
                    return ApiResult.ResponseNotModified("No changes detected for policy update.");
                return ApiResult.ResponseSuccess("Policy updated successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
