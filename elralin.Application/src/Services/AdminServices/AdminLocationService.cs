/*
 * Admin operations on Location records. Each one is scoped to the account that the signed-in user
 * resolves to through the parent lookup. Every public method reads the current user, checks that
 * the user still exists in Users, and turns that id into a parent id. It then loads locations only
 * where Location.UserId equals that parent id, so users who resolve to the same parent see and
 * change the same set. Mutations edit the tracked entity and call SaveChangesAsync, and deletion
 * only sets a flag. The list query filters, pages and maps rows, then rewrites their timestamps
 * into the caller's time zone and formats.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests.AdminRequests.LocationRequests;
using elralin.Application.Responses.AdminResponses;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Services.AdminServices
{
    /// <summary>
    /// Implements the admin location contract. Every method catches every exception, logs it, and
    /// returns a server-error result instead of throwing to the caller.
    /// </summary>
    public class AdminLocationService : IAdminLocationService, IAppService
    {
        private readonly IDateTimeService _dateTimeService;
        private readonly IHashService _hashService;
        private readonly ITokenClaimsService _tokenClaimsService;
        /// <summary>
        /// Source of the caller's user id. Each method checks that id against the Users table
        /// before using it.
        /// </summary>
        private readonly ICurrentUserProvider _currentUser;
        private readonly DatabaseContext _context;
        private readonly IConfiguration _configuration;
        private readonly IFileStorageService _fileStorage;
        private readonly IMapper _mapper;
        private readonly IMediaAttachmentUploadService _media;
        private readonly IJWTService _jwtToken;
        private readonly ITimezoneHelper _timezoneHelper;
        /// <summary>
        /// Maps the caller's user id to the owning parent id. That parent id is stored as
        /// Location.UserId on create and used as the ownership filter in every lookup.
        /// </summary>
        private readonly IExtractParentService _extractParent;
        private readonly ILogger<AdminLocationService> _logger;

        public AdminLocationService(
            IDateTimeService dateTimeService,
            IHashService hashService,
            ITokenClaimsService tokenClaimsService,
            ICurrentUserProvider currentUser,
            DatabaseContext context,
            IConfiguration configuration,
            IFileStorageService fileStorage,
            IMapper mapper,
            IMediaAttachmentUploadService media,
            IJWTService jwtToken,
            ITimezoneHelper timezoneHelper,
            IExtractParentService extractParent,
            ILogger<AdminLocationService> logger
        )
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
            _jwtToken = jwtToken;
            _timezoneHelper = timezoneHelper;
            _extractParent = extractParent;
            _logger = logger;
        }

        #region Mutations

        /// <summary>
        /// Validates the request, confirms the organization belongs to the caller's parent account,
        /// and inserts a location owned by that parent. On success it returns only a message, not a
        /// mapped LocationDetailResponse.
        /// </summary>
        public async Task<ApiResult<LocationDetailResponse>> CreateLocationAsync(CreateLocationRequest request)
        {
            try
            {
                await request.ValidateAsync();
                if (!request.IsValid)
                {
                    return ApiResult<LocationDetailResponse>.ResponseBadRequest(new ErrorList(
                        request.ValidationResult.Errors
                    ));
                }
                var userInfo = _currentUser.GetCurrentUser();

                // Re-checking the token's user id against the database means a token for a user
                // who no longer exists gets Unauthorized instead of creating data.
                if (await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id) is null)
                {
                    return ApiResult<LocationDetailResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                // The organization must match both the id and the parent owner. An organization
                // that belongs to another account therefore gets the same Conflict result as one
                // that does not exist.
                var orgExists = await _context.Organizations.FirstOrDefaultAsync(query => query.Id == request.OrganizationId && query.UserId == parentId);

                if (orgExists is null)
                {
                    return ApiResult<LocationDetailResponse>.ResponseConflict($"Invalid organization Id. Ensure the provided organization id '{request.OrganizationId}' exists before creating a location!");
                }

                // The location is owned by the parent id, not by the acting user. Locations
                // created by any user under the same parent are then visible to all of them.
                var newLocation = new Location
                {
                    Name = request.Name,
                    OrganizationId = request.OrganizationId,
                    UserId = parentId,
                };

                // settting optional values
                if (!String.IsNullOrWhiteSpace(request.Country))
                {
                    // A null, empty or whitespace-only value leaves the property at the entity's
                    // default. The same rule applies to State, City, ZipCode and AddressLine1
                    // below.
                    newLocation.Country = request.Country;
                }
                if (!String.IsNullOrWhiteSpace(request.State))
                {
                    newLocation.State = request.State;
                }
                if (!String.IsNullOrWhiteSpace(request.City))
                {
                    newLocation.City = request.City;
                }
                if (!String.IsNullOrWhiteSpace(request.ZipCode))
                {
                    newLocation.ZipCode = request.ZipCode;
                }
                if (!String.IsNullOrWhiteSpace(request.AddressLine1))
                {
                    newLocation.AddressLine1 = request.AddressLine1;
                }

                _context.Locations.Add(newLocation);
                // Any database failure here goes to the catch block and becomes a server-error
                // result, so nothing is partially reported as created.
                await _context.SaveChangesAsync();

                return ApiResult<LocationDetailResponse>.ResponseSuccess($"You have successfully created a new location '{newLocation.Name}'!");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AdminLocationService: {Message}", ex.Message);
                // The inner exception's message is preferred when there is one. For a wrapped
                // database exception, that surfaces the underlying provider error instead of the
                // generic wrapper text.
                return ApiResult<LocationDetailResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Returns one location mapped to LocationDetailResponse. User is eagerly loaded so the
        /// mapping can read the owner. This query adds no IsDeleted condition.
        /// </summary>
        public async Task<ApiResult<LocationDetailResponse>> GetLocationByIdAsync(Guid id)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();

                if (await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id) is null)
                {
                    return ApiResult<LocationDetailResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                // Filtering by both id and parent id means a location owned by another account
                // produces NotFound, exactly as an unknown id does.
                var location = await _context.Locations.Include(p => p.User).FirstOrDefaultAsync(query => query.Id == id && query.UserId == parentId);

                if (location is null)
                {
                    return ApiResult<LocationDetailResponse>.ResponseNotFound($"No location found against the id '{id}'");
                }

                return ApiResult<LocationDetailResponse>.ResponseSuccess(_mapper.Map<LocationDetailResponse>(location));

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AdminLocationService: {Message}", ex.Message);
                return ApiResult<LocationDetailResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Replaces a location's name and address fields after validation. The entity is loaded
        /// tracked, so SaveChangesAsync writes only the properties assigned here.
        /// </summary>
        public async Task<ApiResult<LocationDetailResponse>> UpdateLocationAsync(UpdateLocationRequest request)
        {
            try
            {
                // validate request
                await request.ValidateAsync();
                if (!request.IsValid)
                {
                    return ApiResult<LocationDetailResponse>.ResponseBadRequest(new ErrorList(
                        request.ValidationResult.Errors
                    ));
                }
                var userInfo = _currentUser.GetCurrentUser();

                if (await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id) is null)
                {
                    return ApiResult<LocationDetailResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                // Ownership is enforced the same way as in the other methods: a matching id under
                // a different parent gives NotFound.
                var location = await _context.Locations.FirstOrDefaultAsync(query => query.Id == request.Id && query.UserId == parentId);
                if (location is null)
                {
                    return ApiResult<LocationDetailResponse>.ResponseNotFound($"No location found against the location id '{request.Id}'");
                }

                location.Name = request.Name;
                // Unlike create, a blank optional field here is written as null. Omitting Country
                // in an update therefore clears a stored country instead of keeping it, and the
                // same holds for the four lines below.
                location.Country = !String.IsNullOrWhiteSpace(request.Country) ? request.Country : null;
                location.State = !String.IsNullOrWhiteSpace(request.State) ? request.State : null;
                location.City = !String.IsNullOrWhiteSpace(request.City) ? request.City : null;
                location.ZipCode = !String.IsNullOrWhiteSpace(request.ZipCode) ? request.ZipCode : null;
                location.AddressLine1 = !String.IsNullOrWhiteSpace(request.AddressLine1) ? request.AddressLine1 : null;

                await _context.SaveChangesAsync();
                return ApiResult<LocationDetailResponse>.ResponseSuccess($"You have successfully updated location '{location.Name}'!");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AdminLocationService: {Message}", ex.Message);
                return ApiResult<LocationDetailResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Soft-deletes a location by setting IsDeleted. The row stays in the table and
        /// RecoverLocationAsync can restore it.
        /// </summary>
        public async Task<ApiResult> DeleteLocationAsync(Guid id)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();

                if (await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id) is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                var location = await _context.Locations.FirstOrDefaultAsync(query => query.Id == id && query.UserId == parentId);

                if (location is null)
                {
                    return ApiResult.ResponseNotFound($"No location found against the id '{id}'");
                }
                // A second delete of the same location returns Conflict instead of success, so
                // callers can tell the state was already set.
                if (location.IsDeleted)
                {
                    return ApiResult.ResponseConflict("The location has already been deleted.");
                }

                location.IsDeleted = true;
                await _context.SaveChangesAsync();

                return ApiResult.ResponseSuccess($"You have successfully deleted the location '{location.Name}'!");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AdminLocationService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Reverses the soft delete. It mirrors DeleteLocationAsync, with the conflict check
        /// inverted.
        /// </summary>
        public async Task<ApiResult> RecoverLocationAsync(Guid id)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();

                if (await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id) is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                var location = await _context.Locations.FirstOrDefaultAsync(query => query.Id == id && query.UserId == parentId);

                if (location is null)
                {
                    return ApiResult.ResponseNotFound($"No location found against the id '{id}'");
                }
                // Recovering a location that is not deleted returns Conflict and makes no write.
                if (!location.IsDeleted)
                {
                    return ApiResult.ResponseConflict("The location has already been recovered.");
                }

                location.IsDeleted = false;
                await _context.SaveChangesAsync();

                return ApiResult.ResponseSuccess($"You have successfully recovered the location '{location.Name}'!");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AdminLocationService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        #endregion

        #region Queries

        /// <summary>
        /// Lists the parent account's locations newest first, one page at a time. It can narrow the
        /// list by one search field, and it formats CreatedAt and UpdatedAt for the caller's time
        /// zone and date/time preferences read from the JWT.
        /// </summary>
        public async Task<ApiResult<PagedResult<LocationListItemResponse>>> ListLocationsAsync(LocationListRequest request)
        {
            try
            {
                // Extract user timezone, date and time format from JWT token
                var userTimezone = _jwtToken.ExtractTimezone();
                var userDateFormat = _jwtToken.ExtractDateFormat();
                var userTimeFormat = _jwtToken.ExtractTimeFormat();

                var userInfo = _currentUser.GetCurrentUser();

                if (await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id) is null)
                {
                    return ApiResult<PagedResult<LocationListItemResponse>>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                // User and UserLocations with their User are loaded for the mapper and for the
                // Manager search. The Where clause limits rows to the caller's parent account.
                var query = _context.Locations
                    .Include(l => l.User)
                    .Include(l => l.UserLocations)
                        .ThenInclude(ul => ul.User)
                    .Where(q => q.UserId == parentId);

                // Apply search filters
                if (!String.IsNullOrEmpty(request.SearchQuery))
                {
                    // QueryType picks which single field is searched, and a value not listed falls
                    // through to the unfiltered query. Each branch trims and lowercases the search
                    // text and compares it with a lowercased field value, so matching ignores case
                    // and surrounding spaces.
                    query = request.QueryType switch
                    {
                        Requests.AdminRequests.LocationRequests.LocationQueryType.Location =>
                            query.Where(l => l.Name.ToLower().Contains(request.SearchQuery.Trim().ToLower())),
                        Requests.AdminRequests.LocationRequests.LocationQueryType.Manager =>
                            query.Where(l => l.UserLocations != null &&
                                l.UserLocations.Any(ul =>
                                    (ul.User.FirstName + " " + ul.User.LastName).ToLower().Contains(request.SearchQuery.Trim().ToLower()))),
                        Requests.AdminRequests.LocationRequests.LocationQueryType.Phone =>
                            query.Where(l => l.PhoneNumber != null &&
                                l.PhoneNumber.ToLower().Contains(request.SearchQuery.Trim().ToLower())),
                        Requests.AdminRequests.LocationRequests.LocationQueryType.Status =>
                            query.Where(l => l.Status.ToString().ToLower().Contains(request.SearchQuery.Trim().ToLower()) ||
                                             ((int)l.Status == 0 && request.SearchQuery.Trim().ToLower().Contains("active") && !request.SearchQuery.Trim().ToLower().Contains("inactive")) ||
                                             ((int)l.Status == 1 && request.SearchQuery.Trim().ToLower().Contains("inactive"))),
                        _ => query
                    };
                }

                // Ordering by CreatedAt before paging keeps page boundaries consistent between
                // requests: page 1 holds the newest rows.
                var locations = await query
                    .OrderByDescending(q => q.CreatedAt)
                    .ToPagedResultAsync(request.PageNumber, request.PageSize);

                // An empty page returns NotFound rather than an empty success. That includes a
                // page number past the last page and an account with no locations.
                if (locations.Items.Count == 0)
                {
                    return ApiResult<PagedResult<LocationListItemResponse>>.ResponseNotFound("No locations found!");
                }

                // Map locations to responses
                var responses = _mapper.Map<List<LocationListItemResponse>>(locations.Items);

                // Apply custom date formatting based on user preferences
                for (int i = 0; i < responses.Count; i++)
                {
                    // Responses and entities are paired by index, which relies on the mapper
                    // returning a list of the same length and order as locations.Items.
                    var response = responses[i];
                    var location = locations.Items[i];

                    // Format CreatedAt
                    if (location.CreatedAt != DateTime.MinValue && location.CreatedAt != DateTime.MaxValue)
                    {
                        try
                        {
                            // A value whose Kind is Unspecified or Local is relabeled as UTC
                            // without shifting its clock time. Stored times are therefore taken to
                            // be UTC already.
                            var utcDateTime = location.CreatedAt.Kind == DateTimeKind.Utc
                                ? location.CreatedAt
                                : DateTime.SpecifyKind(location.CreatedAt, DateTimeKind.Utc);

                            // Without a time-zone claim, the conversion falls back to the fixed
                            // zone named here.
                            var convertedDateTime = _timezoneHelper.ConvertToLocalTime(utcDateTime, userTimezone ?? "America/Los_Angeles");

                            // The full string joins the date and time patterns with a space. With
                            // no preferences this gives "MM/dd/yyyy hh:mm tt", a 12-hour clock
                            // with AM/PM.
                            response.CreatedAt = convertedDateTime.ToString($"{userDateFormat ?? "MM/dd/yyyy"} {userTimeFormat ?? "hh:mm tt"}");
                            response.CreatedAtDate = convertedDateTime.ToString(userDateFormat ?? "MM/dd/yyyy");
                            response.CreatedAtTime = convertedDateTime.ToString(userTimeFormat ?? "hh:mm tt");
                        }
                        catch
                        {
                            // If the zone conversion or a format pattern throws, CreatedAt falls
                            // back to the stored value as "yyyy-MM-dd HH:mm:ss". CreatedAtDate and
                            // CreatedAtTime keep their mapped values.
                            response.CreatedAt = location.CreatedAt.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                    }

                    // Format UpdatedAt
                    if (location.UpdatedAt.HasValue &&
                        location.UpdatedAt.Value != DateTime.MinValue &&
                        location.UpdatedAt.Value != DateTime.MaxValue)
                    {
                        try
                        {
                            var utcDateTime = location.UpdatedAt.Value.Kind == DateTimeKind.Utc
                                ? location.UpdatedAt.Value
                                : DateTime.SpecifyKind(location.UpdatedAt.Value, DateTimeKind.Utc);

                            var convertedDateTime = _timezoneHelper.ConvertToLocalTime(utcDateTime, userTimezone ?? "America/Los_Angeles");

                            response.UpdatedAt = convertedDateTime.ToString($"{userDateFormat ?? "MM/dd/yyyy"} {userTimeFormat ?? "hh:mm tt"}");
                            response.UpdatedAtDate = convertedDateTime.ToString(userDateFormat ?? "MM/dd/yyyy");
                            response.UpdatedAtTime = convertedDateTime.ToString(userTimeFormat ?? "hh:mm tt");
                        }
                        catch
                        {
                            response.UpdatedAt = location.UpdatedAt.Value.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                    }
                }

                // Builds a new paged result from the formatted responses while keeping the total
                // count and paging numbers from the entity query.
                return ApiResult<PagedResult<LocationListItemResponse>>.ResponseSuccess(new PagedResult<LocationListItemResponse>(
                    responses,
                    locations.TotalCount,
                    locations.PageNumber,
                    locations.PageSize
                ));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AdminLocationService: {Message}", ex.Message);
                return ApiResult<PagedResult<LocationListItemResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Toggles a location between Active and Inactive and saves. Any status other than Active
        /// becomes Active. Ownership and not-found handling match the other single-location
        /// methods.
        /// </summary>
        public async Task<ApiResult<LocationDetailResponse>> UpdateLocationStatusAsync(Guid id)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();

                if (await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id) is null)
                {
                    return ApiResult<LocationDetailResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                var location = await _context.Locations.FirstOrDefaultAsync(query => query.Id == id && query.UserId == parentId);

                if (location is null)
                {
                    return ApiResult<LocationDetailResponse>.ResponseNotFound($"No location found against the id '{id}'");
                }

                location.Status = location.Status == Shared.Enums.LocationStatusTypes.Active ? Shared.Enums.LocationStatusTypes.Inactive : Shared.Enums.LocationStatusTypes.Active;

                await _context.SaveChangesAsync();

                return ApiResult<LocationDetailResponse>.ResponseSuccess($"You have successfully updated the status of location '{location.Name}'!");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AdminLocationService: {Message}", ex.Message);
                return ApiResult<LocationDetailResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        #endregion
    }
}
