/*
 * Provides create, read, filtered paging, update and delete for inventory records, each scoped to
 * an owning parent account. Every public method first looks up the signed-in user's row, then asks
 * the parent-extraction service for a parent id. That id filters every query and is stamped on new
 * records, so users who share a parent see the same inventories. Reads eagerly load the creator
 * and the linked locations so AutoMapper can fill the response objects. Exceptions are logged and
 * returned as a server-error ApiResult rather than rethrown.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;
using elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Services.ComplianceServices;

public class InventoryService : IInventoryService
{
    private readonly IDateTimeService _dateTimeService;
    private readonly IHashService _hashService;
    private readonly ITokenClaimsService _tokenClaimsService;
    private readonly ICurrentUserProvider _currentUser;
    /// <summary>
    /// Shared EF Core context; each write method stages all of its changes here and commits them
    /// with a single SaveChangesAsync call.
    /// </summary>
    private readonly DatabaseContext _context;
    private readonly IConfiguration _configuration;
    private readonly IFileStorageService _fileStorage;
    private readonly IMapper _mapper;
    private readonly IMediaAttachmentUploadService _media;
    /// <summary>
    /// Turns the acting user's id into the parent id that is stored in Inventory.UserId and used as
    /// the ownership filter.
    /// </summary>
    private readonly IExtractParentService _extractParent;
    private readonly ILogger<InventoryService> _logger;


    public InventoryService(IDateTimeService dateTimeService, IHashService hashService,
        ITokenClaimsService tokenClaimsService, ICurrentUserProvider currentUser,
        DatabaseContext context, IConfiguration configuration, IFileStorageService fileStorage,
        IMapper mapper, IMediaAttachmentUploadService media, IExtractParentService extractParent,
        ILogger<InventoryService> logger)
    {
        _dateTimeService = dateTimeService;
        _hashService = hashService;
        _tokenClaimsService = tokenClaimsService;
        _currentUser = currentUser;
        _context = context;
        _configuration = configuration;
        _fileStorage = fileStorage;
        _mapper = mapper;
        _media = media;
        _extractParent = extractParent;
        _logger = logger;
    }

    /// <summary>
    /// Returns null when no Users row matches the id reported by the current-user provider; every
    /// caller treats that null as an unauthorized request.
    /// </summary>
    private async Task<Domain.Entities.UserAggregate.User?> GetActiveUserAsync()
    {
        var userInfo = _currentUser.GetCurrentUser();
        return await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
    }

    public async Task<ApiResult<ICollection<InventoryResponse>>> GetAllAsync()
    {
        try
        {
            var user = await GetActiveUserAsync();
            if (user is null)
            {
                // The non-generic factory builds the failure result, and the cast gives it the
                // typed result this method returns.
                return (ApiResult<ICollection<InventoryResponse>>)ApiResult.ResponseUnauthorized("No active user session.");
            }

            // Filtering on the parent id rather than user.Id is what lets sibling users under one
            // parent share inventories.
            var parentId = await _extractParent.GetParentIdAsync(user.Id);

            var inventories = await _context.Inventories
                .Include(i => i.CreatedBy)
                .Include(i => i.InventoryLocations).ThenInclude(il => il.Location)
                .Where(i => i.UserId == parentId).ToListAsync();

            // An empty list is reported as not found rather than as a success with an empty
            // collection.
            if (!inventories.Any())
            {
                return (ApiResult<ICollection<InventoryResponse>>)ApiResult.ResponseNotFound("No inventories found.");
            }

            return ApiResult.ResponseSuccess(_mapper.Map<ICollection<InventoryResponse>>(inventories));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in InventoryService: {Message}", ex.Message);
            // Prefers the inner exception's message, so a wrapped exception reports its underlying
            // cause instead of the outer wrapper text.
            return (ApiResult<ICollection<InventoryResponse>>)ApiResult.ResponseServerError(ex.InnerException?.Message ??
                ex.Message);
        }
    }

    public async Task<ApiResult<InventoryResponse>> GetByIdAsync(Guid id)
    {
        try
        {
            var user = await GetActiveUserAsync();
            if (user is null)
            {
                return (ApiResult<InventoryResponse>)ApiResult.ResponseUnauthorized("No active user session.");
            }
            var parentId = await _extractParent.GetParentIdAsync(user.Id);
            var inventory = await _context.Inventories
                .Include(i => i.CreatedBy)
                .Include(i => i.InventoryLocations).ThenInclude(il => il.Location)
                .Where(i => i.Id == id && i.UserId == parentId).FirstOrDefaultAsync();
            // Both the id and the parent must match, so an inventory that exists under another
            // parent produces the same not-found result as a missing id.
            if (inventory is null)
            {
                return (ApiResult<InventoryResponse>)ApiResult.ResponseNotFound("Inventory not found.");
            }

            return ApiResult.ResponseSuccess(_mapper.Map<InventoryResponse>(inventory));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in InventoryService: {Message}", ex.Message);
            return (ApiResult<InventoryResponse>)ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<ApiResult<PagedResult<InventoryResponse>>> GetInventoriesByFilter(
        GetInventoriesRequest request)
    {
        try
        {
            var user = await GetActiveUserAsync();
            if (user is null)
            {
                return (ApiResult<PagedResult<InventoryResponse>>)ApiResult.ResponseUnauthorized(
                    "No active user session.");
            }

            var parentId = await _extractParent.GetParentIdAsync(user.Id);
            var baseQuery = _context.Inventories
                .Include(i => i.CreatedBy)
                .Include(i => i.InventoryLocations).ThenInclude(il => il.Location)
                .Where(i => i.UserId == parentId).AsQueryable();

            // Base filter by InventoryType
            switch (request.InventoryType)
            {
                // Software maps to InventoryTypeId 1 and Hardware to 0; any other enum value adds
                // no type filter, so both kinds are returned.
                case InventoryTypes.SoftwareInventory: // Software
                    baseQuery = baseQuery.Where(p => p.InventoryTypeId == 1);
                    break;
                case InventoryTypes.HardwareInventory: // Hardware
                    baseQuery = baseQuery.Where(p => p.InventoryTypeId == 0);
                    break;
            }

            // Filter by QueryType if specified
            if (request.QueryType != GetInventoriesRequestQueryType.All)
            {
                // Normalizing null to empty lets Trim run safely. An empty search builds the
                // pattern "%%", which matches every row that meets the case's other condition.
                request.SearchQuery ??= string.Empty;

                switch (request.QueryType)
                {
                    case GetInventoriesRequestQueryType.InventoryType:
                        // The search text is matched against a fixed label rather than a column.
                        // For example, "soft" makes "%soft%" match "SoftwareInventory", so only
                        // type 1 rows pass, while "ware" matches both labels and keeps both types.
                        // Case sensitivity follows the database collation.
                        baseQuery = baseQuery.Where(p =>
                            (p.InventoryTypeId == 1 && EF.Functions.Like("SoftwareInventory",
                                $"%{request.SearchQuery.Trim()}%")) ||
                            (p.InventoryTypeId == 0 && EF.Functions.Like("HardwareInventory",
                                $"%{request.SearchQuery.Trim()}%")));
                        break;

                    case GetInventoriesRequestQueryType.RiskLevel:
                        // Works like the type search, with RiskLevel 2 labelled High, 1 Moderate
                        // and 0 Low. For example, "o" matches "Moderate" and "Low" but not "High",
                        // so levels 1 and 0 are returned.
                        baseQuery = baseQuery.Where(p =>
                        ((int)p.RiskLevel == 2
                        && EF.Functions.Like("High", $"%{request.SearchQuery.Trim()}%"))
                        || ((int)p.RiskLevel == 1
                        && EF.Functions.Like("Moderate", $"%{request.SearchQuery.Trim()}%"))
                        || ((int)p.RiskLevel == 0
                        && EF.Functions.Like("Low", $"%{request.SearchQuery.Trim()}%")));
                        break;

                    case GetInventoriesRequestQueryType.Locations:
                        // An inventory passes if any one of its linked location names contains the
                        // text, so inventories with no locations never match this search.
                        baseQuery = baseQuery.Where(p =>
                            p.InventoryLocations.Any(x => EF.Functions.Like(x.Location.Name,
                                $"%{(request.SearchQuery != null ? request.SearchQuery.Trim() : String.Empty)}%")));
                        break;

                    case GetInventoriesRequestQueryType.AssetName:
                        // Substring match on the asset name, with the same trimming and
                        // empty-pattern behaviour as the other searches.
                        baseQuery = baseQuery.Where(p =>
                            EF.Functions.Like(p.Name,
                                $"%{(request.SearchQuery != null ? request.SearchQuery.Trim() : String.Empty)}%"));
                        break;

                    case GetInventoriesRequestQueryType.InventoryId:
                        // Rows without an InventoryId are excluded. Otherwise the value's string
                        // form is searched, so "12" matches any id whose text contains 12
                        // anywhere.
                        baseQuery = baseQuery.Where(p =>
                            (p.InventoryId.HasValue && EF.Functions.Like(p.InventoryId.Value.ToString(),
                                $"%{(request.SearchQuery != null ? request.SearchQuery.Trim() : String.Empty)}%")));
                        break;
                }
            }

            // Get paged result
            var pagedResult = await baseQuery.OrderByDescending(q => q.CreatedAt)
                .ToPagedResultAsync(request.PageNumber, request.PageSize);

            // An empty page, including one requested past the last page, is reported as not found
            // rather than as an empty success.
            if (!pagedResult.Items.Any())
            {
                return (ApiResult<PagedResult<InventoryResponse>>)ApiResult.ResponseNotFound("No inventories found.");
            }

            // Rebuilds the page with mapped response items while keeping the total count and
            // paging values computed over the entity query.
            return ApiResult.ResponseSuccess(new PagedResult<InventoryResponse>(
                _mapper.Map<List<InventoryResponse>>(pagedResult.Items),
                pagedResult.TotalCount,
                pagedResult.PageNumber,
                pagedResult.PageSize
            ));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in InventoryService: {Message}", ex.Message);
            return (ApiResult<PagedResult<InventoryResponse>>)ApiResult.ResponseServerError(ex.InnerException?.Message ??
                ex.Message);
        }
    }

    public async Task<ApiResult> CreateAsync(CreateInventoryRequest request)
    {
        try
        {
            // Validate the request
            await request.ValidateAsync();
            // Validation runs before any database access, so malformed requests are rejected
            // without a user lookup; the validator's errors are wrapped into an ErrorList.
            if (!request.IsValid)
            {
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
            }

            var user = await GetActiveUserAsync();
            if (user is null)
            {
                return ApiResult.ResponseUnauthorized("No active user session.");
            }

            var parentId = await _extractParent.GetParentIdAsync(user.Id);

            // Create new Inventory entity
            var record = new Inventory
            {
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow,
                Name = request.Name,
                InventoryId = request.InventoryId,
                EstimatedRecords = request.EstimatedRecords,
                InventoryTypeId = (int)request.InventoryType,
                DataStored = request.DataStored,
                RiskLevel = request.RiskLevel,
                Email = request.Email,
                FirstName = request.FirstName,
                LastName = request.LastName,
                CreatedById = user.Id
            };

            // The record is owned by the parent account, while CreatedById still records the
            // individual user who created it.
            record.UserId = parentId;

            // Handle locations if provided
            if (request.InventoryLocationIds?.Any() == true)
            {
                // Each id becomes a join row added through the navigation collection, so EF fills
                // in the new inventory's key when the whole graph is saved. Duplicate ids are not
                // filtered out here.
                foreach (var locationId in request.InventoryLocationIds)
                {
                    record.InventoryLocations.Add(new InventoryLocations { LocationId = locationId });
                }
            }

            _context.Inventories.Add(record);
            // The count covers the inventory row plus any join rows; zero means nothing was
            // written, which is reported as not modified.
            var rowsAffected = await _context.SaveChangesAsync();

            if (rowsAffected == 0)
            {
                return ApiResult.ResponseNotModified("Inventory not created.");
            }

            return ApiResult.ResponseSuccess("Inventory created successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in InventoryService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<ApiResult> UpdateAsync(UpdateInventoryRequest request)
    {
        try
        {
            // Validate the request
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

            // Get existing Inventory with related entities
            var existing = await _context.Inventories
                .Include(i => i.InventoryLocations)
                .FirstOrDefaultAsync(p => p.Id == request.Id && p.UserId == parentId);

            if (existing is null)
            {
                return ApiResult.ResponseNotFound("Inventory not found.");
            }

            // Update locations if needed
            if (existing.InventoryLocations.Any())
            {
                // The tracked join rows are reloaded by primary key and all of them are removed.
                // An update that sends no location ids therefore leaves the inventory with no
                // locations.
                var idList = existing.InventoryLocations.Select(p => p.Id).ToList();
                var data = await _context.InventoryLocations.Where(p => idList.Contains(p.Id)).ToListAsync();
                _context.InventoryLocations.RemoveRange(data);
            }

            // Update properties
            existing.Name = request.Name;
            existing.InventoryId = request.InventoryId;
            existing.EstimatedRecords = request.EstimatedRecords;
            existing.InventoryTypeId = (int)request.InventoryType;
            existing.DataStored = request.DataStored;
            existing.RiskLevel = request.RiskLevel;
            existing.Email = request.Email;
            existing.FirstName = request.FirstName;
            existing.LastName = request.LastName;
            // Only UpdatedAt is refreshed; CreatedAt, CreatedById and UserId keep their stored
            // values.
            existing.UpdatedAt = DateTime.UtcNow;

            // Marks the loaded entity as modified, so the property changes are saved in the same
            // SaveChangesAsync as the location removals and additions.
            _context.Inventories.Update(existing);

            // Update locations if provided
            if (request.InventoryLocationIds?.Any() == true)
            {
                var locationsToAdd = new List<InventoryLocations>();
                foreach (var locationId in request.InventoryLocationIds)
                {
                    // These rows are added to the join set directly rather than to the navigation
                    // collection, so InventoryId must be set explicitly to link them.
                    locationsToAdd.Add(new InventoryLocations { InventoryId = existing.Id, LocationId = locationId });
                }

                await _context.InventoryLocations.AddRangeAsync(locationsToAdd);
            }

            // A single save commits the removals, property updates and new links together; a zero
            // count is reported as not modified.
            var rowsAffected = await _context.SaveChangesAsync();
            if (rowsAffected == 0)
            {
                return ApiResult.ResponseNotModified("No changes detected for inventory update.");
            }

            return ApiResult.ResponseSuccess("Inventory updated successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in InventoryService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<ApiResult> DeleteAsync(Guid id)
    {
        try
        {
            // Validate user session
            var activeUser = await GetActiveUserAsync();
            if (activeUser is null)
            {
                return ApiResult.ResponseUnauthorized("No active user session.");
            }

            var parentId = await _extractParent.GetParentIdAsync(activeUser.Id);

            // Get existing Inventory
            var existing = await _context.Inventories
                .Include(i => i.InventoryLocations)
                .FirstOrDefaultAsync(p => p.Id == id && p.UserId == parentId);

            if (existing is null)
            {
                return ApiResult.ResponseNotFound("Inventory not found.");
            }

            // Remove locations
            var existingLocations = await _context.InventoryLocations
                .Where(p => p.InventoryId == id)
                .ToListAsync();

            // Join rows that reference the inventory are fetched by InventoryId and staged for
            // removal, so they are deleted in the same save as the inventory itself.
            if (existingLocations != null && existingLocations.Any())
            {
                _context.InventoryLocations.RemoveRange(existingLocations);
            }

            _context.Inventories.Remove(existing);
            // Deletes the staged join rows and the inventory in one save; a zero count is reported
            // as a not-modified result.
            var rowsAffected = await _context.SaveChangesAsync();

            if (rowsAffected == 0)
            {
                return ApiResult.ResponseNotModified("Unable to delete inventory.");
            }

            return ApiResult.ResponseSuccess("Inventory deleted successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in InventoryService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
