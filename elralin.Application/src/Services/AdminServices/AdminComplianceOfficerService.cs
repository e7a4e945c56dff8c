/*
 * Admin operations for an organization's compliance officers: listing the compliance roles with
 * their primary and secondary holders, assigning holders, listing users who can be picked, and
 * reading or changing the setting on whether one user may hold several roles. Every public method
 * resolves the signed-in user from ICurrentUserProvider and confirms that user still exists in the
 * database. It then scopes its reads and writes by the id GetParentIdAsync returns, which is the
 * key on ComplianceRoles and ComplianceSettings. Roles and settings are created lazily: the first
 * listing seeds three default roles, and the first settings read stores a default row. Officer
 * assignment saves first and only then hands off to a private helper that fills an email template
 * and raises system notifications, and that helper logs its own failures instead of returning
 * them.
 */
using System.Security.Claims;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Requests.AdminRequests.ComplianceRequests;
using elralin.Application.Responses.AdminResponses.ComplianceResponses;
using elralin.Domain.Entities.ComplianceManagement;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.MediaAttachmentAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Repositories;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Result;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using FluentValidation;

using Microsoft.Extensions.Configuration;
using elralin.Domain.Interfaces;
using elralin.Application.Interfaces.common;

namespace elralin.Application.Services.AdminServices;
/// <summary>
/// Keeps no per-request state in fields; each call reloads the user, the organization key and the
/// rows it needs from the database context.
/// </summary>
public class AdminComplianceOfficerService : IAdminComplianceOfficerService, IAppService
{
    /// <summary>
    /// Shared EF Core context: every method queries through it, and each write path commits with a
    /// single SaveChangesAsync on it.
    /// </summary>
    private readonly DatabaseContext _context;
    private readonly ICurrentUserProvider _currentUser;
    /// <summary>
    /// Maps the current user's id to the organization key stored as UserId on compliance roles and
    /// settings and compared against users' ParentId.
    /// </summary>
    private readonly IExtractParentService _extractParent;
    private readonly ISystemNotificationService _systemNotificationService;
    /// <summary>
    /// Used only after an officer update, to signal that compliance dashboard data changed.
    /// </summary>
    private readonly IComplianceDashboardRepository _complianceDashboardRepository;
    private readonly ILogger<AdminComplianceOfficerService> _logger;
    /// <summary>
    /// Supplies the HTML template for the officer-assignment email built in the notification
    /// helper.
    /// </summary>
    private readonly IEmailTemplateLoader _templateLoader;
    /// <summary>
    /// Looks up the assigner's attachment, whose file path becomes the avatar in the assignment
    /// email.
    /// </summary>
    private readonly IMediaAttachmentUploadService _mediaAttachmentService;
    /// <summary>
    /// Together with _env, chooses which front-end base URL goes into emails: FrontEnd:LocalURL in
    /// Development and FrontEnd:URL otherwise.
    /// </summary>
    private readonly IConfiguration _configuration;
    private readonly IHostEnvironment _env;

    public AdminComplianceOfficerService(
        DatabaseContext context,
        ICurrentUserProvider currentUser,
        IExtractParentService extractParent,
        ISystemNotificationService systemNotificationService,
        IComplianceDashboardRepository complianceDashboardRepository,
        ILogger<AdminComplianceOfficerService> logger,
        IEmailTemplateLoader templateLoader,
        IMediaAttachmentUploadService mediaAttachmentService,
        IHostEnvironment env,
        IConfiguration configuration)
    {
        _context = context;
        _currentUser = currentUser;
        _extractParent = extractParent;
        _systemNotificationService = systemNotificationService;
        _complianceDashboardRepository = complianceDashboardRepository;
        _logger = logger;
        _templateLoader = templateLoader;
        _mediaAttachmentService = mediaAttachmentService;
        _env = env;
        _configuration = configuration;
    }

    /// <summary>
    /// Builds one row per compliance role of the organization, each with at most one primary and
    /// one secondary officer, then filters and pages the rows in memory. The filter runs before
    /// counting, so the total in the paged result is the number of matching roles, not of all
    /// roles.
    /// </summary>
    public async Task<ApiResult<Shared.Responses.PagedResult<ComplianceOfficerListResponse>>> GetComplianceOfficersAsync(
        GetComplianceOfficersRequest request)
    {
        try
        {
            // The session's user must still exist as a row; a stale or deleted account gets
            // Unauthorized before any organization data is read.
            var userInfo = _currentUser.GetCurrentUser();

            var user = await _context.Users
                .Where(query => query.Id == userInfo.Id)
                .FirstOrDefaultAsync();

            if (user is null)
                return ApiResult<Shared.Responses.PagedResult<ComplianceOfficerListResponse>>.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // Ordering by name gives the response rows a stable alphabetical order across calls.
            var complianceRoles = await _context.ComplianceRoles
                .Where(cr => cr.UserId == parentId)
                .OrderBy(cr => cr.Name)
                .ToListAsync();

            // An organization with no roles gets the three default roles seeded here, so the first
            // listing always has rows; later listings find them and skip this branch.
            if (!complianceRoles.Any())
            {
                // Listed already in name order, which matches the OrderBy used when roles are
                // loaded from the database, so the first call and later calls return rows in the
                // same order.
                var defaultComplianceRoles = new List<ComplianceRole>
                {
                    new ComplianceRole
                    {
                        Name = "Compliance Officer",
                        Description = "Oversees the entire HIPAA program, policies, training, internal audits, corrective actions.",
                        UserId = parentId,
                        CreatedAt = DateTime.UtcNow
                    },
                    new ComplianceRole
                    {
                        Name = "Privacy Officer",
                        Description = "Enforces HIPAA Privacy Rule requirements, PHI access, disclosures, and patient rights.",
                        UserId = parentId,
                        CreatedAt = DateTime.UtcNow
                    },
                    new ComplianceRole
                    {
                        Name = "Security Officer",
                        Description = "Oversees administrative, physical, and technical safeguards protecting ePHI.",
                        UserId = parentId,
                        CreatedAt = DateTime.UtcNow
                    }
                };

                await _context.ComplianceRoles.AddRangeAsync(defaultComplianceRoles);
                // Saving before continuing gives the new roles their database ids, which the
                // officer query below filters by.
                await _context.SaveChangesAsync();
                complianceRoles = defaultComplianceRoles;
            }

            var roleIds = complianceRoles.Select(cr => cr.Id).ToList();

            // Get all compliance officers for these roles with user information
            var complianceOfficers = await _context.ComplianceOfficers
                .Include(co => co.User)
                .Include(co => co.ComplianceRole)
                .Where(co => roleIds.Contains(co.ComplianceRoleId))
                .ToListAsync();

            var response = new List<ComplianceOfficerListResponse>();

            foreach (var role in complianceRoles)
            {
                // If several officers of one type exist for a role, only the first one returned is
                // shown; a role with none leaves that slot's id and name unset.
                var primaryOfficer = complianceOfficers.FirstOrDefault(o => o.ComplianceRoleId == role.Id && o.OfficerType == ComplianceOfficerTypeEnum.Primary);
                var secondaryOfficer = complianceOfficers.FirstOrDefault(o => o.ComplianceRoleId == role.Id && o.OfficerType == ComplianceOfficerTypeEnum.Secondary);

                // Only a role named exactly Compliance Officer is flagged as required; the
                // comparison is case-sensitive, so a role with any other name is not flagged.
                var isRequired = role.Name == "Compliance Officer";

                var item = new ComplianceOfficerListResponse
                {
                    ComplianceRoleId = role.Id,
                    RoleType = role.Name,
                    Description = role.Description,
                    IsRequired = isRequired,
                };

                // Set primary officer info
                if (primaryOfficer != null)
                {
                    item.PrimaryOfficerId = primaryOfficer.ComplianceUserId;
                    // Trim drops the joining space when one name part is empty; with no loaded
                    // User the officer id is still set but the name stays null.
                    item.PrimaryOfficerName = primaryOfficer.User != null
                        ? $"{primaryOfficer.User.FirstName} {primaryOfficer.User.LastName}".Trim()
                        : null;
                }

                // Set secondary officer info
                if (secondaryOfficer != null)
                {
                    item.SecondaryOfficerId = secondaryOfficer.ComplianceUserId;
                    item.SecondaryOfficerName = secondaryOfficer.User != null
                        ? $"{secondaryOfficer.User.FirstName} {secondaryOfficer.User.LastName}".Trim()
                        : null;
                }

                response.Add(item);
            }

            // Apply search filtering if provided
            if (!string.IsNullOrEmpty(request.SearchQuery))
            {
                // Lowercasing both the query and each field makes the Contains match
                // case-insensitive; for example "privacy" matches "Privacy Officer".
                var searchQuery = request.SearchQuery.ToLower();

                // Officer-name filters skip rows with no officer name, so an unassigned slot never
                // matches them; an unrecognised QueryType falls to the discard arm and leaves the
                // rows unfiltered.
                response = request.QueryType switch
                {
                    Shared.Enums.ComplianceManagement.ComplianceOfficerQueryTypeEnum.RoleType => response
                        .Where(r => r.RoleType.ToLower().Contains(searchQuery))
                        .ToList(),

                    Shared.Enums.ComplianceManagement.ComplianceOfficerQueryTypeEnum.Description => response
                        .Where(r => r.Description.ToLower().Contains(searchQuery))
                        .ToList(),

                    Shared.Enums.ComplianceManagement.ComplianceOfficerQueryTypeEnum.PrimaryOfficer => response
                        .Where(r => r.PrimaryOfficerName != null && r.PrimaryOfficerName.ToLower().Contains(searchQuery))
                        .ToList(),

                    Shared.Enums.ComplianceManagement.ComplianceOfficerQueryTypeEnum.SecondaryOfficer => response
                        .Where(r => r.SecondaryOfficerName != null && r.SecondaryOfficerName.ToLower().Contains(searchQuery))
                        .ToList(),

                    Shared.Enums.ComplianceManagement.ComplianceOfficerQueryTypeEnum.All => response
                        .Where(r => r.RoleType.ToLower().Contains(searchQuery) ||
                                   r.Description.ToLower().Contains(searchQuery) ||
                                   (r.PrimaryOfficerName != null && r.PrimaryOfficerName.ToLower().Contains(searchQuery)) ||
                                   (r.SecondaryOfficerName != null && r.SecondaryOfficerName.ToLower().Contains(searchQuery)))
                        .ToList(),

                    _ => response
                };
            }

            // Counted after filtering and before paging, so clients can derive the page count from
            // the matching rows.
            var totalCount = response.Count;

            // PageNumber is 1-based: PageNumber 2 with PageSize 10 skips the first 10 rows and
            // takes the next 10; a page past the end returns an empty list with the full total.
            var paged = response
                .Skip((request.PageNumber - 1) * request.PageSize)
                .Take(request.PageSize)
                .ToList();

            return ApiResult<Shared.Responses.PagedResult<ComplianceOfficerListResponse>>.ResponseSuccess(new Shared.Responses.PagedResult<ComplianceOfficerListResponse>(paged, totalCount, request.PageNumber, request.PageSize));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in GetComplianceOfficersAsync: {Message}", ex.Message);
            // The inner exception's message is preferred, so a wrapped database error surfaces its
            // underlying message.
            return ApiResult<Shared.Responses.PagedResult<ComplianceOfficerListResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Assigns or replaces the primary and/or secondary officer for one role of the caller's
    /// organization. A null officer id leaves that slot untouched rather than clearing it. Every
    /// check runs before SaveChangesAsync, so an early return leaves nothing committed by this
    /// method, and notifications follow the save.
    /// </summary>
    public async Task<ApiResult> UpdateComplianceOfficerAsync(UpdateComplianceOfficerRequest request)
    {
        try
        {
            // The request validates itself; its rules live with the request type.
            await request.ValidateAsync();

            if (!request.IsValid)
            {
                return ApiResult.ResponseBadRequest(new Shared.Result.ErrorList(request.ValidationResult.Errors));
            }

            var userInfo = _currentUser.GetCurrentUser();

            var user = await _context.Users
                .Where(query => query.Id == userInfo.Id)
                .FirstOrDefaultAsync();

            if (user is null)
                return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // Validate that the compliance role exists and belongs to this organization
            var complianceRole = await _context.ComplianceRoles
                .Where(cr => cr.Id == request.ComplianceRoleId && cr.UserId == parentId)
                .FirstOrDefaultAsync();

            // Filtering by both role id and parentId means a role of another organization is
            // reported the same way as a missing one.
            if (complianceRole == null)
            {
                return ApiResult.ResponseNotFound("Compliance role not found or does not belong to your organization.");
            }

            // Check if officers already exist for this role
            var existingOfficers = await _context.ComplianceOfficers
                .Where(co => co.ComplianceRoleId == request.ComplianceRoleId)
                .ToListAsync();

            // Get previous assignments for notification purposes
            var previousPrimaryOfficer = existingOfficers.FirstOrDefault(o => o.OfficerType == ComplianceOfficerTypeEnum.Primary);
            var previousSecondaryOfficer = existingOfficers.FirstOrDefault(o => o.OfficerType == ComplianceOfficerTypeEnum.Secondary);
            // Previous holders are copied out as ids here because the same entities are edited in
            // place below and would afterwards report the new holder.
            var previousPrimaryUserId = previousPrimaryOfficer?.ComplianceUserId;
            var previousSecondaryUserId = previousSecondaryOfficer?.ComplianceUserId;

            // Handle primary officer assignment
            if (request.PrimaryOfficerId.HasValue)
            {
                // Validate that the user exists and belongs to this organization
                var primaryUser = await _context.Users
                    .Where(u => u.Id == request.PrimaryOfficerId.Value)
                    .FirstOrDefaultAsync();

                if (primaryUser == null)
                {
                    return ApiResult.ResponseNotFound("Primary officer user not found.");
                }

                // A user with no ParentId counts as the root of its own organization, so both the
                // organization's top user (whose Id is parentId) and its child users pass; a user
                // whose ParentId points elsewhere is rejected.
                if ((primaryUser.ParentId ?? primaryUser.Id) != parentId)
                {
                    return ApiResult.ResponseBadRequest("Primary officer must belong to your organization.");
                }

                // An existing primary row is repointed to the new user instead of a second primary
                // row being added.
                if (previousPrimaryOfficer != null)
                {
                    // Update existing primary officer
                    previousPrimaryOfficer.ComplianceUserId = request.PrimaryOfficerId.Value;
                    previousPrimaryOfficer.UpdatedAt = DateTime.UtcNow;
                    _context.ComplianceOfficers.Update(previousPrimaryOfficer);
                }
                else
                {
                    // Create new primary officer
                    var newPrimaryOfficer = new ComplianceOfficer
                    {
                        ComplianceRoleId = request.ComplianceRoleId,
                        ComplianceUserId = request.PrimaryOfficerId.Value,
                        OfficerType = ComplianceOfficerTypeEnum.Primary,
                        CreatedAt = DateTime.UtcNow
                    };
                    // Only tracked here; the single SaveChangesAsync below commits the primary and
                    // secondary changes together.
                    await _context.ComplianceOfficers.AddAsync(newPrimaryOfficer);
                }
            }

            // Handle secondary officer assignment
            if (request.SecondaryOfficerId.HasValue)
            {
                // Validate that the user exists and belongs to this organization
                var secondaryUser = await _context.Users
                    .Where(u => u.Id == request.SecondaryOfficerId.Value)
                    .FirstOrDefaultAsync();

                if (secondaryUser == null)
                {
                    return ApiResult.ResponseNotFound("Secondary officer user not found.");
                }

                // Same organization rule as for the primary officer.
                if ((secondaryUser.ParentId ?? secondaryUser.Id) != parentId)
                {
                    return ApiResult.ResponseBadRequest("Secondary officer must belong to your organization.");
                }

                if (previousSecondaryOfficer != null)
                {
                    // Update existing secondary officer
                    previousSecondaryOfficer.ComplianceUserId = request.SecondaryOfficerId.Value;
                    previousSecondaryOfficer.UpdatedAt = DateTime.UtcNow;
                    _context.ComplianceOfficers.Update(previousSecondaryOfficer);
                }
                else
                {
                    // Create new secondary officer
                    var newSecondaryOfficer = new ComplianceOfficer
                    {
                        ComplianceRoleId = request.ComplianceRoleId,
                        ComplianceUserId = request.SecondaryOfficerId.Value,
                        OfficerType = ComplianceOfficerTypeEnum.Secondary,
                        CreatedAt = DateTime.UtcNow
                    };
                    await _context.ComplianceOfficers.AddAsync(newSecondaryOfficer);
                }
            }

            // Reached only when every requested officer passed validation. The new holder ids
            // passed on next come from the edited entities or, for new rows, from the request:
            // previous primary A with request B compares A to B and notifies B, while previous A
            // with no primary in the request compares A to A and notifies nobody.
            await _context.SaveChangesAsync();

            // Send notifications about officer changes
            await SendComplianceOfficerChangeNotificationsAsync(
                userInfo.Id,
                parentId,
                complianceRole,
                previousPrimaryUserId,
                previousPrimaryOfficer?.ComplianceUserId ?? request.PrimaryOfficerId,
                previousSecondaryUserId,
                previousSecondaryOfficer?.ComplianceUserId ?? request.SecondaryOfficerId);

            return ApiResult.ResponseSuccess("Compliance officers have been updated successfully.");
        }
        catch (Exception ex)
        {
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Sends system notifications about compliance officer changes
    /// </summary>
    private async Task SendComplianceOfficerChangeNotificationsAsync(
        Guid assignedByUserId,
        Guid parentId,
        ComplianceRole complianceRole,
        Guid? previousPrimaryOfficerId,
        Guid? newPrimaryOfficerId,
        Guid? previousSecondaryOfficerId,
        Guid? newSecondaryOfficerId)
    {
        // Runs after the officer changes are saved, so any failure here is logged and swallowed
        // and the caller still reports success.
        try
        {
            // Notify primary officer if changed or newly assigned
            if (newPrimaryOfficerId.HasValue && newPrimaryOfficerId != previousPrimaryOfficerId)
            {
                // Only a new or changed holder is notified; re-sending the same user is silent,
                // and a replaced holder gets no notice because only new ids reach the local
                // function.
                await SendOfficerNotificationAsync(newPrimaryOfficerId, "Primary", "assigned");
            }

            // Notify secondary officer if changed or newly assigned
            if (newSecondaryOfficerId.HasValue && newSecondaryOfficerId != previousSecondaryOfficerId)
            {
                await SendOfficerNotificationAsync(newSecondaryOfficerId, "Secondary", "assigned");
            }

            // The dashboard signal is sent whenever this point is reached, even when neither slot
            // changed.
            await _complianceDashboardRepository.NotifyComplianceDashboardUpdateAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error sending compliance officer change notifications for role {RoleId}", complianceRole.Id);
        }

        // Local function that captures assignedByUserId and complianceRole from the enclosing
        // call; each call builds one notification with one email for one recipient.
        async Task SendOfficerNotificationAsync(Guid? userId, string officerType, string changeType)
        {
            // Guid.Empty is treated the same as no recipient and skipped.
            if (userId.HasValue && userId.Value != Guid.Empty)
            {
                // The recipient row may be missing, in which case the greeting name in the email
                // becomes empty.
                var user = await _context.Users
                    .Where(u => u.Id == userId.Value)
                    .FirstOrDefaultAsync();

                // Fixed fallback image, replaced by the assigner's own attachment path when one
                // exists.
                var avatarUrl = "https://assets.example/lms-images/user-icon.png";
                var assignedByMedia = await _mediaAttachmentService.GetAttachmentForAsync<User>(assignedByUserId);
                avatarUrl = assignedByMedia?.FilePath ?? avatarUrl;

                var notificationTitle = $"Compliance officer {changeType}";
                // For officerType "Primary" and role "Compliance Officer" this gives "Primary
                // Compliance Officer has been assigned for your organization."
                var notificationDescription = $"{officerType} {complianceRole.Name} has been {changeType.ToLower()} for your organization.";

                // Build email content
                var baseUrl = _configuration["FrontEnd:URL"];
                var baseLocalUrl = _configuration["FrontEnd:LocalURL"];
                // Development hosts link to the local front end; every other environment uses the
                // configured public URL.
                var frontendUrl = _env.IsDevelopment() ? baseLocalUrl : baseUrl;

                // Departments and OwnedOrganization are loaded so the email signature below can
                // name an organization or department.
                var assigner = await _context.Users
                    .Include(x => x.Departments)
                    .Include(x => x.OwnedOrganization)
                    .FirstOrDefaultAsync(u => u.Id == assignedByUserId);

                var senderName = $"{assigner?.FirstName} {assigner?.LastName}".Trim();
                // Job title defaults to "Admin" when it is missing or when the assigner row is not
                // found.
                var senderRole = assigner?.JobTitle ?? "Admin";
                // Organization in the signature falls back in order: an organization the assigner
                // owns, then the assigner's first department, then a fixed label.
                var senderOrg = assigner?.OwnedOrganization?.Name
                                ?? assigner?.Departments?.FirstOrDefault()?.Name
                                ?? "Admin Department";

                // Placeholders are filled by plain text replacement, so any placeholder in the
                // template not named below stays in the body as written.
                var emailBody = await _templateLoader.LoadAsync("Compliance", "ComplianceOfficerAssignment.html");
                emailBody = emailBody.Replace("{UserName}", $"{user?.FirstName} {user?.LastName}".Trim());

                while (emailBody.Contains("{frontendUrl}"))
                    emailBody = emailBody.Replace("{frontendUrl}", frontendUrl);

                while (emailBody.Contains("{assigned_by_avatar}"))
                    emailBody = emailBody.Replace("{assigned_by_avatar}", avatarUrl);

                emailBody = emailBody.Replace("{Sender_Name}", senderName ?? "Admin");
                emailBody = emailBody.Replace("{Designation}", senderRole);
                emailBody = emailBody.Replace("{Department}", senderOrg);

                // Type, module, audience and priority are fixed; the labels carry the slot and
                // change type, for example Compliance, Officer, Primary, assigned.
                var notificationRequest = new Application.Interfaces.CreateSystemNotificationRequest
                {
                    UserId = userId.Value,
                    NotificationType = Shared.Enums.SystemNotificationTypeEnum.ComplianceOfficerAssignment,
                    Module = Shared.Enums.NotificationModuleEnum.ComplianceManagement,
                    Audience = Shared.Enums.NotificationAudienceEnum.Admin,
                    Title = notificationTitle,
                    Description = notificationDescription,
                    Priority = Shared.Enums.ComplianceManagement.NotificationPriorityEnum.Medium,
                    TriggeringEvent = "ComplianceOfficerUpdated",
                    AssociatedItemType = "Compliance Officer Role",
                    AssociatedItemId = complianceRole.Id,
                    AssociatedItemTitle = complianceRole.Name,
                    Labels = new List<string> { "Compliance", "Officer", officerType, changeType },
                    EmailSubject = "Compliance Officer Assignment",
                    EmailBody = emailBody
                };

                await _systemNotificationService.CreateNotificationAsync(notificationRequest);
            }
        }
    }

    /// <summary>
    /// Lists active users of the caller's organization who can be picked as an officer, sorted by
    /// display name. Which users are withheld depends on the organization's
    /// AllowMultipleOfficerRoles setting and on the optional ComplianceRoleId being edited.
    /// </summary>
    public async Task<ApiResult<List<AvailableOfficerResponse>>> GetAvailableOfficersAsync(
        GetAvailableOfficersRequest request)
    {
        try
        {
            await request.ValidateAsync();

            if (!request.IsValid)
            {
                return ApiResult<List<AvailableOfficerResponse>>.ResponseBadRequest(new Shared.Result.ErrorList(request.ValidationResult.Errors));
            }

            var userInfo = _currentUser.GetCurrentUser();

            var user = await _context.Users
                .Where(query => query.Id == userInfo.Id)
                .FirstOrDefaultAsync();

            if (user is null)
                return ApiResult<List<AvailableOfficerResponse>>.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // Get compliance settings to check if multiple officer roles are allowed
            var complianceSettings = await _context.ComplianceSettings
                .Where(cs => cs.UserId == parentId)
                .FirstOrDefaultAsync();

            // With no settings row, the stricter single-role mode applies; this method only reads
            // the settings and never creates the row.
            var allowMultipleRoles = complianceSettings?.AllowMultipleOfficerRoles ?? false;

            // Get ALL users in the organization
            var allUsers = await _context.Users
                .Where(u => (u.ParentId == parentId || u.Id == parentId) && u.Status == Shared.Enums.User.UserStatus.Active)
                .ToListAsync();

            // Determine which users are already assigned based on settings
            List<Guid> assignedUserIds = new List<Guid>();

            // Single-role mode: if A holds Privacy Officer and B holds Security Officer, asking
            // for the Privacy role withholds B but keeps A selectable, and asking with no role id
            // withholds both.
            if (!allowMultipleRoles)
            {
                // SINGLE ROLE MODE: A user can only be assigned to ONE compliance role in the entire organization
                var organizationRoleIds = await _context.ComplianceRoles
                    .Where(cr => cr.UserId == parentId)
                    .Select(cr => cr.Id)
                    .ToListAsync();

                // Find all users who are assigned to ANY compliance role in this organization
                assignedUserIds = await _context.ComplianceOfficers
                    .Where(co => organizationRoleIds.Contains(co.ComplianceRoleId))
                    .Select(co => co.ComplianceUserId)
                    .Distinct()
                    .ToListAsync();

                // IMPORTANT: Always exclude the currently selected user from the assigned list
                // This allows the current user to remain selectable even after being assigned
                if (request.ComplianceRoleId.HasValue)
                {
                    // Holders of the requested role are subtracted so the form can still show them
                    // as the current choice.
                    var currentSelectedUserIds = await _context.ComplianceOfficers
                        .Where(co => co.ComplianceRoleId == request.ComplianceRoleId.Value)
                        .Select(co => co.ComplianceUserId)
                        .ToListAsync();

                    // Remove the currently selected user from the assigned list
                    assignedUserIds = assignedUserIds.Except(currentSelectedUserIds).ToList();
                }
            }
            else
            {
                // MULTIPLE ROLES MODE: Only exclude users already assigned to the current role
                if (request.ComplianceRoleId.HasValue)
                {
                    // Multiple-roles mode only withholds users already holding the requested role,
                    // while holders of other roles stay available; with A as primary for Privacy,
                    // asking for Privacy hides A.
                    assignedUserIds = await _context.ComplianceOfficers
                        .Where(co => co.ComplianceRoleId == request.ComplianceRoleId.Value)
                        .Select(co => co.ComplianceUserId)
                        .ToListAsync();
                }
                // Note: If no ComplianceRoleId is specified, all users remain available since they can have multiple roles
            }

            // Runs in memory on the loaded active users; the organization's root user is included,
            // because the user query matches Id == parentId as well as child users.
            var availableUsers = allUsers
                .Where(u => !assignedUserIds.Contains(u.Id))
                .Select(u => new AvailableOfficerResponse
                {
                    Id = u.Id,
                    Name = $"{u.FirstName} {u.LastName}".Trim(),
                    Email = u.Email.Address
                })
                .OrderBy(u => u.Name)
                .ToList();

            return ApiResult<List<AvailableOfficerResponse>>.ResponseSuccess(availableUsers);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in GetAvailableUsersAsync: {Message}", ex.Message);
            return ApiResult<List<AvailableOfficerResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Returns the organization's officer-role setting and stores a default row with
    /// AllowMultipleOfficerRoles false on the first read, so this read can write to the database.
    /// </summary>
    public async Task<ApiResult<ComplianceSettingsResponse>> GetComplianceSettingsAsync()
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

            var user = await _context.Users
                .Where(query => query.Id == userInfo.Id)
                .FirstOrDefaultAsync();

            if (user is null)
                return ApiResult<ComplianceSettingsResponse>.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var settings = await _context.ComplianceSettings
                .Where(cs => cs.UserId == parentId)
                .FirstOrDefaultAsync();

            // If no settings exist, create default settings
            if (settings == null)
            {
                settings = new ComplianceSettings
                {
                    UserId = parentId,
                    AllowMultipleOfficerRoles = false, // Default to strict mode
                    CreatedAt = DateTime.UtcNow
                };

                await _context.ComplianceSettings.AddAsync(settings);
                await _context.SaveChangesAsync();
            }

            return ApiResult<ComplianceSettingsResponse>.ResponseSuccess(new ComplianceSettingsResponse
            {
                AllowMultipleOfficerRoles = settings.AllowMultipleOfficerRoles
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in GetComplianceSettingsAsync: {Message}", ex.Message);
            return ApiResult<ComplianceSettingsResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Creates or updates the organization's settings row. Only the flag is written and existing
    /// officer assignments are left unchanged; within this class the flag is read only by
    /// GetAvailableOfficersAsync, so it changes which users are offered afterwards.
    /// </summary>
    public async Task<ApiResult> UpdateComplianceSettingsAsync(UpdateComplianceSettingsRequest request)
    {
        try
        {
            await request.ValidateAsync();

            if (!request.IsValid)
            {
                return ApiResult.ResponseBadRequest(new Shared.Result.ErrorList(request.ValidationResult.Errors));
            }

            var userInfo = _currentUser.GetCurrentUser();

            var user = await _context.Users
                .Where(query => query.Id == userInfo.Id)
                .FirstOrDefaultAsync();

            if (user is null)
                return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var settings = await _context.ComplianceSettings
                .Where(cs => cs.UserId == parentId)
                .FirstOrDefaultAsync();

            // A missing row is created with the requested value, so this works whether or not the
            // settings were read before.
            if (settings == null)
            {
                // Create new settings
                settings = new ComplianceSettings
                {
                    UserId = parentId,
                    AllowMultipleOfficerRoles = request.AllowMultipleOfficerRoles,
                    CreatedAt = DateTime.UtcNow
                };

                await _context.ComplianceSettings.AddAsync(settings);
            }
            else
            {
                // Update existing settings
                settings.AllowMultipleOfficerRoles = request.AllowMultipleOfficerRoles;
                settings.UpdatedAt = DateTime.UtcNow;
                _context.ComplianceSettings.Update(settings);
            }

            await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess("Compliance settings have been updated successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in UpdateComplianceSettingsAsync: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
