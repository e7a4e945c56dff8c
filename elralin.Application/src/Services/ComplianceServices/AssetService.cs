/*
 * Manages hardware and software compliance assets through Entity Framework, scoped to the
 * signed-in user's parent account. Each public method first reloads the caller's User row and maps
 * it to a parent id through the extract-parent service. It then reads or writes only Asset rows
 * whose UserId equals that parent id. Create and update compute RiskLevel on the server: a
 * hardware or software safeguard adjustment is summed with sensitivity, storage, record-count and
 * impact scores. Files are media attachments keyed by asset id and an index; index 1 holds the
 * HIPAA agreement written by AddHipaaAgreementAsync, and create and update number general files
 * from 2 or from above the highest kept index. Each public method catches exceptions and returns
 * them as an ApiResult server error.
 */
using AutoMapper;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;
using elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Services.ComplianceServices;

/// <summary>
/// All fields are readonly injected services, so no state carries between calls; every call
/// re-resolves the current user and parent id.
/// </summary>
public class AssetService : IAssetService, IAppService
{
    /// <summary>
    /// Only the Id of the returned user is read, to find the matching User row.
    /// </summary>
    private readonly ICurrentUserProvider _currentUser;
    private readonly DatabaseContext _context;
    private readonly IMapper _mapper;
    /// <summary>
    /// Callers pass an owner id, the "ComplianceFiles" argument, a file and an index; the HIPAA
    /// agreement uses index 1 and general files use higher indexes.
    /// </summary>
    private readonly IMediaAttachmentUploadService _mediaAttachmentService;
    /// <summary>
    /// Maps the acting user's id to the parent id that owns assets; every Asset query filters
    /// UserId by this value, so users under the same parent see and edit the same assets.
    /// </summary>
    private readonly IExtractParentService _extractParent;
    /// <summary>
    /// Used directly only to delete removed attachment files in UpdateAsync and to produce a URL
    /// for the HIPAA agreement.
    /// </summary>
    private readonly IFileStorageService _fileStorage;
    
    private readonly ILogger<AssetService> _logger;

    public AssetService(
        ICurrentUserProvider currentUser,
        DatabaseContext context,
        IMapper mapper,
        IMediaAttachmentUploadService mediaAttachmentService,
        IExtractParentService extractParent,
        IFileStorageService fileStorage,
        ILogger<AssetService> logger)
    {
        _currentUser = currentUser;
        _context = context;
        _mapper = mapper;
        _mediaAttachmentService = mediaAttachmentService;
        _extractParent = extractParent;
        _fileStorage = fileStorage;
        
        _logger = logger;
    }

    /// <summary>
    /// Looks the caller up in the database, so an identity with no matching User row yields null,
    /// which each public method turns into an Unauthorized result.
    /// </summary>
    private async Task<User?> GetActiveUserAsync()
    {
        var userInfo = _currentUser.GetCurrentUser();
        return await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
    }

    /// <summary>
    /// Builds one query by stacking optional filters that all narrow the set together, then orders
    /// and pages it in the database; an empty page is reported as NotFound rather than as an empty
    /// success.
    /// </summary>
    public async Task<ApiResult<PagedResult<AssetResponse>>> GetAllAsync(
        GetAllAssetsRequest request)
    {
        try
        {
            var activeUser = await GetActiveUserAsync();
            if (activeUser is null)
            {
                return ApiResult.ResponseUnauthorized("No active user session.");
            }

            // Scoping uses the parent id, not the user's own id, so assets created by any user
            // under the same parent are listed.
            var parentId = await _extractParent.GetParentIdAsync(activeUser.Id);

            // The includes bring the creator and each link's Location into the entities that are
            // later handed to the mapper.
            var query = _context.Assets
                .Include(a => a.CreatedBy)
                .Include(a => a.AssetLocations)
                .ThenInclude(al => al.Location)
                .Where(a => a.UserId == parentId);

            // Filter by inventory type (checkbox filter)
            if (request.InventoryType == InventoryTypes.SoftwareInventory)
            {
                // InventoryTypes values are compared directly with AssetTypeId as integers; any
                // InventoryType other than these two leaves both kinds of asset in the set.
                query = query.Where(p => p.AssetTypeId == (int)InventoryTypes.SoftwareInventory);
            }
            else if (request.InventoryType == InventoryTypes.HardwareInventory)
            {
                query = query.Where(p => p.AssetTypeId == (int)InventoryTypes.HardwareInventory);
            }

            // Text-based query (QueryType)
            if (request.QueryType != Shared.Enums.ComplianceManagement.GetAllAssetsRequestQueryType.All
                && !string.IsNullOrWhiteSpace(request.SearchQuery))
            {
                // SearchQuery is trimmed and wrapped in % so LIKE matches anywhere in the value;
                // QueryType All or a blank SearchQuery skips text search. For RiskLevel the text
                // is matched against a fixed label per level: "o" keeps Medium ("Moderate") and
                // Low assets, "Hig" keeps only High. InventoryId is converted to text, so "12"
                // matches any id whose text contains 12, such as 120 or 3125.
                query = request.QueryType switch
                {
                    Shared.Enums.ComplianceManagement.GetAllAssetsRequestQueryType.RiskLevel => query.Where(p =>
                        (p.RiskLevel == RiskLevel.High && EF.Functions.Like("High", $"%{request.SearchQuery.Trim()}%")) ||
                        (p.RiskLevel == RiskLevel.Medium && EF.Functions.Like("Moderate", $"%{request.SearchQuery.Trim()}%")) ||
                        (p.RiskLevel == RiskLevel.Low && EF.Functions.Like("Low", $"%{request.SearchQuery.Trim()}%"))),

                    Shared.Enums.ComplianceManagement.GetAllAssetsRequestQueryType.Locations => query.Where(p =>
                        p.AssetLocations.Any(x => EF.Functions.Like(x.Location.Name, $"%{request.SearchQuery.Trim()}%"))),

                    Shared.Enums.ComplianceManagement.GetAllAssetsRequestQueryType.AssetName => query.Where(p =>
                        EF.Functions.Like(p.Name, $"%{request.SearchQuery.Trim()}%")),

                    Shared.Enums.ComplianceManagement.GetAllAssetsRequestQueryType.InventoryId => query.Where(p =>
                        p.InventoryId.HasValue && EF.Functions.Like(p.InventoryId.Value.ToString(), $"%{request.SearchQuery.Trim()}%")),

                    _ => query
                };
            }

            // Filters
            if (request.QueryType == Shared.Enums.ComplianceManagement.GetAllAssetsRequestQueryType.Type)
            {
                // With QueryType Type a type filter applies only when it matches the chosen
                // InventoryType, and the type filters further down are skipped for this QueryType;
                // a HardwareType sent with a software or absent InventoryType therefore has no
                // effect.
                if (request.InventoryType == InventoryTypes.HardwareInventory && request.HardwareType != null)
                {
                    query = query.Where(p => p.HardwareTypeId == (int?)request.HardwareType);
                }
                else if (request.InventoryType == InventoryTypes.SoftwareInventory && request.SoftwareSystemType != null)
                {
                    query = query.Where(p => p.SoftwareSystemTypeId == (int?)request.SoftwareSystemType);
                }
            }

            // Keeps assets linked to at least one of the given locations; Contains on the
            // request's list is translated into an IN condition.
            if (request.LocationIds != null && request.LocationIds.Any())
            {
                query = query.Where(p => p.AssetLocations.Any(x => request.LocationIds.Contains(x.LocationId)));
            }

            if (request.RiskLevel != null)
            {
                // Both sides are compared as integers, so the request value must use the same
                // numbering as the entity's RiskLevel.
                query = query.Where(p => (int)p.RiskLevel == (int)request.RiskLevel.Value);
            }

            // For every QueryType other than Type, HardwareType and SoftwareSystemType act as
            // plain filters whatever the InventoryType; sending both keeps only assets that carry
            // both ids.
            if (request.QueryType != Shared.Enums.ComplianceManagement.GetAllAssetsRequestQueryType.Type && 
                request.HardwareType != null)
            {
                query = query.Where(p => p.HardwareTypeId == (int?)request.HardwareType);
            }

            if (request.QueryType != Shared.Enums.ComplianceManagement.GetAllAssetsRequestQueryType.Type &&
                request.SoftwareSystemType != null)
            {
                query = query.Where(p => p.SoftwareSystemTypeId == (int?)request.SoftwareSystemType);
            }

            if (request.HostingEnvironment != null)
            {
                // This filter and the ownership and HIPAA status filters below compare nullable
                // integer casts, so an asset with a null column never matches a filter that is
                // set.
                query = query.Where(p => (int?)p.HostingEnvironment == (int?)request.HostingEnvironment);
            }

            if (request.SystemOwnershipType != null)
            {
                query = query.Where(p => (int?)p.SystemOwnershipType == (int?)request.SystemOwnershipType);
            }

            if (request.HipaaAgreementStatus != null)
            {
                query = query.Where(p => (int?)p.HipaaAgreementStatus == (int?)request.HipaaAgreementStatus);
            }

            // Order by risk level: High (2), Moderate (1), Low (0) - highest first
            // Then by name for consistent ordering
            query = query.OrderBy(q => q.RiskLevel == RiskLevel.High ? 0 : q.RiskLevel == RiskLevel.Medium ? 1 : 2)
                         .ThenBy(q => q.Name);

            // PageNumber and PageSize go to the paging helper unchanged; the counts in the
            // response come from the paged result, not from the request.
            var assets = await query.ToPagedResultAsync(request.PageNumber, request.PageSize);
            // When the filters or the page number leave no items, the caller gets a not-found
            // result instead of an empty list.
            if (!assets.Items.Any())
            {
                return ApiResult.ResponseNotFound("No assets found.");
            }

            // Only the page items are mapped to AssetResponse; total count, page number and page
            // size are copied from the entity page.
            return ApiResult.ResponseSuccess(new PagedResult<AssetResponse>(
                _mapper.Map<List<AssetResponse>>(assets.Items),
                assets.TotalCount,
                assets.PageNumber,
                assets.PageSize));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AssetService: {Message}", ex.Message);
            // The inner exception's message is preferred when present, which surfaces the database
            // error beneath an Entity Framework update exception.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Uses the same parent-scoped lookup as the list, so a missing id and an asset under another
    /// parent both return the same NotFound.
    /// </summary>
    public async Task<ApiResult<AssetDetailResponse>> GetByIdAsync(Guid id)
    {
        try
        {
            var activeUser = await GetActiveUserAsync();
            if (activeUser is null)
            {
                return ApiResult.ResponseUnauthorized("No active user session.");
            }

            var parentId = await _extractParent.GetParentIdAsync(activeUser.Id);

            var asset = await _context.Assets
                .Include(a => a.CreatedBy)
                .Include(a => a.AssetLocations)
                .ThenInclude(al => al.Location)
                .FirstOrDefaultAsync(a => a.Id == id && a.UserId == parentId);

            if (asset is null)
            {
                return ApiResult.ResponseNotFound("Asset not found.");
            }

            var response = _mapper.Map<AssetDetailResponse>(asset);
            // Attachments are fetched by asset id through the media service and replace the mapped
            // Attachments only when at least one exists; otherwise the mapped value stays.
            var attachments = await _mediaAttachmentService.GetAttachmentsForAsync<Asset>(id);
            if (attachments != null && attachments.Any())
            {
                // Index is copied so clients can tell the slots apart, index 1 being the slot
                // AddHipaaAgreementAsync writes the agreement to.
                response.Attachments = attachments.Select(a => new AssetAttachmentResponse
                {
                    Id = a.Id,
                    FilePath = a.FilePath,
                    Index = a.Index,
                    CreatedAt = a.CreatedAt
                }).ToList();
            }

            return ApiResult.ResponseSuccess(response);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AssetService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// The edit view loads only the location links, without Location or CreatedBy; attachments are
    /// added the same way as in GetByIdAsync.
    /// </summary>
    public async Task<ApiResult<AssetForEditResponse>> GetByIdForEditAsync(Guid id)
    {
        try
        {
            var activeUser = await GetActiveUserAsync();
            if (activeUser is null)
            {
                return ApiResult.ResponseUnauthorized("No active user session.");
            }

            var parentId = await _extractParent.GetParentIdAsync(activeUser.Id);

            var asset = await _context.Assets
                .Include(a => a.AssetLocations)
                .FirstOrDefaultAsync(a => a.Id == id && a.UserId == parentId);

            if (asset is null)
            {
                return ApiResult.ResponseNotFound("Asset not found.");
            }

            var response = _mapper.Map<AssetForEditResponse>(asset);
            var attachments = await _mediaAttachmentService.GetAttachmentsForAsync<Asset>(id);
            if (attachments != null && attachments.Any())
            {
                // The attachment ids returned here are what UpdateAsync expects back in
                // ExistingAttachmentIds for the files the client wants to keep.
                response.Attachments = attachments.Select(a => new AssetAttachmentResponse
                {
                    Id = a.Id,
                    FilePath = a.FilePath,
                    Index = a.Index,
                    CreatedAt = a.CreatedAt
                }).ToList();
            }

            return ApiResult.ResponseSuccess(response);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AssetService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Steps run in order: validate, resolve user and parent, compute risk, save the asset with its
    /// location links, then upload files. Uploads happen only after the save succeeded, so a failed
    /// or empty save leaves no uploaded files.
    /// </summary>
    public async Task<ApiResult> CreateAsync(CreateAssetRequest request)
    {
        try
        {
            if (request is null)
            {
                return ApiResult.ResponseBadRequest("Request cannot be null.");
            }

            // The request validates itself; IsValid and ValidationResult are read afterward, and
            // errors return as an ErrorList before any database access.
            await request.ValidateAsync();
            if (!request.IsValid)
            {
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
            }

            var user = await GetActiveUserAsync();
            if (user is null)
            {
                return ApiResult.ResponseUnauthorized("No active user session.");
            }

            // The asset is owned by this parent id (UserId), while CreatedById records the acting
            // user; any AssetType other than HardwareInventory is scored with the software rules
            // below.
            var parentId = await _extractParent.GetParentIdAsync(user.Id);

            // Calculate risk level server-side based on request.AssetType
            var riskLevel = request.AssetType == InventoryTypes.HardwareInventory
                ? CalculateHardwareRiskLevel(request)
                : CalculateSoftwareRiskLevel(request);

            // Create asset entity
            var asset = new Asset
            {
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow,
                Name = request.AssetName,
                InventoryId = request.InventoryId,
                AssetTypeId = (int)request.AssetType,

                // Hardware
                HardwareTypeId = request.HardwareType != null ? (int?)request.HardwareType : null,
                HardwareTypeOtherText = request.HardwareTypeOtherText,

                // Software
                SoftwareSystemTypeId = request.SoftwareSystemType != null ? (int?)request.SoftwareSystemType : null,
                SoftwareSystemTypeOtherText = request.SoftwareSystemTypeOtherText,
                HostingEnvironment = request.HostingEnvironment,
                VendorSystemOwnerName = request.VendorSystemOwnerName,
                VendorSystemOwnerCompany = request.VendorSystemOwnerCompany,
                SystemOwnershipType = request.SystemOwnershipType,
                // HIPAA Agreement Status - required for Software assets, null for Hardware
                // Automatically determined based on SystemOwnershipType
                // Proprietary -> N/A, ThirdParty -> Pending
                HipaaAgreementStatus = CalculateHipaaAgreementStatus(
                    request.SystemOwnershipType, 
                    null), // Always calculate from SystemOwnershipType, user cannot set directly
                ResponsibleUserName = request.ResponsibleUserName,
                ResponsibleUserEmail = request.ResponsibleUserEmail,

                // Data handling
                DataSensitivity = request.DataSensitivity,
                LocalDataStorage = request.LocalDataStorage,
                EstimatedRecords = request.EstimatedRecords,
                DataStoredDescription = request.DataStoredDescription,

                // Safeguards - Hardware
                IsUniqueUserAccountRequired = request.IsUniqueUserAccountRequired,
                IsLeastPrivilegeEnforced = request.IsLeastPrivilegeEnforced,
                IsMultiFactorAuthenticationRequired = request.IsMultiFactorAuthenticationRequired,
                IsFullDiskEncryptionEnabled = request.IsFullDiskEncryptionEnabled,
                IsAutomaticOSUpdatesEnabled = request.IsAutomaticOSUpdatesEnabled,
                IsAntivirusOrEDRRunning = request.IsAntivirusOrEDRRunning,
                IsAutomaticScreenLockEnabled = request.IsAutomaticScreenLockEnabled,
                IsRemoteWipeOrMDMConfigured = request.IsRemoteWipeOrMDMConfigured,
                IsRestrictedPhysicalAccessEnabled = request.IsRestrictedPhysicalAccessEnabled,

                // Safeguards - Software
                IsRoleBasedAccessLeastPrivilegeEnforced = request.IsRoleBasedAccessLeastPrivilegeEnforced,
                IsSessionTimeoutAutomaticLogoutEnforced = request.IsSessionTimeoutAutomaticLogoutEnforced,
                IsAuditLoggingEnabled = request.IsAuditLoggingEnabled,
                IsAccessGovernedByOrganizationalPolicies = request.IsAccessGovernedByOrganizationalPolicies,

                // Operational impact
                OperationalImpact = request.OperationalImpact,

                // Risk Assessment - Calculated server-side from answers
                RiskLevel = riskLevel,

                Notes = request.Notes,
                CreatedById = user.Id,
                UserId = parentId,
            };

            // Add asset locations
            if (request.LocationIds?.Any() == true)
            {
                // AssetLocations may be null on a new entity, so it is created on demand; each
                // requested id becomes one link row, and duplicate ids are not collapsed.
                asset.AssetLocations ??= new List<AssetLocations>();
                foreach (var locationId in request.LocationIds)
                {
                    asset.AssetLocations.Add(new AssetLocations
                    {
                        LocationId = locationId,
                        CreatedAt = DateTime.UtcNow
                    });
                }
            }

            // Adding the asset also tracks the location links in its collection, so one
            // SaveChangesAsync inserts the asset and its links together.
            _context.Assets.Add(asset);
            var result = await _context.SaveChangesAsync();

            // A zero row count returns NotModified and skips the attachment uploads entirely.
            if (result == 0)
            {
                return ApiResult.ResponseNotModified("Asset not created.");
            }

            // Attachments: one per index, starting at 2 (index 1 holds the HIPAA agreement)
            if (request.Attachments != null && request.Attachments.Any())
            {
                // Request list position = index: item 1 -> index 2, item 2 -> index 3, item 3 -> index 4
                var index = 2;
                foreach (var attachment in request.Attachments)
                {
                    // Skipped files do not consume an index. Example: uploads [a, empty, b] are
                    // stored at indexes 2 and 3.
                    if (attachment == null || attachment.Length <= 0) continue;
                    // Each file is stored against the new asset's id with the same
                    // "ComplianceFiles" argument that every upload in this class passes.
                    await _mediaAttachmentService.UploadOrReplaceAsync<Asset>(
                        asset.Id,
                        "ComplianceFiles",
                        attachment,
                        index);
                    index++;
                }
            }

            return ApiResult.ResponseSuccess("Asset created successfully.");
        }
        catch (Exception ex)
        {
            // The error is returned with a create-specific prefix and, when present, the inner
            // exception's message.
            var errorMessage = ex.InnerException?.Message ?? ex.Message;
            return ApiResult.ResponseServerError($"An error occurred while creating the asset: {errorMessage}");
        }
    }

    /// <summary>
    /// Overwrites every editable field from the request, rebuilds the location links, recomputes
    /// risk, then reconciles attachments. The field save and the attachment-removal save are
    /// separate, so a failure during attachment work leaves the field changes already committed.
    /// </summary>
    public async Task<ApiResult> UpdateAsync(UpdateAssetRequest request)
    {
        try
        {
            await request.ValidateAsync();
            if (!request.IsValid)
            {
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
            }

            var activeUser = await GetActiveUserAsync();
            if (activeUser is null)
            {
                return ApiResult.ResponseUnauthorized("No active user session.");
            }

            var parentId = await _extractParent.GetParentIdAsync(activeUser.Id);

            // Clear related children
            var existing = await _context.Assets
                .Include(a => a.AssetLocations)
                .FirstOrDefaultAsync(a => a.Id == request.Id && a.UserId == parentId);

            if (existing is null)
            {
                return ApiResult.ResponseNotFound("Asset not found.");
            }

            // clear existing asset locations
            if (existing.AssetLocations.Any())
            {
                // Links are removed by id here and recreated below from request.LocationIds, so
                // after the save the asset has exactly the requested locations; a null or empty
                // LocationIds leaves it with none.
                var idList = existing.AssetLocations.Select(p => p.Id).ToList();
                var AssetLocations = await _context.AssetLocations.Where(p => idList.Contains(p.Id)).ToListAsync();
                _context.AssetLocations.RemoveRange(AssetLocations);
            }

            // Calculate risk level server-side based on request.AssetType
            var riskLevel = request.AssetType == InventoryTypes.HardwareInventory
                ? CalculateHardwareRiskLevel(request)
                : CalculateSoftwareRiskLevel(request);

            // Update properties
            existing.Name = request.AssetName;
            // Every field is overwritten, null values included, so the client must send the whole
            // asset rather than a partial patch; risk is recomputed from the incoming answers
            // only, never from stored values.
            existing.InventoryId = request.InventoryId;
            existing.AssetTypeId = (int)request.AssetType;

            // Type ids are cleared when the request omits them, so switching an asset from
            // hardware to software drops its hardware type.
            existing.HardwareTypeId = request.HardwareType != null ? (int?)request.HardwareType : null;
            existing.HardwareTypeOtherText = request.HardwareTypeOtherText;

            existing.SoftwareSystemTypeId = request.SoftwareSystemType != null ? (int?)request.SoftwareSystemType : null;
            existing.SoftwareSystemTypeOtherText = request.SoftwareSystemTypeOtherText;
            existing.HostingEnvironment = request.HostingEnvironment;
            existing.VendorSystemOwnerName = request.VendorSystemOwnerName;
            existing.VendorSystemOwnerCompany = request.VendorSystemOwnerCompany;
            // Once the status is OnFile it survives any ownership change below, even a switch to
            // Proprietary or to no ownership at all; only the ownership-based values are
            // recomputed.
            existing.SystemOwnershipType = request.SystemOwnershipType;
            // HIPPA Agreement Status - required for Software assets, null for Hardware
            // Automatically determined based on SystemOwnershipType and HIPAA agreement file upload
            // User cannot set Compliant (1) directly - it's automatically set when HIPAA agreement file is uploaded
            // Proprietary -> N/A if not already Compliant, ThirdParty -> Pending if not already Compliant
            existing.HipaaAgreementStatus = existing.HipaaAgreementStatus == HipaaAgreementStatusEnum.OnFile
                ? HipaaAgreementStatusEnum.OnFile // Preserve Compliant status (only set via file upload)
                : CalculateHipaaAgreementStatus(
                    request.SystemOwnershipType, 
                    null); // Always calculate from SystemOwnershipType if not Compliant, user cannot set directly
            existing.ResponsibleUserName = request.ResponsibleUserName;
            existing.ResponsibleUserEmail = request.ResponsibleUserEmail;

            existing.DataSensitivity = request.DataSensitivity;
            existing.LocalDataStorage = request.LocalDataStorage;
            existing.EstimatedRecords = request.EstimatedRecords;
            existing.DataStoredDescription = request.DataStoredDescription;

            existing.IsUniqueUserAccountRequired = request.IsUniqueUserAccountRequired;
            existing.IsLeastPrivilegeEnforced = request.IsLeastPrivilegeEnforced;
            existing.IsMultiFactorAuthenticationRequired = request.IsMultiFactorAuthenticationRequired;
            existing.IsFullDiskEncryptionEnabled = request.IsFullDiskEncryptionEnabled;
            existing.IsAutomaticOSUpdatesEnabled = request.IsAutomaticOSUpdatesEnabled;
            existing.IsAntivirusOrEDRRunning = request.IsAntivirusOrEDRRunning;
            existing.IsAutomaticScreenLockEnabled = request.IsAutomaticScreenLockEnabled;
            existing.IsRemoteWipeOrMDMConfigured = request.IsRemoteWipeOrMDMConfigured;
            existing.IsRestrictedPhysicalAccessEnabled = request.IsRestrictedPhysicalAccessEnabled;

            existing.IsRoleBasedAccessLeastPrivilegeEnforced = request.IsRoleBasedAccessLeastPrivilegeEnforced;
            existing.IsSessionTimeoutAutomaticLogoutEnforced = request.IsSessionTimeoutAutomaticLogoutEnforced;
            existing.IsAuditLoggingEnabled = request.IsAuditLoggingEnabled;
            existing.IsAccessGovernedByOrganizationalPolicies = request.IsAccessGovernedByOrganizationalPolicies;

            existing.OperationalImpact = request.OperationalImpact;

            existing.RiskLevel = riskLevel;

            existing.Notes = request.Notes;
            existing.UpdatedAt = DateTime.UtcNow;

            _context.Assets.Update(existing);

            // New links carry AssetId explicitly because they are added through the AssetLocations
            // set, not through the asset's collection.
            var newLocations = new List<AssetLocations>();

            // Add new asset locations
            if (request.LocationIds?.Any() == true)
            {
                foreach (var locationId in request.LocationIds)
                {
                    newLocations.Add(new AssetLocations
                    {
                        AssetId = existing.Id,
                        LocationId = locationId,
                        CreatedAt = DateTime.UtcNow
                    });
                }
                await _context.AssetLocations.AddRangeAsync(newLocations);
            }

            // Field changes, removed links and new links are saved together; result counts every
            // affected row.
            var result = await _context.SaveChangesAsync();

            // Attachments: keep the listed existing ones, remove the rest, append new ones after the highest remaining index
            // Check if there are any files to process (new attachments or existing to keep)
            var hasFilesToProcess = (request.ExistingAttachmentIds != null && request.ExistingAttachmentIds.Any()) ||
                                    (request.Attachments != null && request.Attachments.Any(a => a != null && a.Length > 0));
            
            // Always process attachments if there are any files, even if no other changes were saved
            // This ensures file updates work even when only files are being changed
            if (result == 0 && !hasFilesToProcess)
            {
                return ApiResult.ResponseNotModified("No changes detected for asset update.");
            }

            // Attachments are matched by owner id and the entity type name, the same pair
            // GetHipaaAgreementAsync uses.
            var typeName = nameof(Asset);
            var currentAttachments = await _context.MediaAttachments
                .Where(x => x.MediaAttachmentableId == existing.Id && x.MediaAttachmentableType == typeName)
                .ToListAsync();

            // 1) Remove attachments not in ExistingAttachmentIds (delete from media_attachments and file storage)
            var toKeepIds = request.ExistingAttachmentIds != null
                ? request.ExistingAttachmentIds.ToHashSet()
                : new HashSet<Guid>();

            // Remove attachments that are not in the keep list
            // If ExistingAttachmentIds is null or empty, remove all existing attachments
            var toRemove = toKeepIds.Count > 0
                ? currentAttachments.Where(a => !toKeepIds.Contains(a.Id)).ToList()
                : currentAttachments;

            // The keep list covers every index, including the HIPAA agreement at index 1, which is
            // removed unless its id is in ExistingAttachmentIds. Only paths that are not absolute
            // http or https URLs are treated as storage files to delete.
            foreach (var att in toRemove)
            {
                // Delete physical file if it's held in file storage
                if (!string.IsNullOrEmpty(att.FilePath) && 
                    !att.FilePath.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                    !att.FilePath.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        // Delete the file from file storage
                        await _fileStorage.DeleteFileAsync(att.FilePath);
                    }
                    catch
                    {
                        // Continue with deletion from database
                        // File might not exist or already deleted
                    }
                }
                
                // Delete attachment record from database
                _context.MediaAttachments.Remove(att);
            }

            // Removals are committed before any upload, and a removed index can be reused: keeping
            // index 1 and removing 2 and 3 sends the next upload to index 2.
            if (toRemove.Count > 0)
            {
                await _context.SaveChangesAsync();
            }

            // 2) Remaining existing attachments after removal
            var remainingAttachments = currentAttachments.Except(toRemove).ToList();

            // 3) Upload new attachments, each at the next free index after the remaining ones
            if (request.Attachments != null && request.Attachments.Any())
            {
                // New files go after the highest kept index so that they do not overwrite a kept
                // file through UploadOrReplaceAsync. Example: kept indexes 1 and 4 mean new files
                // start at 5. If none are kept, numbering starts at 2, after the HIPAA agreement's
                // index 1.
                var nextIndex = remainingAttachments.Count > 0 ? remainingAttachments.Max(a => a.Index) + 1 : 2;

                // As in CreateAsync, null or empty files are skipped without using up an index.
                foreach (var attachment in request.Attachments)
                {
                    if (attachment == null || attachment.Length <= 0) continue;
                    await _mediaAttachmentService.UploadOrReplaceAsync<Asset>(
                        existing.Id,
                        "ComplianceFiles",
                        attachment,
                        nextIndex);
                    nextIndex++;
                }
            }

            return ApiResult.ResponseSuccess("Asset updated successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AssetService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Deletes the location links and the asset in one save; an asset outside the caller's parent
    /// returns NotFound just as it does in the reads.
    /// </summary>
    public async Task<ApiResult> DeleteAsync(Guid id)
    {
        try
        {
            var activeUser = await GetActiveUserAsync();
            if (activeUser is null)
            {
                return ApiResult.ResponseUnauthorized("No active user session.");
            }

            var parentId = await _extractParent.GetParentIdAsync(activeUser.Id);

            var existing = await _context.Assets
                .Include(a => a.AssetLocations)
                .FirstOrDefaultAsync(a => a.Id == id && a.UserId == parentId);

            if (existing is null)
            {
                return ApiResult.ResponseNotFound("Asset not found.");
            }

            // Delete asset locations
            var AssetLocations = await _context.AssetLocations.Where(p=>p.AssetId == id).ToListAsync();
            // Links are queried by AssetId; when there are none only the asset itself is removed.
            if (AssetLocations != null && AssetLocations.Any())
            {
                _context.AssetLocations.RemoveRange(AssetLocations);
            }

            _context.Assets.Remove(existing);
            var result = await _context.SaveChangesAsync();

            // Zero affected rows is returned as NotModified rather than as an error.
            if (result == 0)
            {
                return ApiResult.ResponseNotModified("Unable to delete asset.");
            }

            return ApiResult.ResponseSuccess("Asset deleted successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AssetService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    #region HIPAA Safeguards -> Risk Level Derivation
    /// <summary>
    /// Returns a score reduction of 0, -3 or -6 for the total risk score, and a gate on mandatory
    /// safeguards comes first. Example: all counted flags set with NoneMinimal impact gives -6.
    /// Disk encryption, MFA, least privilege, OS updates and screen lock (five flags) give -3 with
    /// Moderate impact and 0 with HighCritical impact.
    /// </summary>
    private int DeriveHardwareSafeguardsLevel(
        bool isUniqueUserAccountRequired,
        bool isLeastPrivilegeEnforced,
        bool isMultiFactorAuthenticationRequired,
        bool isFullDiskEncryptionEnabled,
        bool isAutomaticOSUpdatesEnabled,
        bool isAntivirusOrEDRRunning,
        bool isAutomaticScreenLockEnabled,
        bool isRemoteWipeOrMDMConfigured,
        bool isRestrictedPhysicalAccessEnabled,
        OperationalImpactEnum operationalImpact)
    {
        // Mandatory safeguards
        if (!isFullDiskEncryptionEnabled || !isMultiFactorAuthenticationRequired || 
            (!isLeastPrivilegeEnforced && !isAntivirusOrEDRRunning))
        {
            // The gate needs both encryption and MFA plus at least one of least privilege or
            // antivirus/EDR; MFA and encryption with antivirus but without least privilege still
            // pass.
            return 0;
        }

        // Past the gate the count is already at least 3, and it reaches 8 only when every counted
        // safeguard is set.
        int enabledCount = 0;
        if (isUniqueUserAccountRequired) enabledCount++;
        if (isLeastPrivilegeEnforced) enabledCount++;
        if (isMultiFactorAuthenticationRequired) enabledCount++;
        if (isFullDiskEncryptionEnabled) enabledCount++;
        if (isAutomaticOSUpdatesEnabled) enabledCount++;
        if (isAntivirusOrEDRRunning) enabledCount++;
        if (isAutomaticScreenLockEnabled) enabledCount++;
        if (isRemoteWipeOrMDMConfigured) enabledCount++;

        // Optional safeguard adjustments
        if (enabledCount == 8 && operationalImpact == OperationalImpactEnum.NoneMinimal)
        {
            return -6;
        }

        // Past the gate encryption and MFA are always set, so this branch is decided by the count
        // reaching 5 together with Moderate impact.
        if (enabledCount >= 5 && isFullDiskEncryptionEnabled && 
            isMultiFactorAuthenticationRequired && 
            operationalImpact == OperationalImpactEnum.Moderate)
        {
            return -3;
        }

        return 0;
    }

    /// <summary>
    /// Works like the hardware adjustment over six flags. The gate requires MFA, role-based least
    /// privilege, audit logging and policy governance, so any software asset that passes already
    /// counts 4. A passing asset with Moderate impact therefore always gets -3, and -6 also needs
    /// unique accounts and session timeout with NoneMinimal impact.
    /// </summary>
    private int DeriveSoftwareSafeguardsLevel(
        bool isUniqueUserAccountRequired,
        bool isRoleBasedAccessLeastPrivilegeEnforced,
        bool isMultiFactorAuthenticationRequired,
        bool isSessionTimeoutAutomaticLogoutEnforced,
        bool isAuditLoggingEnabled,
        bool isAccessGovernedByOrganizationalPolicies,
        OperationalImpactEnum operationalImpact)
    {
        // Mandatory safeguards
        if (!isMultiFactorAuthenticationRequired || !isRoleBasedAccessLeastPrivilegeEnforced || 
            !isAuditLoggingEnabled || !isAccessGovernedByOrganizationalPolicies)
        {
            return 0;
        }

        int enabledCount = 0;
        if (isUniqueUserAccountRequired) enabledCount++;
        if (isRoleBasedAccessLeastPrivilegeEnforced) enabledCount++;
        if (isMultiFactorAuthenticationRequired) enabledCount++;
        if (isSessionTimeoutAutomaticLogoutEnforced) enabledCount++;
        if (isAuditLoggingEnabled) enabledCount++;
        if (isAccessGovernedByOrganizationalPolicies) enabledCount++;

        // Optional safeguard adjustments
        if (enabledCount == 6 && operationalImpact == OperationalImpactEnum.NoneMinimal)
        {
            return -6;
        }

        if (enabledCount >= 4 && isMultiFactorAuthenticationRequired && 
            isRoleBasedAccessLeastPrivilegeEnforced && 
            operationalImpact == OperationalImpactEnum.Moderate)
        {
            return -3;
        }

        return 0;
    }

    /// <summary>
    /// For hardware the record count is scored only when data is stored locally; any
    /// LocalDataStorage other than Yes passes null, which scores 0 in CalculateRiskLevelInternal.
    /// </summary>
    private RiskLevel CalculateHardwareRiskLevel(CreateAssetRequest request)
    {
        var estimatedRecords = request.LocalDataStorage == LocalDataStorageEnum.Yes ? request.EstimatedRecords : null;
        var safeguardsAdjustment = DeriveHardwareSafeguardsLevel(
            request.IsUniqueUserAccountRequired,
            request.IsLeastPrivilegeEnforced,
            request.IsMultiFactorAuthenticationRequired,
            request.IsFullDiskEncryptionEnabled,
            request.IsAutomaticOSUpdatesEnabled,
            request.IsAntivirusOrEDRRunning,
            request.IsAutomaticScreenLockEnabled,
            request.IsRemoteWipeOrMDMConfigured,
            request.IsRestrictedPhysicalAccessEnabled,
            request.OperationalImpact);

        return CalculateRiskLevelInternal(
            request.DataSensitivity,
            request.LocalDataStorage,
            estimatedRecords,
            safeguardsAdjustment,
            request.OperationalImpact);
    }

    /// <summary>
    /// Same scoring as the CreateAssetRequest overload, kept separately for UpdateAssetRequest; any
    /// scoring change must be made in both.
    /// </summary>
    private RiskLevel CalculateHardwareRiskLevel(UpdateAssetRequest request)
    {
        var estimatedRecords = request.LocalDataStorage == LocalDataStorageEnum.Yes ? request.EstimatedRecords : null;
        var safeguardsAdjustment = DeriveHardwareSafeguardsLevel(
            request.IsUniqueUserAccountRequired,
            request.IsLeastPrivilegeEnforced,
            request.IsMultiFactorAuthenticationRequired,
            request.IsFullDiskEncryptionEnabled,
            request.IsAutomaticOSUpdatesEnabled,
            request.IsAntivirusOrEDRRunning,
            request.IsAutomaticScreenLockEnabled,
            request.IsRemoteWipeOrMDMConfigured,
            request.IsRestrictedPhysicalAccessEnabled,
            request.OperationalImpact);

        return CalculateRiskLevelInternal(
            request.DataSensitivity,
            request.LocalDataStorage,
            estimatedRecords,
            safeguardsAdjustment,
            request.OperationalImpact);
    }

    /// <summary>
    /// Software scores records even when nothing is stored locally, and a missing EstimatedRecords
    /// is scored as LessThan500, 1 point, rather than the 0 a hardware asset would get.
    /// </summary>
    private RiskLevel CalculateSoftwareRiskLevel(CreateAssetRequest request)
    {
        var estimatedRecords = request.EstimatedRecords ?? EstimatedRecordsEnum.LessThan500;
        var safeguardsAdjustment = DeriveSoftwareSafeguardsLevel(
            request.IsUniqueUserAccountRequired,
            request.IsRoleBasedAccessLeastPrivilegeEnforced,
            request.IsMultiFactorAuthenticationRequired,
            request.IsSessionTimeoutAutomaticLogoutEnforced,
            request.IsAuditLoggingEnabled,
            request.IsAccessGovernedByOrganizationalPolicies,
            request.OperationalImpact);

        return CalculateRiskLevelInternal(
            request.DataSensitivity,
            request.LocalDataStorage,
            estimatedRecords,
            safeguardsAdjustment,
            request.OperationalImpact);
    }

    /// <summary>
    /// Same scoring as the CreateAssetRequest overload; change both together.
    /// </summary>
    private RiskLevel CalculateSoftwareRiskLevel(UpdateAssetRequest request)
    {
        var estimatedRecords = request.EstimatedRecords ?? EstimatedRecordsEnum.LessThan500;
        var safeguardsAdjustment = DeriveSoftwareSafeguardsLevel(
            request.IsUniqueUserAccountRequired,
            request.IsRoleBasedAccessLeastPrivilegeEnforced,
            request.IsMultiFactorAuthenticationRequired,
            request.IsSessionTimeoutAutomaticLogoutEnforced,
            request.IsAuditLoggingEnabled,
            request.IsAccessGovernedByOrganizationalPolicies,
            request.OperationalImpact);

        return CalculateRiskLevelInternal(
            request.DataSensitivity,
            request.LocalDataStorage,
            estimatedRecords,
            safeguardsAdjustment,
            request.OperationalImpact);
    }

    /// <summary>
    /// Sums five scores and buckets the total: 1 is Low, 2 to 4 is Medium, 5 and above is High.
    /// Unknown sensitivity scores 1 like StandardEPHI, and other unmatched values score 0.
    /// HighlySensitiveEPHI 2 + local Yes 1 + FiveHundredOrMore 2 + safeguards 0 + HighCritical 2 =
    /// 7, High. Software with StandardEPHI 1 + None 0 + default records 1 + safeguards -3 +
    /// Moderate 1 = 0, raised to 1, Low.
    /// </summary>
    private RiskLevel CalculateRiskLevelInternal(
        DataSensitivityEnum dataSensitivity,
        LocalDataStorageEnum localDataStorage,
        EstimatedRecordsEnum? estimatedRecords,
        int safeguardsAdjustment,
        OperationalImpactEnum operationalImpact)
    {
        // DataSensitivity adjustment: +1 for limitedPHI, +2 for substantialPHI
        var dataSensitivityAdjustment = dataSensitivity switch
        {
            DataSensitivityEnum.StandardEPHI => 1,
            DataSensitivityEnum.HighlySensitiveEPHI => 2,
            _ => 1
        };

        // LocalDataStorage adjustment: no (0) -> 0, yes (1) -> +1
        var localDataStorageAdjustment = localDataStorage switch
        {
            LocalDataStorageEnum.None => 0,
            LocalDataStorageEnum.Yes => 1,
            _ => 0
        };

        // EstimatedRecords adjustment: 100 or less -> 1, 1000 or more -> +2
        var estimatedRecordsAdjustment = estimatedRecords switch
        {
            EstimatedRecordsEnum.LessThan500 => 1,
            EstimatedRecordsEnum.FiveHundredOrMore => 2,
            _ => 0
        };

        // OperationalImpact adjustment: minimal (0) -> 0, significant (1) -> +1, restricted (2) -> +2
        var operationalImpactAdjustment = operationalImpact switch
        {
            OperationalImpactEnum.NoneMinimal => 0,
            OperationalImpactEnum.Moderate => 1,
            OperationalImpactEnum.HighCritical => 2,
            _ => 0
        };

        // Calculate total risk level: Data Sensitivity + Local Storage + Number of Records + Safeguards + Operational Impact
        var totalRiskLevel = dataSensitivityAdjustment + 
                            localDataStorageAdjustment + 
                            estimatedRecordsAdjustment + 
                            safeguardsAdjustment + 
                            operationalImpactAdjustment;

        // Ensure minimum risk level is 1
        if (totalRiskLevel < 1)
        {
            // Safeguard reductions can push the sum to zero or below: 1 + 0 + 1 - 6 + 0 gives -4,
            // which is raised to 1 here, so the strongest safeguards floor at Low.
            totalRiskLevel = 1;
        }

        // Map risk level: Low = 0, Moderate = 1, High = 2
        // Low: totalRiskLevel == 1
        // Moderate: totalRiskLevel > 1 && < 5
        // High: totalRiskLevel >= 5
        return totalRiskLevel switch
        {
            1 => RiskLevel.Low,
            >= 5 => RiskLevel.High,
            _ => RiskLevel.Medium
        };
    }
    #endregion

    #region HIPAA Agreement Management

    /// <summary>
    /// Calculates HIPAA agreement status based on system ownership type.
    /// Returns null if asset is Hardware (agreement not required).
    /// </summary>
    private HipaaAgreementStatusEnum? CalculateHipaaAgreementStatus(
        SystemOwnershipTypeEnum? systemOwnershipType,
        HipaaAgreementStatusEnum? providedStatus)
    {
        // If systemOwnershipType is null, it means asset is Hardware
        // HIPAA agreement is not required for Hardware, return null
        if (systemOwnershipType == null)
        {
            // Asset type is never inspected: any null ownership gives null, and a hardware asset
            // sent with an ownership type gets a status too.
            return null;
        }

        // A Compliant status is kept as it is
        if (providedStatus == HipaaAgreementStatusEnum.OnFile)
        {
            // An OnFile providedStatus wins over ownership, even for Proprietary. Otherwise Vendor
            // maps to RequiredMissing, Proprietary to NotRequired, and any other value to null.
            return HipaaAgreementStatusEnum.OnFile;
        }

        // ThirdParty -> Pending, Proprietary -> N/A
        return systemOwnershipType.Value switch
        {
            SystemOwnershipTypeEnum.Vendor => HipaaAgreementStatusEnum.RequiredMissing,
            SystemOwnershipTypeEnum.Proprietary => HipaaAgreementStatusEnum.NotRequired,
            _ => null
        };
    }

    /// <summary>
    /// Adds or replaces HIPAA agreement file for an asset.
    /// Allowed only for Software assets whose system is provided by a third party.
    /// Once the file is uploaded the asset's HIPAA agreement status becomes Compliant.
    /// </summary>
    public async Task<ApiResult> AddHipaaAgreementAsync(AddHipaaAgreementRequest request)
    {
        try
        {
            if (request is null)
            {
                return ApiResult.ResponseBadRequest("Request cannot be null.");
            }

            await request.ValidateAsync();
            if (!request.IsValid)
            {
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
            }

            var activeUser = await GetActiveUserAsync();
            if (activeUser is null)
            {
                return ApiResult.ResponseUnauthorized("No active user session.");
            }

            var parentId = await _extractParent.GetParentIdAsync(activeUser.Id);

            // The lookup is scoped to the parent as elsewhere; type is checked before ownership,
            // so a hardware asset gets the software-only message even when its ownership is
            // Vendor.
            var asset = await _context.Assets
                .FirstOrDefaultAsync(a => a.Id == request.AssetId && a.UserId == parentId);

            if (asset is null)
            {
                return ApiResult.ResponseNotFound("Asset not found.");
            }

            // Check if asset is Software
            if (asset.AssetTypeId != (int)InventoryTypes.SoftwareInventory)
            {
                return ApiResult.ResponseBadRequest("HIPAA agreements can only be added to software assets.");
            }

            if (asset.SystemOwnershipType != SystemOwnershipTypeEnum.Vendor)
            {
                return ApiResult.ResponseBadRequest("HIPAA agreements are only required for vendor-provided systems. This asset is marked as proprietary.");
            }

            // Upload HIPAA agreement file (always at index 1)
            var agreementIndex = 1;
            // Every agreement upload targets index 1, the index GetHipaaAgreementAsync reads;
            // general attachments are numbered from 2 so they stay clear of it.
            var uploadResult = await _mediaAttachmentService.UploadOrReplaceAsync<Asset>(
                asset.Id,
                "ComplianceFiles",
                request.AgreementFile,
                agreementIndex);

            // A failed upload returns before the asset is touched, so the status becomes OnFile
            // only after the file is stored.
            if (!uploadResult)
            {
                return ApiResult.ResponseServerError("Failed to upload HIPAA agreement file. Please try again.");
            }

            // Update asset with agreement type and automatically set status to Compliant when file is uploaded successfully
            asset.HipaaAgreementType = request.HipaaAgreementType;
            // OnFile set here is the value UpdateAsync keeps across later edits regardless of
            // ownership changes.
            asset.HipaaAgreementStatus = HipaaAgreementStatusEnum.OnFile;
            asset.UpdatedAt = DateTime.UtcNow;

            _context.Assets.Update(asset);
            var result = await _context.SaveChangesAsync();

            if (result == 0)
            {
                return ApiResult.ResponseNotModified("HIPAA agreement not added.");
            }

            return ApiResult.ResponseSuccess("HIPAA agreement added successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AssetService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Gets HIPAA agreement details for a specific asset.
    /// </summary>
    public async Task<ApiResult<HipaaAgreementResponse>> GetHipaaAgreementAsync(Guid assetId)
    {
        try
        {
            var activeUser = await GetActiveUserAsync();
            if (activeUser is null)
            {
                return ApiResult.ResponseUnauthorized<HipaaAgreementResponse>("No active user session.");
            }

            var parentId = await _extractParent.GetParentIdAsync(activeUser.Id);

            var asset = await _context.Assets
                .FirstOrDefaultAsync(a => a.Id == assetId && a.UserId == parentId);

            if (asset is null)
            {
                return ApiResult.ResponseNotFound<HipaaAgreementResponse>("Asset not found.");
            }

            // Check if asset is Software
            if (asset.AssetTypeId != (int)InventoryTypes.SoftwareInventory)
            {
                return ApiResult.ResponseBadRequest<HipaaAgreementResponse>("HIPAA agreements are only available for software assets.");
            }

            // Media rows are queried directly, adding IsDeleted and the parent UserId to the
            // index-1 match; AsNoTracking is used because the row is only read.
            var typeName = typeof(Asset).Name;
            var attachment = await _context.MediaAttachments
                .AsNoTracking()
                .Where(a => a.MediaAttachmentableId == assetId 
                         && a.MediaAttachmentableType == typeName
                         && a.Index == 1
                         && !a.IsDeleted
                         && a.UserId == parentId)
                .FirstOrDefaultAsync();

            // A missing, soft-deleted or other-parent row all give the same NotFound.
            if (attachment == null)
            {
                return ApiResult.ResponseNotFound<HipaaAgreementResponse>("HIPAA agreement not found for this asset.");
            }

            // Extract original file name from stored file path
            var fileName = string.Empty;
            // filePath serves both steps below. Its last segment gives the display name, and its
            // form picks the URL. An http or https value is returned as it is. One containing
            // '%3A//' or '%253A//', or longer than 1000 characters, is read again through the
            // media service. Anything else is resolved as a storage path by the file storage
            // service.
            var filePath = attachment.FilePath;
            // Examples: 'baa_0f3a9c1e' has '_' nine characters from the end followed by eight hex
            // digits, giving 'baa'; 'vendor_baa.pdf' fails that test and drops everything up to
            // its first underscore, giving 'baa.pdf'; 'baa.pdf' is used whole.
            if (!string.IsNullOrEmpty(filePath))
            {
                // Get filename from path
                var pathFileName = Path.GetFileName(filePath);
                // Remove the random hex part that was used to prevent overwriting
                // Format: {originalFileName}_{8hexchars} or just {originalFileName}
                if (pathFileName.Length > 9 && pathFileName[^9] == '_' && 
                    System.Text.RegularExpressions.Regex.IsMatch(
                        pathFileName[^8..], @"^[a-f0-9]{8}$", 
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    // File has random hex suffix, extract original name
                    fileName = pathFileName[..^9];
                }
                else if (pathFileName.Contains('_'))
                {
                    // Check if it might have a different prefix format
                    var parts = pathFileName.Split('_');
                    if (parts.Length > 1)
                    {
                        // Join all parts except the first one (the prefix)
                        fileName = string.Join("_", parts.Skip(1));
                    }
                    else
                    {
                        fileName = pathFileName;
                    }
                }
                else
                {
                    // No random suffix, use filename as is
                    fileName = pathFileName;
                }
            }

            // Get full URL for the file from file storage
            var fileUrl = filePath;
            // Check if it's already a valid URL (starts with http:// or https://)
            if (!filePath.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                !filePath.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                // Check if it's a URL-encoded full URL (contains %3A//)
                if (filePath.Contains("%3A//") || filePath.Contains("%253A//") || filePath.Length > 1000)
                {
                    // This looks like a full URL that was incorrectly processed
                    // Try to get the attachment again to get a fresh URL
                    var attachments = await _mediaAttachmentService.GetAttachmentsForAsync<Asset>(assetId);
                    // Only the media service's index-1 entry is used; no entries or no usable path
                    // ends in NotFound instead of returning the encoded value.
                    if (attachments != null && attachments.Any())
                    {
                        var agreementAttachment = attachments.FirstOrDefault(a => a.Index == 1);
                        if (agreementAttachment != null && !string.IsNullOrEmpty(agreementAttachment.FilePath))
                        {
                            fileUrl = agreementAttachment.FilePath;
                        }
                        else
                        {
                            return ApiResult.ResponseNotFound<HipaaAgreementResponse>("HIPAA agreement file URL could not be generated.");
                        }
                    }
                    else
                    {
                        return ApiResult.ResponseNotFound<HipaaAgreementResponse>("HIPAA agreement file URL could not be generated.");
                    }
                }
                else
                {
                    // It's a file path - get the actual URL from the storage service
                    var urlResult = await _fileStorage.GetFileUrlAsync(filePath, 30);
                    // Only a 200 status is accepted, and its Location becomes the URL returned to
                    // the client; any other status ends in NotFound.
                    if (urlResult.Status == 200)
                    {
                        fileUrl = urlResult.Location;
                    }
                    else
                    {
                        return ApiResult.ResponseNotFound<HipaaAgreementResponse>("HIPAA agreement file URL could not be generated.");
                    }
                }
            }

            // AgreementType comes from the asset row set by AddHipaaAgreementAsync, while
            // CreatedAt comes from the attachment row.
            var response = new HipaaAgreementResponse
            {
                FileUrl = fileUrl,  // Full URL from file storage
                FileName = fileName,
                AgreementType = asset.HipaaAgreementType,
                CreatedAt = attachment.CreatedAt
            };

            return ApiResult.ResponseSuccess(response);
        }
        catch (Exception ex)
        {
            // The typed ResponseServerError overload keeps the error result matching this method's
            // ApiResult<HipaaAgreementResponse> return type.
            return ApiResult.ResponseServerError<HipaaAgreementResponse>(ex.InnerException?.Message ?? ex.Message);
        }
    }

    #endregion
}
