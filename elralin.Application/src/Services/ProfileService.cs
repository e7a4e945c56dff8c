/*
 * Serves the signed-in user's profile and the organization's MFA and session-timeout settings, all
 * read and written through the shared DatabaseContext and returned as ApiResult values. The
 * current user is taken from ICurrentUserProvider, and an organization is keyed by a user's
 * ParentId, or by the user's own Id when ParentId is null. GetProfile assembles one response from
 * the user row, the attachment store, the organization, role permissions, training counters, owner
 * settings and compliance-officer records. Every mutating method saves through the context before
 * writing its security audit entry. Every public method catches exceptions, logs them and turns
 * them into a server-error result instead of throwing.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests.Profile;
using elralin.Application.Responses.Profile;
using elralin.Application.Specifications.CommonSpecifications;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.PermissionAggregate;
using elralin.Domain.Entities.SecurityAuditAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Entities.UserAggregate.Events.ProfileEvents;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Result;
using elralin.Shared.Constants;
using System.Text.Json;
using elralin.Infrastructure.CloudStorage;

namespace elralin.Application.Services
{
    /// <summary>
    /// Application service that every profile and MFA endpoint goes through; every public method
    /// returns an ApiResult rather than letting exceptions escape.
    /// </summary>
    public class ProfileService : IProfileService
    {
        /// <summary>
        /// Source of the current time; GetProfile uses it to judge whether a daily MFA check has
        /// lapsed.
        /// </summary>
        private readonly IDateTimeService _dateTimeService;
        /// <summary>
        /// Compares plain passwords with stored hashes and produces new hashes; used only by
        /// ChangePassword.
        /// </summary>
        private readonly IHashService _hashService;
        private readonly ITokenClaimsService _tokenClaimsService;
        /// <summary>
        /// Supplies the Id and Name of the caller that the queries and audit entries are built
        /// around.
        /// </summary>
        private readonly ICurrentUserProvider _currentUser;
        /// <summary>
        /// Single EF Core context that every query and every SaveChangesAsync call in this class
        /// shares, so tracked entity changes are committed together.
        /// </summary>
        private readonly DatabaseContext _context;
        private readonly IConfiguration _configuration;
        private readonly IFileStorageService _fileStorage;
        private readonly IMapper _mapper;
        /// <summary>
        /// Attachment store for the profile image, keyed by the User type and the user's Id.
        /// </summary>
        private readonly IMediaAttachmentUploadService _media;
        private readonly IOtpCodeService _optCode;
        private readonly IAdminTrainingService _adminTrainingService;
        /// <summary>
        /// Resolves the parent (organization owner) Id for a user; GetProfile uses it to find the
        /// organization, the owner's settings and compliance roles.
        /// </summary>
        private readonly IExtractParentService _extractParent;
        private readonly ILogger<ProfileService> _logger;
        /// <summary>
        /// Writes security audit entries; GetMfaToggleHistoryAsync later reads them back from
        /// SecurityAuditLogs.
        /// </summary>
        private readonly ISecurityAuditLogService _securityAuditLogService;
        /// <summary>
        /// Receives every collaborator by dependency injection and stores it; no work happens at
        /// construction.
        /// </summary>
        public ProfileService(ITokenClaimsService tokenClaimsService, IHashService hashService, IDateTimeService dateTimeService, ICurrentUserProvider currentUser, DatabaseContext context, IConfiguration configuration, IFileStorageService fileStorage, IMapper mapper, IMediaAttachmentUploadService media, IOtpCodeService optCode, IAdminTrainingService adminTrainingService, IExtractParentService extractParent, ILogger<ProfileService> logger, ISecurityAuditLogService securityAuditLogService)
        {
            _tokenClaimsService = tokenClaimsService;
            _hashService = hashService;
            _dateTimeService = dateTimeService;
            _currentUser = currentUser;
            _context = context;
            _configuration = configuration;
            _fileStorage = fileStorage;
            _mapper = mapper;
            _media = media;
            _optCode = optCode;
            _adminTrainingService = adminTrainingService;
            _extractParent = extractParent;
            _logger = logger;
            _securityAuditLogService = securityAuditLogService;
        }

        /// <summary>
        /// Builds the caller's full profile in stages, each filling more fields of one
        /// ProfileResponse: base mapping, image, organization name, role and permissions, counters,
        /// MFA and logout settings, then compliance role.
        /// </summary>
        public async Task<ApiResult<ProfileResponse>> GetProfile()
        {
            try
            {
                // The session identity only gives the Id; the row is reloaded so role data and
                // security flags come from the database.
                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users
                    .Where(query => query.Id == userInfo.Id)
                    .Include(q => q.UserRoles)
                    .ThenInclude(q => q.Role)
                    .FirstOrDefaultAsync();

                // A session whose user row is gone is answered as unauthorized rather than not
                // found.
                if (user is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                var response = _mapper.Map<ProfileResponse>(user);

                // Get the profile image if it exists
                var profileImage = await _media.GetAttachmentForAsync<User>(userInfo.Id);
                if (profileImage is not null)
                {
                    response.ProfileImage = profileImage.FilePath;
                }

                // The parent Id drives three later lookups: organization name, owner settings for
                // non-admins, and the compliance-officer filter.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var getOrganizationName = await _context.Organizations
                    .FirstOrDefaultAsync(q => q.UserId == parentId);

                if (getOrganizationName is not null)
                {
                    response.OrganizationName = getOrganizationName.Name;
                }

                // RoleName reflects only the first role, but the permission lookup below covers
                // every role the user holds.
                var getUserRole = user.UserRoles.FirstOrDefault();
                if (getUserRole is not null)
                {
                    response.RoleName = getUserRole.Role.Name;
                    var roleIds = user.UserRoles.Select(ur => ur.RoleId).ToList();
                    // Distinct removes a permission granted by several roles, so each appears once
                    // in the response list.
                    var permissionIds = await _context.RolePermissions
                        .Where(q => roleIds.Contains(q.RoleId))
                        .Select(q => q.PermissionId)
                        .Distinct()
                        .ToListAsync();

                    // Ordering by Index, then Name gives the client a stable permission order.
                    var getUserRolePermissions = await _context.Permissions
                        .Where(p => permissionIds.Contains(p.Id))
                        .OrderBy(q => q.Index)
                        .ThenBy(q => q.Name)
                        .ToListAsync();
                    if (getUserRolePermissions.Count > 0)
                    {
                        // Access level is chosen by which known name sets the permissions touch:
                        // admin names and user names give Both, only admin names give Admin, only
                        // user names give User; with neither, CurrentAccess is not assigned here.
                        var adminPermissionNames = AdminPermissionNames.All.Select(p => p.Name).ToHashSet();
                        var userPermissionNames = UserPermissionNames.All.Select(p => p.Name).ToHashSet();
                        var hasAdmin = getUserRolePermissions.Any(p => adminPermissionNames.Contains(p.Name));
                        var hasUser = getUserRolePermissions.Any(p => userPermissionNames.Contains(p.Name));
                        if (hasAdmin && hasUser)
                            response.CurrentAccess = UserCurrentAccessRoleEnum.Both;
                        else if (hasAdmin)
                            response.CurrentAccess = UserCurrentAccessRoleEnum.Admin;
                        else if (hasUser)
                            response.CurrentAccess = UserCurrentAccessRoleEnum.User;
                        response.Permissions = getUserRolePermissions.Select(q => new ProfilePermissionListResponse()
                        {
                            PermissionId = q.Id,
                            PermissionName = q.Name,
                        }).ToList();
                    }
                }

                // Training counters come from the admin training service and are copied onto the
                // response as is.
                var results = _adminTrainingService.GetCountersAsync().Result.Value;

                response.Counters = results;

                // Get flags for role availability on the Web application.
                response.IsAdmin = response.CurrentAccess == UserCurrentAccessRoleEnum.Admin
                    || response.CurrentAccess == UserCurrentAccessRoleEnum.Both;
                // A user with no parent is treated as the organization owner.
                response.IsOrganizationOwner = user.ParentId == null;

                // Get mfa and password info.
                var isAdmin = response.CurrentAccess == UserCurrentAccessRoleEnum.Admin || response.CurrentAccess == UserCurrentAccessRoleEnum.Both;
                response.Is2FaEnabled = user.Is2FaEnabled;
                response.IsAdmin2FaConfigured = user.IsAdmin2FaConfigured;
                // Enum values are sent lower-cased, so the client receives the lower-case form of
                // the timeout type.
                response.MfaTimeoutType = user.MfaTimeoutType.ToString().ToLower();
                response.MfaTimeoutHour = user.MfaTimeoutHour;
                response.MfaTimeoutMinutes = user.MfaTimeoutMinutes;
                response.LogoutTimeoutHour = user.LogoutTimeoutHour;
                response.LogoutTimeoutMinute = user.LogoutTimeoutMinute;
                response.LogoutTimeoutType = user.LogoutTimeoutType.ToString().ToLower();
                bool isMfaDue = false;
                // MFA is due only when 2FA is on. With the Day type it is due when there is no
                // previous verification or when 24 hours or more have passed, e.g. verified 25
                // hours ago gives 25 >= 24, so due; verified 23 hours ago, not due. EveryLogin is
                // always due.
                if (user.Is2FaEnabled && user.MfaTimeoutType == TimeoutTypeEnum.Day)
                {
                    if (user.LastMfaVerifiedAt != null)
                    {
                        isMfaDue = (_dateTimeService.Now - user.LastMfaVerifiedAt.Value).TotalHours >= 24;
                    }
                    else {
                        isMfaDue = true;
                    }
                }
                else if (user.Is2FaEnabled && user.MfaTimeoutType == TimeoutTypeEnum.EveryLogin)
                {
                    isMfaDue = true;
                }
                else
                {
                    isMfaDue = false;
                }
                response.IsMfaDue = isMfaDue;
                response.IsMfaSetupComplete = user.IsMfaSetupComplete;
                response.MustChangePassword = user.MustChangePassword;
                response.IsRecoveryKeySaved = user.IsRecoveryKeySaved;
                response.IsSecurityQuestionsSet = user.IsSecurityQuestionsSet;
                response.IsTwoFactorEnabled = user.IsTwoFactorEnabled;

                // Admin 2FA must be organization-wide (same for Admin and User roles).
                // For Regular User: show Admin2FA/MFA Session Timeout from org (owner) settings.
                if (!isAdmin)
                {
                    var owner = await _context.Users
                        .FirstOrDefaultAsync(q => q.Id == parentId);
                    // If no owner row matches the parent Id, the user's own values loaded above
                    // remain in the response.
                    if (owner is not null)
                    {
                        response.IsAdmin2FaConfigured = owner.IsAdmin2FaConfigured;
                        response.MfaTimeoutType = owner.MfaTimeoutType.ToString().ToLower();
                        response.MfaTimeoutHour = owner.MfaTimeoutHour;
                        response.MfaTimeoutMinutes = owner.MfaTimeoutMinutes;
                        response.LogoutTimeoutHour = owner.LogoutTimeoutHour;
                        response.LogoutTimeoutMinute = owner.LogoutTimeoutMinute;
                        response.LogoutTimeoutType = owner.LogoutTimeoutType.ToString().ToLower();
                    }
                }

                // Get compliance role information
                var complianceOfficer = await _context.ComplianceOfficers
                    .Include(co => co.ComplianceRole)
                    .Include(co => co.User)
                    .Where(co => co.ComplianceUserId == userInfo.Id 
                        && (co.User.ParentId == parentId || (co.User.Parent == null || co.User.Id == userInfo.Id))
                        && co.ComplianceRole.UserId == parentId && co.User.Status == UserStatusEnum.Active)
                    .FirstOrDefaultAsync();

                // The label is the officer type followed by the role name, e.g. a primary officer
                // in a role named Privacy gives "Primary Privacy"; with no match the field is
                // explicitly null.
                if (complianceOfficer is not null && complianceOfficer.ComplianceRole is not null)
                {
                    // OfficerType: "Primary" or "Secondary" from ComplianceOfficer.OfficerType enum, followed by role name
                    var officerType = complianceOfficer.OfficerType == ComplianceOfficerTypeEnum.Primary ? "Primary" : "Secondary";
                    response.ComplianceRole = $"{officerType} {complianceOfficer.ComplianceRole.Name}";
                }
                else
                {
                    response.ComplianceRole = null;
                }

                return ApiResult.ResponseSuccess(response);
            }
            catch (Exception ex)
            {
                // Any failure in the steps above ends here; the inner exception's message is
                // preferred over the outer one in the returned error.
                _logger.LogError(ex, "Error in ProfileService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Validates the request, applies name, job title and phone changes to the caller's row and
        /// returns the freshly mapped profile.
        /// </summary>
        public async Task<ApiResult<ProfileResponse>> UpdateProfile(ProfileUpdateRequest request)
        {
            try
            {
                // Validation runs first so an invalid request returns its error list without
                // touching the database.
                await request.ValidateAsync();

                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users
                    .Where(query => query.Id == userInfo.Id)
                    .FirstOrDefaultAsync();

                if (user is null)
                {
                    // Unlike the other methods, a missing user here is reported as not found
                    // rather than unauthorized.
                    return ApiResult.ResponseNotFound("There is no active user session found. Please log in to continue.");
                }

                user.SetFirstName(request.FirstName);
                user.SetLastName(request.LastName);
                // Blank or whitespace job titles clear the stored value instead of keeping the old
                // one.
                if (!string.IsNullOrWhiteSpace(request.JobTitle))
                {
                    user.JobTitle = request.JobTitle;
                }
                else
                {
                    user.JobTitle = null;
                }

                // Phone number and country code are set or cleared together, so a blank phone also
                // removes the country code.
                if (!string.IsNullOrWhiteSpace(request.PhoneNumber))
                {
                    user.PhoneNumber = request.PhoneNumber;
                    user.CountryCode = request.CountryCode;
                }
                else
                {
                    user.PhoneNumber = null;
                    user.CountryCode = null;
                }

                await _context.SaveChangesAsync();

                // The response is mapped only from the user row, so fields GetProfile fills from
                // other sources, such as permissions, counters and compliance role, are not filled
                // here.
                return ApiResult.ResponseSuccess(_mapper.Map<ProfileResponse>(user));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in ProfileService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Resolves the caller's row; an existing user is answered with a bad-request result and
        /// nothing is changed or deleted.
        /// </summary>
        public async Task<ApiResult> DeleteProfile()
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();

                var user = await _context.Users
                    .Where(query => query.Id == userInfo.Id)
                    .FirstOrDefaultAsync();

                if (user is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                return ApiResult.ResponseBadRequest("This service is currently unavailable. Please try again later.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in ProfileService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Changes the caller's password after confirming the old one and rejecting reuse of the
        /// current one.
        /// </summary>
        public async Task<ApiResult> ChangePassword(ProfileChangePasswordRequest request)
        {
            try
            {
                await request.ValidateAsync();

                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                var userInfo = _currentUser.GetCurrentUser();
                var getUser = await _context.Users
                    .Where(query => query.Id == userInfo.Id)
                    .FirstOrDefaultAsync();

                if (getUser is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // The old password must match the stored hash; otherwise the request is refused as
                // unauthorized.
                if (!_hashService.Compare(request.OldPassword, getUser.HashedPassword))
                {
                    return ApiResult.ResponseUnauthorized("The password you entered is incorrect. Please try again with a valid password.");
                }

                // A new password that matches the current hash is refused with 422 so the password
                // actually changes.
                if (_hashService.Compare(request.NewPassword, getUser.HashedPassword))
                {
                    return ApiResult.ResponseUnprocessableEntity("The new password cannot be the same as the current password. Please choose a different one.");
                }

                // The new hash is stored and a PasswordChanged domain event is attached to the
                // entity; both are persisted by the single SaveChangesAsync below.
                getUser.SetHashedPassword(_hashService.Hash(request.NewPassword));
                getUser.AddDomainEvent(new PasswordChanged(getUser));
                getUser.UpdatedAt = DateTime.UtcNow;

                await _context.SaveChangesAsync();

                return ApiResult.ResponseSuccess("Your password has been changed successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in ProfileService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Replaces the caller's profile image through the attachment service under the
        /// ProfileImages folder.
        /// </summary>
        public async Task<ApiResult<ProfileResponse>> UpdateProfilePicture(ProfilePictureUpdateRequest request)
        {
            try
            {
                // Checked before any database access so a missing file never reaches the upload
                // call.
                if (request.ProfileImage is null)
                {
                    return ApiResult.ResponseConflict("A profile image is required. Please upload a valid image file to proceed.");
                }

                var userInfo = _currentUser.GetCurrentUser();
                var getUser = await _context.Users
                    .Where(query => query.Id == userInfo.Id)
                    .FirstOrDefaultAsync();

                if (getUser is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // The upload service returns false when it could not store the file, which is
                // reported as a conflict rather than a server error.
                var update = await _media.UploadOrReplaceAsync<User>(userInfo.Id, "ProfileImages", request.ProfileImage);
                return !update ? ApiResult.ResponseConflict("Unable to update your profile image. Please upload a valid image file and try again.") : ApiResult.ResponseSuccess("Your profile image has been successfully updated.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in ProfileService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Sets the enforced 2FA flag on the given user and on every user whose ParentId is that
        /// user, then audits the change.
        /// </summary>
        public async Task<ApiResult> ToggleEnforcedMfa(ToggleMfaRequest request)
        {
            try
            {
                // Guid.Parse throws on malformed ids; the catch block turns that into a server
                // error instead of a bad request.
                var user = await _context.Users.Where(x => x.Id.Equals(Guid.Parse(request.userId))).FirstOrDefaultAsync();
                if (user is null)
                {
                    return ApiResult.ResponseNotFound("User not found");
                }

                // A user from another organization is answered exactly like a missing one, so the
                // caller cannot tell the two apart.
                if (!await IsSameOrganizationAsync(user))
                {
                    return ApiResult.ResponseNotFound("User not found");
                }

                user.Is2FaEnabled = request.IsMfa;
                // Only direct children are updated; users whose parent is another user are not
                // reached by this query.
                var users = await _context.Users
                    .Where(query => query.ParentId == user.Id)
                    .ToListAsync();
                if (users.Count > 0)
                {
                    foreach (var data in users)
                    {
                        data.Is2FaEnabled = request.IsMfa;
                    }
                }
                // The target and all children are committed in one save, so they change together
                // or not at all.
                await _context.SaveChangesAsync();

                var ctx = _currentUser.GetCurrentUser();
                // The audit entry records only the actor, with no target user, since it describes
                // an organization-wide setting.
                await _securityAuditLogService.LogAsync(
                    SecurityAuditEventType.SystemSetting,
                    request.IsMfa ? "MFA enforcement turned on for organization" : "MFA enforcement turned off for organization",
                    actorUserId: ctx.Id);

                return ApiResult.ResponseSuccess(request.IsMfa ? "You have successfully turned on the MFA for all users!" : "You have successfully turned off the MFA for all users!");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in ProfileService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Marks admin 2FA as configured for a user in the caller's organization and audits it with
        /// both actor and target.
        /// </summary>
        public async Task<ApiResult> EnableMfa(EnableDisableMfaRequest request)
        {
            try
            {
                // As in the other MFA methods, an unparsable id throws and surfaces as a server
                // error.
                var user = await _context.Users.Where(x => x.Id.Equals(Guid.Parse(request.userId))).FirstOrDefaultAsync();
                if (user is null)
                {
                    return ApiResult.ResponseNotFound("User not found");
                }

                if (!await IsSameOrganizationAsync(user))
                {
                    return ApiResult.ResponseNotFound("User not found");
                }

                // Only IsAdmin2FaConfigured changes; the separate Is2FaEnabled flag is left as it
                // was.
                user.IsAdmin2FaConfigured = true;
                await _context.SaveChangesAsync();

                var ctx = _currentUser.GetCurrentUser();
                await _securityAuditLogService.LogAsync(
                    SecurityAuditEventType.TwoFactorEnabled,
                    $"{ctx.Name} has enabled two-factor authentication",
                    ctx.Id,
                    user.Id);

                return ApiResult.ResponseSuccess("You have successfully enabled the MFA");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in ProfileService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Clears the admin 2FA configured flag for a user in the caller's organization and audits
        /// it with actor and target.
        /// </summary>
        public async Task<ApiResult> DisableMfa(EnableDisableMfaRequest request)
        {
            try
            {
                var user = await _context.Users.Where(x => x.Id.Equals(Guid.Parse(request.userId))).FirstOrDefaultAsync();
                if (user is null)
                {
                    return ApiResult.ResponseNotFound("User not found");
                }
                if (!await IsSameOrganizationAsync(user))
                {
                    return ApiResult.ResponseNotFound("User not found");
                }
                // Only this flag changes; Is2FaEnabled keeps its current value.
                user.IsAdmin2FaConfigured = false;
                await _context.SaveChangesAsync();

                var ctx = _currentUser.GetCurrentUser();
                await _securityAuditLogService.LogAsync(
                    SecurityAuditEventType.TwoFactorDisabled,
                    "MFA disabled",
                    ctx.Id,
                    user.Id);

                return ApiResult.ResponseSuccess("You have successfully disabled the MFA");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in ProfileService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Sets Is2FaEnabled on a list of users and writes one audit entry per user, carrying the
        /// trimmed reason in the payload.
        /// </summary>
        public async Task<ApiResult> Update2FaEnabledAsync(Update2FaEnabledRequest request)
        {
            try
            {
                // A null reason becomes empty, so disabling without a reason fails the 3-character
                // minimum; enabling accepts any reason, including none.
                var reason = (request.Reason ?? string.Empty).Trim();
                if (!request.Is2FaEnabled)
                {
                    // Lengths are checked after trimming, e.g. "  ok  " trims to "ok", length 2,
                    // and is rejected.
                    if (reason.Length < 3)
                        return ApiResult.ResponseBadRequest("Please provide a reason (at least 3 characters) for disabling MFA.");
                    if (reason.Length > 500)
                        return ApiResult.ResponseBadRequest("Reason is too long (max 500 characters).");
                }

                // Ids with no matching row are simply absent from the list; an empty id list gives
                // no users and still ends in success.
                var usersList = await _context.Users
                    .Where(x => request.UserIdList.Contains(x.Id))
                    .ToListAsync();

                if (usersList == null)
                {
                    return ApiResult.ResponseNotFound("User not found");
                }

                // Every user is checked before any is changed, so one user from another
                // organization rejects the whole batch with no partial update.
                foreach (var user in usersList)
                {
                    if (!await IsSameOrganizationAsync(user))
                    {
                        return ApiResult.ResponseNotFound("User not found");
                    }
                }

                foreach (var user in usersList)
                {
                    user.Is2FaEnabled = request.Is2FaEnabled;
                }
                // All flag changes are committed in one save before any audit entry is written.
                await _context.SaveChangesAsync();

                var ctx = _currentUser.GetCurrentUser();
                var eventType = request.Is2FaEnabled ? SecurityAuditEventType.TwoFactorEnabled : SecurityAuditEventType.TwoFactorDisabled;
                foreach (var user in usersList)
                {
                    var description = request.Is2FaEnabled
                        ? $"{ctx.Name} has enabled two-factor authentication for {user.FirstName}"
                        : $"{ctx.Name} has disabled two-factor authentication for {user.FirstName}";
                    // The payload is an anonymous object with a Reason property;
                    // GetMfaToggleHistoryAsync reads the Reason property back from the stored
                    // JSON.
                    object payload = new { Reason = reason };
                    await _securityAuditLogService.LogAsync(eventType, description, ctx.Id, user.Id, null, payload);
                }

                return ApiResult.ResponseSuccess(request.Is2FaEnabled ? "You have successfully enabled 2FA for the user." : "You have successfully disabled 2FA for the user.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in ProfileService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Returns up to the 200 newest 2FA enable and disable audit entries for a target user,
        /// limited to the caller's own organization.
        /// </summary>
        public async Task<ApiResult<MfaToggleHistoryResponse>> GetMfaToggleHistoryAsync(Guid targetUserId)
        {
            try
            {
                var ctx = _currentUser.GetCurrentUser();
                // An empty Guid is treated the same as having no identity at all.
                if (ctx == null || ctx.Id == Guid.Empty)
                    return ApiResult<MfaToggleHistoryResponse>.ResponseUnauthorized("Unable to identify the requesting user.");

                // Get the authenticated user's entity
                var requestingUser = await _context.Users.FirstOrDefaultAsync(u => u.Id == ctx.Id);
                if (requestingUser == null)
                    return ApiResult<MfaToggleHistoryResponse>.ResponseUnauthorized("Unable to identify the requesting user.");

                // Get the target user's entity to verify same org
                var targetUser = await _context.Users.FirstOrDefaultAsync(u => u.Id == targetUserId);
                // A missing target gets the same forbidden answer as a cross-organization one, so
                // existence cannot be probed.
                if (targetUser == null)
                    return ApiResult<MfaToggleHistoryResponse>.ResponseForbidden("You can only view MFA history for users in your own organization.");

                // Same org check
                var requestingOrgId = requestingUser.ParentId ?? requestingUser.Id;
                var targetOrgId = targetUser.ParentId ?? targetUser.Id;
                if (requestingOrgId != targetOrgId)
                    return ApiResult<MfaToggleHistoryResponse>.ResponseForbidden("You can only view MFA history for users in your own organization.");

                // Query audit logs where event type is TwoFactorEnabled or TwoFactorDisabled
                // AND target matches
                var auditData = await _context.SecurityAuditLogs
                    .AsNoTracking()
                    .Where(a => (a.EventType == SecurityAuditEventType.TwoFactorEnabled ||
                                 a.EventType == SecurityAuditEventType.TwoFactorDisabled) &&
                                a.TargetUserId == targetUserId)
                    .OrderByDescending(a => a.OccurredAt)
                    .Take(200)
                    .Select(a => new
                    {
                        a.Id,
                        a.EventType,
                        ActorFirstName = a.ActorUser != null ? a.ActorUser.FirstName : null,
                        ActorLastName = a.ActorUser != null ? a.ActorUser.LastName : null,
                        ActorEmail = a.ActorUser != null && a.ActorUser.Email != null ? a.ActorUser.Email.Address : null,
                        a.PayloadJson,
                        a.OccurredAt
                    })
                    .ToListAsync();

                // Shaping happens in memory because it needs string joining and JSON parsing.
                var items = auditData.Select(r =>
                {
                    // Display name joins the non-blank first and last names; if both are blank the
                    // email is used, and if that is blank too, "Unknown".
                    var toggledBy = string.Join(" ", new[] { r.ActorFirstName, r.ActorLastName }
                        .Where(p => !string.IsNullOrWhiteSpace(p))).Trim();
                    if (string.IsNullOrWhiteSpace(toggledBy))
                        toggledBy = string.IsNullOrWhiteSpace(r.ActorEmail) ? "Unknown" : r.ActorEmail;

                    var reason = string.Empty;
                    // Reason stays empty when the payload is missing, has no Reason property or
                    // fails to parse.
                    if (!string.IsNullOrEmpty(r.PayloadJson))
                    {
                        try
                        {
                            using var doc = JsonDocument.Parse(r.PayloadJson);
                            // TryGetProperty matches the name case-sensitively, so only a property
                            // named exactly Reason is read.
                            if (doc.RootElement.TryGetProperty("Reason", out var reasonProp))
                                reason = reasonProp.GetString() ?? string.Empty;
                        }
                        catch { /* ignore malformed payload */ }
                    }

                    return new MfaToggleHistoryItemResponse
                    {
                        Id = r.Id,
                        Is2FaEnabled = r.EventType == SecurityAuditEventType.TwoFactorEnabled,
                        ToggledByName = toggledBy,
                        ToggledByEmail = r.ActorEmail ?? string.Empty,
                        Reason = reason,
                        CreatedAt = r.OccurredAt
                    };
                }).ToList();

                return ApiResult<MfaToggleHistoryResponse>.ResponseSuccess(new MfaToggleHistoryResponse { Entries = items });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetMfaToggleHistoryAsync: {Message}", ex.Message);
                return ApiResult<MfaToggleHistoryResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Sets the caller's own MFA timeout to either every login or a 24-hour window; the owner's
        /// settings are not changed.
        /// </summary>
        public async Task<ApiResult> ConfigureMfaSessionAsync(ConfigureMfaSessionRequest request)
        {
            try
            {
                // Validate request
                await request.ValidateAsync();

                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users.FirstOrDefaultAsync(x => x.Id == userInfo.Id);
                if (user is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // Map MFA Session Timeout selection
                // Only update the user's own settings, not the owner's settings
                if (request.MfaFrequency == MfaFrequencyEnum.EveryLogin)
                {
                    // Every login requires 2FA
                    user.MfaTimeoutType = TimeoutTypeEnum.EveryLogin;
                    // Hours and minutes are stored as strings, so the zero values are written as
                    // text.
                    user.MfaTimeoutHour = "0";
                    user.MfaTimeoutMinutes = "0";
                }
                else
                {
                    // 24 hours
                    user.MfaTimeoutType = TimeoutTypeEnum.Day;
                    user.MfaTimeoutHour = "24";
                    user.MfaTimeoutMinutes = "0";
                }

                await _context.SaveChangesAsync();

                return ApiResult.ResponseSuccess("MFA session timeout setting updated successfully!");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in ProfileService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Updates the caller's inactivity logout timeout and writes an audit entry describing
        /// whether the total time went up, down or stayed the same.
        /// </summary>
        public async Task<ApiResult> ConfigureLogoutSessionAsync(ConfigureLogoutSessionRequest request)
        {
            try
            {
                // Validate request
                await request.ValidateAsync();

                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users.FirstOrDefaultAsync(x => x.Id == userInfo.Id);
                if (user is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // Map Logout Session Timeout selection
                // Only update the user's own settings, not the owner's settings

                // Capture old session timeout values before update
                int oldHours = int.TryParse(user.LogoutTimeoutHour, out var oh) ? oh : 0;
                int oldMinutes = int.TryParse(user.LogoutTimeoutMinute, out var om) ? om : 30; // default 30 min
                // Totals in minutes make the comparison independent of how the time is split, e.g.
                // "1" and "15" give 60 + 15 = 75.
                int oldTotalMinutes = (oldHours * 60) + oldMinutes;

                int newHours, newMinutes;
                // Missing custom hours or minutes count as 0 when computing the new total.
                if (request.LogoutTimeoutType == LogoutTimeoutTypeEnum.Custom)
                {
                    // Custom timeout with specified hours and minutes
                    newHours = request.LogoutTimeoutHour.GetValueOrDefault();
                    newMinutes = request.LogoutTimeoutMinute.GetValueOrDefault();
                }
                else
                {
                    // Default 30 minutes
                    newHours = 0;
                    newMinutes = 30;
                }

                // E.g. custom 2 hours and 0 minutes gives 120; compared with an old 75 this
                // produces "Timeout increased from 1h 15m to 2h".
                int newTotalMinutes = (newHours * 60) + newMinutes;

                user.LogoutTimeoutType = request.LogoutTimeoutType;
                // A custom request stores the raw nullable values, so a missing part is saved as
                // null and reads back as the parse fallback next time.
                if (request.LogoutTimeoutType == LogoutTimeoutTypeEnum.Custom)
                {
                    // Custom timeout with specified hours and minutes
                    user.LogoutTimeoutHour = request.LogoutTimeoutHour?.ToString();
                    user.LogoutTimeoutMinute = request.LogoutTimeoutMinute?.ToString();
                }
                else
                {
                    // Default 30 minutes
                    user.LogoutTimeoutHour = "0";
                    user.LogoutTimeoutMinute = "30";
                }

                // The settings are saved before the audit entry, so a failure in audit logging
                // leaves the new timeout committed.
                await _context.SaveChangesAsync();

                // Determine if it was increase, decrease, or maintain
                string description;
                // Equal totals give a generic message even when the type changed, e.g. custom 0h
                // 30m and the default both total 30.
                if (oldTotalMinutes == newTotalMinutes)
                {
                    description = "Session timeout (inactivity logout) settings updated";
                }
                else if (newTotalMinutes > oldTotalMinutes)
                {
                    description = $"Timeout increased from {FormatTimeout(oldHours, oldMinutes)} to {FormatTimeout(newHours, newMinutes)}";
                }
                else
                {
                    description = $"Timeout reduced from {FormatTimeout(oldHours, oldMinutes)} to {FormatTimeout(newHours, newMinutes)}";
                }

                await _securityAuditLogService.LogAsync(
                    SecurityAuditEventType.SystemSetting,
                    description,
                    actorUserId: userInfo.Id
                );

                return ApiResult.ResponseSuccess("Auto logout (for inactivity) settings updated successfully!");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in ProfileService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Reports whether the target shares the caller's organization key, ParentId or else own
        /// Id; an unidentifiable or missing caller always yields false.
        /// </summary>
        private async Task<bool> IsSameOrganizationAsync(User target)
        {
            var ctx = _currentUser.GetCurrentUser();
            if (ctx == null || ctx.Id == Guid.Empty)
                return false;
            var requestingUser = await _context.Users.FirstOrDefaultAsync(u => u.Id == ctx.Id);
            if (requestingUser == null)
                return false;
            return (requestingUser.ParentId ?? requestingUser.Id) == (target.ParentId ?? target.Id);
        }

        /// <summary>
        /// Formats a timeout compactly, e.g. (2, 15) gives "2h 15m", (2, 0) gives "2h", and (0, 0)
        /// gives "0m" since the last branch covers every case without hours.
        /// </summary>
        private string FormatTimeout(int hours, int minutes)
        {
            if (hours > 0 && minutes > 0)
            {
                return $"{hours}h {minutes}m";
            }
            else if (hours > 0)
            {
                return $"{hours}h";
            }
            else
            {
                return $"{minutes}m";
            }
        }
    }
}
