/*
 * Serves the short id-and-name lists that fill selection lists, each scoped to the account tree of
 * the signed-in user. Most public methods follow one path: read the caller's id from _currentUser,
 * confirm a matching row in _context.Users, resolve the tree's root id through
 * _extractParent.GetParentIdAsync, then query one table filtered to that root and sorted by a name
 * or title column. Plain entity rows become LookupResponse items through _mapper, while the
 * compliance methods build their items by hand. An empty result is returned as not found rather
 * than as an empty success list, and any exception is caught and turned into a server-error
 * result.
 */
using AutoMapper;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Responses;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.PermissionAggregate;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;
using elralin.Shared.Enums.User;
using elralin.Shared.Result;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Domain.Entities.CategoryAggregate;
using Microsoft.AspNetCore.Http;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using System.Security.Claims;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Services
{
    /// <summary>
    /// Keeps no state of its own between calls; every list is read fresh from _context each time a
    /// method runs, and the fields only hold the injected dependencies.
    /// </summary>
    public class LookupService : ILookupService, IAppService
    {
        private readonly IDateTimeService _dateTimeService;
        private readonly IHashService _hashService;
        private readonly ITokenClaimsService _tokenClaimsService;
        /// <summary>
        /// Source of the caller's identity; the Id of the object returned by GetCurrentUser is the
        /// only value the methods read from it.
        /// </summary>
        private readonly ICurrentUserProvider _currentUser;
        /// <summary>
        /// EF Core context behind every query; most lookups add AsNoTracking, so the entities they
        /// return are not tracked by this context.
        /// </summary>
        private readonly DatabaseContext _context;
        private readonly IConfiguration _configuration;
        private readonly IFileStorageService _fileStorage;
        private readonly IMapper _mapper;
        private readonly IMediaAttachmentUploadService _media;
        /// <summary>
        /// Turns a user id into the id of the account whose data that user shares; every ownership
        /// filter below compares against the id it returns.
        /// </summary>
        private readonly IExtractParentService _extractParent;
        private readonly ILogger<LookupService> _logger;

        /// <summary>
        /// All dependencies come from the container and are stored as given, with no null checks.
        /// </summary>
        public LookupService(IDateTimeService dateTimeService, IHashService hashService, ITokenClaimsService tokenClaimsService, ICurrentUserProvider currentUser, DatabaseContext context, IConfiguration configuration, IFileStorageService fileStorage, IMapper mapper, IMediaAttachmentUploadService media, IExtractParentService extractParent, ILogger<LookupService> logger)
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


		// Fetches the current user, or null if not found
		private async Task<User?> GetActiveUserAsync()
		{
			// Returns the User row for the id in the caller's claims, queried without
			// AsNoTracking. GetPolicyTypesAsync and GetPolicyCategoriesAsync pass this row's Id to
			// GetParentIdAsync, which is the same value as the claims id because the lookup
			// matches on it.
			var userInfo = _currentUser.GetCurrentUser();
			return await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
		}


		/// <summary>
		/// Lists the users of the caller's tree: the root account with id parentId plus every user
		/// whose ParentId is parentId, skipping soft-deleted rows and sorting by first name. If
		/// GetParentIdAsync returns 7, the list holds user 7 and each user whose ParentId is 7.
		/// </summary>
		public async Task<ApiResult<List<LookupResponse>>> GetUsersAsync()
        {
            try
            {
                // Only the claims id is available here; the database lookup that follows confirms
                // a row with that id still exists before any data is read.
                var userInfo = _currentUser.GetCurrentUser();

                var _userInfo = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

                // A missing row yields an unauthorized result, so a session whose id has no User
                // row receives no data at all.
                if (_userInfo is null) return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                // Later filters compare against this root id instead of the caller's own id, so
                // two users in the same tree see the same lists.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var response = await _context.Users.AsNoTracking()
                                                   .Where(query => (query.ParentId == parentId || query.Id == parentId) && query.IsDeleted == false)
                                                   .OrderBy(x => x.FirstName)
                                                   .ToListAsync();

                // Callers must treat this not-found status as the empty case; no method in this
                // service returns a successful empty list.
                if (response.Count == 0) return ApiResult.ResponseNotFound("No users found on the server!");

                // The shape of each LookupResponse depends on the AutoMapper map registered for
                // User; the query itself loads whole User rows.
                return ApiResult.ResponseSuccess(_mapper.Map<List<LookupResponse>>(response));
            }
            catch (Exception ex)
            {
                // The full exception goes to the log, while the client gets only the message of
                // the immediate inner exception if there is one, otherwise the outer message.
                _logger.LogError(ex, "Error in LookupService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }

        }


		/// <summary>
		/// Teams are matched by owner (UserId == parentId), not by tree membership, so only teams
		/// owned by the root account appear; soft-deleted teams are skipped and the rest are sorted
		/// by Name.
		/// </summary>
		public async Task<ApiResult<List<LookupResponse>>> GetTeamsAsync()
		{
			try
			{
				var userInfo = _currentUser.GetCurrentUser();

				var _userInfo = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

				if (_userInfo is null) return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

				var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

				var response = await _context.Teams.AsNoTracking()
														   .Where(query => query.UserId == parentId && query.IsDeleted == false)
														   .OrderBy(x => x.Name).ToListAsync();

				if (response.Count == 0) return ApiResult.ResponseNotFound("No teams found on the server!");

				return ApiResult.ResponseSuccess(_mapper.Map<List<LookupResponse>>(response));
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in LookupService: {Message}", ex.Message);
				return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
			}

		}


		/// <summary>
		/// Lists roles owned by the root account, leaving out any role named "admin". The equality
		/// is translated to SQL, so whether "Admin" in other casing is also left out depends on the
		/// column's collation.
		/// </summary>
		public async Task<ApiResult<List<LookupResponse>>> GetRolesAsync()
		{
			try
			{
				var userInfo = _currentUser.GetCurrentUser();

				var _userInfo = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

				if (_userInfo is null) return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var response = await _context.Roles.AsNoTracking()
                                       .Where(query => query.UserId == parentId && query.Name != "admin" && query.IsDeleted == false)
														   .OrderBy(x => x.Name).ToListAsync();

				if (response.Count == 0) return ApiResult.ResponseNotFound("No roles found on the server!");

				return ApiResult.ResponseSuccess(_mapper.Map<List<LookupResponse>>(response));
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in LookupService: {Message}", ex.Message);
				return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
			}

		}

		/// <summary>
		/// Besides ownership and soft deletion, a location must have Status Active; inactive
		/// locations are left out even though they are not deleted.
		/// </summary>
		public async Task<ApiResult<List<LookupResponse>>> GetLocationsAsync()
		{
			try
			{
				var userInfo = _currentUser.GetCurrentUser();

				var _userInfo = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

				if (_userInfo is null) return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var response = await _context.Locations.AsNoTracking()
														   .Where(query => query.UserId == parentId && query.IsDeleted == false && query.Status == LocationStatusTypes.Active)
														   .OrderBy(x => x.Name).ToListAsync();

				if (response.Count == 0) return ApiResult.ResponseNotFound("No locations found on the server!");

				return ApiResult.ResponseSuccess(_mapper.Map<List<LookupResponse>>(response));
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in LookupService: {Message}", ex.Message);
				return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
			}

		}


		/// <summary>
		/// Departments owned by the root account that are not soft-deleted, sorted by Name.
		/// </summary>
		public async Task<ApiResult<List<LookupResponse>>> GetDepartmentsAsync()
		{
			try
			{
				var userInfo = _currentUser.GetCurrentUser();

				var _userInfo = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

				if (_userInfo is null) return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var response = await _context.Departments.AsNoTracking()
														   .Where(query => query.UserId == parentId && query.IsDeleted == false)
														   .OrderBy(x => x.Name).ToListAsync();

				if (response.Count == 0) return ApiResult.ResponseNotFound("No departments found on the server!");

				return ApiResult.ResponseSuccess(_mapper.Map<List<LookupResponse>>(response));
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in LookupService: {Message}", ex.Message);
				return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
			}

		}

		/// <summary>
		/// Only assessments of type OnlyAssessment that are Published count here, so drafts and
		/// other assessment types are never offered, even when owned by the root account.
		/// </summary>
		public async Task<ApiResult<List<LookupResponse>>> GetKnowledgeAssessmentsAsync()
		{
			try
			{
				var userInfo = _currentUser.GetCurrentUser();

				var _userInfo = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

				if (_userInfo is null) return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var response = await _context.Assessments.AsNoTracking()
														   .Where(query => query.UserId == parentId && query.IsDeleted == false && query.AssessmentType == AssessmentTypeEnum.OnlyAssessment && query.VisibilityStatus == AssessmentVisibilityStatusEnum.Published)
														   .OrderBy(x => x.Title).ToListAsync();

				if (response.Count == 0) return ApiResult.ResponseNotFound("No knowledge assessments found on the server!");

				return ApiResult.ResponseSuccess(_mapper.Map<List<LookupResponse>>(response));
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in LookupService: {Message}", ex.Message);
				return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
			}

		}


		/// <summary>
		/// Learning paths owned by the root account, not soft-deleted and with VisibilityStatus
		/// Published, sorted by Title.
		/// </summary>
		public async Task<ApiResult<List<LookupResponse>>> GetLearningPathsAsync()
		{
			try
			{
				var userInfo = _currentUser.GetCurrentUser();

				var _userInfo = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

				if (_userInfo is null) return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var response = await _context.LearningPaths.AsNoTracking()
														   .Where(query => query.UserId == parentId && query.IsDeleted == false && query.VisibilityStatus == LearningPathVisibilityStatusEnum.Published)
														   .OrderBy(x => x.Title).ToListAsync();

				if (response.Count == 0) return ApiResult.ResponseNotFound("No learning path found on the server!");

				return ApiResult.ResponseSuccess(_mapper.Map<List<LookupResponse>>(response));
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in LookupService: {Message}", ex.Message);
				return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
			}

		}


		/// <summary>
		/// Service providers owned by the root account and not soft-deleted, sorted by Name.
		/// </summary>
		public async Task<ApiResult<List<LookupResponse>>> GetServiceProvidersAsync()
		{
			try
			{
				var userInfo = _currentUser.GetCurrentUser();

				var _userInfo = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

				if (_userInfo is null) return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var response = await _context.ServiceProviders.AsNoTracking()
														   .Where(query => query.UserId == parentId && query.IsDeleted == false)
														   .OrderBy(x => x.Name).ToListAsync();

				if (response.Count == 0) return ApiResult.ResponseNotFound("No learning path found on the server!");

				return ApiResult.ResponseSuccess(_mapper.Map<List<LookupResponse>>(response));
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in LookupService: {Message}", ex.Message);
				return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
			}

		}

		/// <summary>
		/// Service provider templates owned by the root account and not soft-deleted, sorted by
		/// Title rather than Name.
		/// </summary>
		public async Task<ApiResult<List<LookupResponse>>> GetServiceProviderTemplatesAsync()
		{
			try
			{
				var userInfo = _currentUser.GetCurrentUser();

				var _userInfo = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

				if (_userInfo is null) return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var response = await _context.ServiceProviderTemplates.AsNoTracking()
														   .Where(query => query.UserId == parentId && query.IsDeleted == false)
														   .OrderBy(x => x.Title).ToListAsync();

				if (response.Count == 0) return ApiResult.ResponseNotFound("No learning path found on the server!");

				return ApiResult.ResponseSuccess(_mapper.Map<List<LookupResponse>>(response));
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in LookupService: {Message}", ex.Message);
				return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
			}

		}

		/// <summary>
		/// Service provider categories owned by the root account and not soft-deleted, sorted by
		/// Title.
		/// </summary>
		public async Task<ApiResult<List<LookupResponse>>> GetServiceProviderCategoriesAsync()
		{
			try
			{
				var userInfo = _currentUser.GetCurrentUser();

				var _userInfo = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

				if (_userInfo is null) return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var response = await _context.ServiceProviderCategories.AsNoTracking()
														   .Where(query => query.UserId == parentId && query.IsDeleted == false)
														   .OrderBy(x => x.Title).ToListAsync();

				if (response.Count == 0) return ApiResult.ResponseNotFound("No learning path found on the server!");

				return ApiResult.ResponseSuccess(_mapper.Map<List<LookupResponse>>(response));
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in LookupService: {Message}", ex.Message);
				return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
			}

		}


		/// <summary>
		/// Same ownership and soft-delete filter as the methods above, written in the other order;
		/// the order of the conditions does not change the generated query's result.
		/// </summary>
		public async Task<ApiResult<List<LookupResponse>>> GetCategoriesAsync()
		{
			try
			{
				var userInfo = _currentUser.GetCurrentUser();

				var _userInfo = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

				if (_userInfo is null) return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var response = await _context.Categories.AsNoTracking()
														   .Where(query => query.IsDeleted == false && query.UserId == parentId)
														   .OrderBy(x => x.Name).ToListAsync();

				if (response.Count == 0) return ApiResult.ResponseNotFound("No categories found on the server!");

				return ApiResult.ResponseSuccess(_mapper.Map<List<LookupResponse>>(response));
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in LookupService: {Message}", ex.Message);
				return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
			}

		}


		/// <summary>
		/// The caller picks one training category through type; a training is listed only if it
		/// matches that category exactly, belongs to the root account, is not deleted and has
		/// Status Published.
		/// </summary>
		public async Task<ApiResult<List<LookupResponse>>> GetTrainingsAsync(TrainingCategoryEnum type)
		{
			try
			{
				var userInfo = _currentUser.GetCurrentUser();

				var _userInfo = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

				if (_userInfo is null) return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var response = await _context.Trainings.AsNoTracking()
														   .Where(query => query.UserId == parentId && query.IsDeleted == false && query.Category == type && query.Status == TrainingStatusEnum.Published)
														   .OrderBy(x => x.Title).ToListAsync();

				if (response.Count == 0) return ApiResult.ResponseNotFound("No trainings found on the server!");

				return ApiResult.ResponseSuccess(_mapper.Map<List<LookupResponse>>(response));
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in LookupService: {Message}", ex.Message);
				return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
			}

		}


        /// <summary>
        /// Returns roles with their assigned officers instead of a flat list. Each officer name is
        /// FirstName plus a space plus the trimmed LastName, since Trim binds only to the last-name
        /// part; a user "Ann" with a null last name gives "Ann ".
        /// </summary>
        public async Task<ApiResult<List<RoleUsersResponse>>> GetComplianceRolesAsync()
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();

                var _userInfo = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

                if (_userInfo is null) return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                // The root id filters both sides of the join: the roles it owns and the users
                // allowed to appear under them.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Builds one entry per compliance role of parentId, each with the officers assigned
                // to it. GroupJoin acts as a left join, so a role with no matching officers still
                // appears with an empty UsersList. Only officers whose user is active and is
                // either the account with id parentId or one of its children are joined.
                var query = _context.ComplianceRoles.Where(cr => cr.UserId == parentId)
                        .GroupJoin(
                            _context.ComplianceOfficers.Where(co => (co.User.ParentId == parentId || co.User.Id == parentId) && co.User.Status == UserStatus.Active),
                            cr => cr.Id,
                            co => co.ComplianceRoleId,
                            (cr, coGroup) => new RoleUsersResponse
                            {
                                Id = cr.Id,
                                Name = cr.Name ?? string.Empty,
                                UsersList = coGroup.Select(co => new LookupResponse
                                {
                                    Id = co.ComplianceUserId,
                                    Name = (co.User.FirstName ?? "") + " " + (co.User.LastName ?? "").Trim()
                                }).ToList()
                            }
                        )
                        .OrderBy(x => x.Name);

                // The join, projection and ordering built above only form an expression until this
                // call, which sends them to the database as one query; projecting into
                // RoleUsersResponse means no entities are tracked.
                var response = await query.ToListAsync();

                // A role with no active officers still counts, so this not-found result only
                // occurs when the root account owns no compliance roles at all.
                return response.Any()
                    ? ApiResult.ResponseSuccess(response)
                    : ApiResult.ResponseNotFound("No compliance roles with users found.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in LookupService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }




        /// <summary>
        /// Lists compliance officers whose user is the root account or one of its children and is
        /// Active, leaving out any user who holds a role named "admin". One item is produced per
        /// matching ComplianceOfficers row; no de-duplication by ComplianceUserId is applied.
        /// </summary>
        public async Task<ApiResult<List<LookupResponse>>> GetComplianceUsersAsync()
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();

                var _userInfo = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

                if (_userInfo is null) return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // The admin exclusion checks the officer user's UserRoles for a role named "admin"
                // whose UserId is the officer's ComplianceUserId, so only an admin role held by
                // that same user removes the row.
                var complianceUsers = await _context.ComplianceOfficers.AsNoTracking()
                                                .Include(x => x.User)
                                                .Where(query => (query.User.ParentId == parentId || query.User.Id == parentId) && query.User.Status == UserStatus.Active &&
   !query.User.UserRoles.Any(userRole =>
       userRole.Role.Name == "admin" &&
       (userRole.UserId == query.ComplianceUserId))) // Exclude if already assigned to admin
.OrderBy(x => x.User.FirstName)
                                                .ThenBy(x => x.User.LastName)
                                                .ToListAsync();


                // The empty check runs on officer rows before projection, so an account whose only
                // officers are admins gets not found.
                if (complianceUsers.Count == 0) return ApiResult.ResponseNotFound("No compliance officers found on the server!");

                // Projection runs in memory on the loaded rows; User is present through Include,
                // and the null-conditional reads turn a missing name part into an empty string, so
                // a null LastName gives "Ann ".
                var response = complianceUsers.Select(item => new LookupResponse
                {
                    Id = item.ComplianceUserId,
                    Name = $"{item.User?.FirstName} {item.User?.LastName}",
                }).ToList();

                return ApiResult.ResponseSuccess(response);

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in LookupService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }

        }


		/// <summary>
		/// Lists active officers of the given investigator type; All skips the role filter. Unlike
		/// GetComplianceUsersAsync, only users whose ParentId is parentId qualify, so the root
		/// account itself never appears here.
		/// </summary>
		public async Task<ApiResult<List<LookupResponse>>> GetInvestigatorsAsync(InvestigatorTypeEnum investigatorType)
		{
			try
			{
				var userInfo = _currentUser.GetCurrentUser();

				var _userInfo = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

				if (_userInfo is null) return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // The role match strips spaces from the stored role name and compares it with the
                // enum member's name, so a role stored as "Ab Cd" matches a member named AbCd.
                // investigatorType.ToString() is computed before the query is sent, and case
                // matching follows the database collation.
                var investigators = await _context.ComplianceOfficers.AsNoTracking()
												.Include(x => x.User)
												.Where(query => query.User.ParentId == parentId && (investigatorType == InvestigatorTypeEnum.All || query.ComplianceRole.Name.Replace(" ", "") == investigatorType.ToString()) && query.User.Status == UserStatus.Active)
												.OrderBy(x => x.User.FirstName)
												.ThenBy(x => x.User.LastName)
												.ToListAsync();


				if (investigators.Count == 0) return ApiResult.ResponseNotFound("No compliance officers found on the server!");

				var response = investigators.Select(item => new LookupResponse
				{
					Id = item.ComplianceUserId,
					Name = $"{item.User?.FirstName} {item.User?.LastName}",
				}).ToList();

				return ApiResult.ResponseSuccess(response);

			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in LookupService: {Message}", ex.Message);
				return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
			}

		}


		/// <summary>
		/// Lists every incident category in the table with no account filter, loads each row's
		/// CreatedBy user alongside it, and sorts by Category; this query is tracked.
		/// </summary>
		public async Task<ApiResult<List<LookupResponse>>> GetIncidentCategoriesAsync()
		{
			try
			{
				// The user row is fetched only to confirm the session; its data is not used in the
				// query.
				if (await GetActiveUserAsync() is null) return ApiResult.ResponseUnauthorized("No active user session.");

				var response = await _context.IncidentCategories.Include(ic => ic.CreatedBy).OrderBy(x => x.Category).ToListAsync();

				if (!response.Any()) return ApiResult.ResponseNotFound("No incident categories found.");

				return ApiResult.ResponseSuccess(_mapper.Map<List<LookupResponse>>(response));
			}
			catch (Exception ex)
			{
				// Failures here return the message without writing a log entry.
				return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
			}
		}

		/// <summary>
		/// Policy types owned by the root account, with CreatedBy loaded and the list sorted by
		/// Type.
		/// </summary>
		public async Task<ApiResult<List<LookupResponse>>> GetPolicyTypesAsync()
		{
			try
			{
				var userInfo = await GetActiveUserAsync();
				if (userInfo is null) return ApiResult.ResponseUnauthorized("No active user session.");
				// The root id is resolved from the fetched row's Id, which equals the claims id
				// used for the lookup.
				var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var response = await _context.PolicyTypes.Include(pt => pt.CreatedBy).Where(pt => pt.UserId == parentId).OrderBy(x => x.Type).ToListAsync();

				if (!response.Any()) return ApiResult.ResponseNotFound("No policy types found.");

				return ApiResult.ResponseSuccess(_mapper.Map<List<LookupResponse>>(response));
			}
			catch (Exception ex)
			{
				// As in GetIncidentCategoriesAsync, the exception is returned as text without a
				// log entry.
				return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
			}
		}

		/// <summary>
		/// Policy categories owned by the root account, with CreatedBy loaded and the list sorted
		/// by Category; soft deletion is not part of this filter.
		/// </summary>
		public async Task<ApiResult<List<LookupResponse>>> GetPolicyCategoriesAsync()
		{
			try
			{
				var userInfo = await GetActiveUserAsync();
				if (userInfo is null) return ApiResult.ResponseUnauthorized("No active user session.");
				var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var response = await _context.PolicyCategories.Include(pc => pc.CreatedBy).Where(pc => pc.UserId == parentId).OrderBy(x => x.Category).ToListAsync();

				if (!response.Any()) return ApiResult.ResponseNotFound("No policy categories found.");

				return ApiResult.ResponseSuccess(_mapper.Map<List<LookupResponse>>(response));
			}
			catch (Exception ex)
			{
				// Returns the inner or outer exception message as a server error, without logging.
				return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
			}
		}



    }
}
