/*
 * Picks the investigator and CC users for a new compliance incident within the reporting user's
 * organization, then sends the assignment notifications. RouteIncidentAsync resolves the
 * organization's parent ID and loads that parent's compliance roles once. It hands them to two
 * private lookups, which find active officers of a named role scoped to the same parent.
 * CreateAssignmentNotificationsAsync takes an investigator ID and a CC list of the shape the
 * routing result carries. It sends a templated HTML email only to the investigator and plain
 * notifications to the parent accounts and CC users, tracking IDs per call so no user is notified
 * twice.
 */
using System.Net;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.common;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.User;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Services;

public class IncidentRoutingService : IAppService
{
    private readonly DatabaseContext _context;
    private readonly IExtractParentService _extractParent;
    private readonly ISystemNotificationService _systemNotificationService;
    private readonly IEmailTemplateLoader _templateLoader;
    private readonly IMediaAttachmentUploadService _mediaAttachmentService;
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Decides whether links in the email point at the local or the public front-end address.
    /// </summary>
    private readonly IHostEnvironment _env;

    public IncidentRoutingService(
        DatabaseContext context,
        IExtractParentService extractParent,
        ISystemNotificationService systemNotificationService,
        IEmailTemplateLoader templateLoader,
        IMediaAttachmentUploadService mediaAttachmentService,
        IHostEnvironment env,
        IConfiguration configuration)
    {
        _context = context;
        _extractParent = extractParent;
        _systemNotificationService = systemNotificationService;
        _templateLoader = templateLoader;
        _mediaAttachmentService = mediaAttachmentService;
        _env    = env;
        _configuration = configuration;
    }

    /// <summary>
    /// Returns either a manual assignment or a routing chosen by incident type. It throws
    /// InvalidOperationException when the override is invalid, the organization has no roles, or no
    /// officer fits, and ArgumentException for an unlisted incident type.
    /// </summary>
    public async Task<IncidentRoutingResult> RouteIncidentAsync(Guid organizationUserId, IncidentTypeEnum incidentType, Guid? overrideInvestigatorId = null)
    {
        // Every scoping filter below compares users and roles against this parent ID, so all
        // candidates come from the reporter's organization.
        var parentId = await _extractParent.GetParentIdAsync(organizationUserId);

        // The override path returns before any role lookup and sets no CC users, so nobody is CC'd
        // on a manually assigned incident.
        if (overrideInvestigatorId.HasValue)
        {
            var overrideUser = await _context.Users.FirstOrDefaultAsync(u => u.Id == overrideInvestigatorId.Value && u.Status == UserStatus.Active);
            if (overrideUser == null)
                throw new InvalidOperationException("Override investigator user not found or inactive.");
            // The user must hold an officer entry whose role belongs to this parent and be active.
            // The user filter accepts the parent itself, users whose ParentId is the parent, and
            // users with no parent at all.
            var isComplianceOfficer = await _context.ComplianceOfficers
                .Include(co => co.User)
                .Include(co => co.ComplianceRole)
                .AnyAsync(co => co.ComplianceUserId == overrideInvestigatorId.Value &&
                               (co.User.ParentId == parentId || co.User.Parent == null || co.User.Id == parentId) &&
                               co.ComplianceRole.UserId == parentId &&
                               co.User.Status == UserStatus.Active);
            if (!isComplianceOfficer)
                throw new InvalidOperationException("Override investigator must be a compliance officer (Privacy Officer, Security Officer, or Compliance Officer) from your organization.");
            return new IncidentRoutingResult { AssignedInvestigatorId = overrideInvestigatorId.Value, RoutingReason = "Manually assigned" };
        }

        // Roles are held in memory and matched by name case-insensitively in the helpers, so
        // "privacy officer" also matches.
        var complianceRoles = await _context.ComplianceRoles.Where(cr => cr.UserId == parentId).ToListAsync();
        if (!complianceRoles.Any()) throw new InvalidOperationException("No compliance roles found for organization.");

        var ccUserIds = new List<Guid>();
        var routingReason = string.Empty;
        // Left unassigned until a branch or the fallback below sets it; only a value here lets the
        // method return.
        Guid? assignedInvestigatorId;

        switch (incidentType)
        {
            // Privacy and Security follow the same steps. They take the primary officer of the
            // role, else the first officer of that role, and CC every Compliance Officer whether
            // or not an investigator was found.
            case IncidentTypeEnum.Privacy:
                assignedInvestigatorId = await GetPrimaryOfficerAsync(complianceRoles, "Privacy Officer", parentId);
                if (!assignedInvestigatorId.HasValue) assignedInvestigatorId = (await GetOfficersAsync(complianceRoles, "Privacy Officer", parentId)).FirstOrDefault()?.Id;
                ccUserIds.AddRange((await GetOfficersAsync(complianceRoles, "Compliance Officer", parentId)).Select(o => o.Id));
                // The "will use fallback" reason is replaced at the fallback step, which runs
                // whenever no investigator was found.
                routingReason = assignedInvestigatorId.HasValue ? "Routed to Privacy Officer with Compliance Officer(s) CC'd – Compliance Officer will review after Initial Determination" : "No Privacy Officer configured; will use fallback";
                break;
            case IncidentTypeEnum.Security:
                assignedInvestigatorId = await GetPrimaryOfficerAsync(complianceRoles, "Security Officer", parentId);
                if (!assignedInvestigatorId.HasValue) assignedInvestigatorId = (await GetOfficersAsync(complianceRoles, "Security Officer", parentId)).FirstOrDefault()?.Id;
                ccUserIds.AddRange((await GetOfficersAsync(complianceRoles, "Compliance Officer", parentId)).Select(o => o.Id));
                routingReason = assignedInvestigatorId.HasValue ? "Routed to Security Officer with Compliance Officer(s) CC'd – Compliance Officer will review after Initial Determination" : "No Security Officer configured; will use fallback";
                break;
            // NotSure tries Privacy, then Security, then the primary Compliance Officer. CC users
            // are added only when a Privacy or Security officer is chosen, so a Compliance Officer
            // fallback here carries no CCs.
            case IncidentTypeEnum.NotSure:
                assignedInvestigatorId = await GetPrimaryOfficerAsync(complianceRoles, "Privacy Officer", parentId);
                if (!assignedInvestigatorId.HasValue) assignedInvestigatorId = (await GetOfficersAsync(complianceRoles, "Privacy Officer", parentId)).FirstOrDefault()?.Id;
                if (assignedInvestigatorId.HasValue)
                {
                    ccUserIds.AddRange((await GetOfficersAsync(complianceRoles, "Compliance Officer", parentId)).Select(o => o.Id));
                    routingReason = "Routed to Privacy Officer with Compliance Officer(s) CC'd – Compliance Officer will review after Initial Determination";
                }
                else
                {
                    assignedInvestigatorId = await GetPrimaryOfficerAsync(complianceRoles, "Security Officer", parentId);
                    if (!assignedInvestigatorId.HasValue) assignedInvestigatorId = (await GetOfficersAsync(complianceRoles, "Security Officer", parentId)).FirstOrDefault()?.Id;
                    if (assignedInvestigatorId.HasValue)
                    {
                        ccUserIds.AddRange((await GetOfficersAsync(complianceRoles, "Compliance Officer", parentId)).Select(o => o.Id));
                        routingReason = "Routed to Security Officer with Compliance Officer(s) CC'd – Compliance Officer will review after Initial Determination";
                    }
                }
                // Reached only when neither a Privacy nor a Security officer exists; the primary
                // Compliance Officer may also be missing, leaving the general fallback.
                if (!assignedInvestigatorId.HasValue)
                {
                    assignedInvestigatorId = await GetPrimaryOfficerAsync(complianceRoles, "Compliance Officer", parentId);
                    routingReason = "Fallback: Routed to Compliance Officer (primary) – no Privacy/Security Officer configured";
                }
                break;
            default:
                throw new ArgumentException($"Unknown incident type: {incidentType}");
        }

        // Last resort: the first Compliance Officer, with primaries first and then the oldest. For
        // a Security incident with no Security Officer and one Compliance Officer X, CC is [X] and
        // X is also assigned. CreateAssignmentNotificationsAsync drops the investigator from its
        // CC list.
        if (!assignedInvestigatorId.HasValue)
        {
            var fallbackOfficer = (await GetOfficersAsync(complianceRoles, "Compliance Officer", parentId)).FirstOrDefault();
            if (fallbackOfficer == null) throw new InvalidOperationException($"No suitable investigator found for incident type {incidentType}. Please ensure compliance officers are configured.");
            assignedInvestigatorId = fallbackOfficer.Id;
            routingReason = "Fallback: Routed to available Compliance Officer";
        }

        return new IncidentRoutingResult
        {
            AssignedInvestigatorId = assignedInvestigatorId.Value,
            CcUserIds = ccUserIds.Distinct().ToList(),
            RoutingReason = routingReason
        };
    }

    /// <summary>
    /// Returns null when the role name is absent from the loaded roles or no active primary exists.
    /// With several primaries, the one with the earliest CreatedAt wins.
    /// </summary>
    private async Task<Guid?> GetPrimaryOfficerAsync(List<ComplianceRole> complianceRoles, string roleName, Guid parentId)
    {
        var role = complianceRoles.FirstOrDefault(cr => string.Equals(cr.Name, roleName, StringComparison.OrdinalIgnoreCase));
        if (role == null) return null;
        var primary = await _context.ComplianceOfficers.Include(co => co.User)
            .Where(co => co.ComplianceRoleId == role.Id && co.OfficerType == ComplianceOfficerTypeEnum.Primary &&
                (co.User.ParentId == parentId || co.User.Parent == null || co.User.Id == parentId) && co.User.Status == UserStatus.Active)
            .OrderBy(co => co.CreatedAt).Select(co => co.User).FirstOrDefaultAsync();
        return primary?.Id;
    }

    /// <summary>
    /// Returns all active officers of the role, with primaries first and each group ordered by
    /// CreatedAt. It returns an empty list rather than null when the role is missing, so callers
    /// can use FirstOrDefault and Select directly.
    /// </summary>
    private async Task<List<User>> GetOfficersAsync(List<ComplianceRole> complianceRoles, string roleName, Guid parentId)
    {
        var role = complianceRoles.FirstOrDefault(cr => string.Equals(cr.Name, roleName, StringComparison.OrdinalIgnoreCase));
        if (role == null) return new List<User>();
        // Distinct runs in memory after the query and keeps each user's first position, so the
        // primary-first order still holds.
        return (await _context.ComplianceOfficers.Include(co => co.User)
            .Where(co => co.ComplianceRoleId == role.Id && (co.User.ParentId == parentId || co.User.Parent == null || co.User.Id == parentId) && co.User.Status == UserStatus.Active)
            .OrderBy(co => co.OfficerType == ComplianceOfficerTypeEnum.Primary ? 0 : 1).ThenBy(co => co.CreatedAt).Select(co => co.User).ToListAsync()).Distinct().ToList();
    }

    /// <summary>
    /// Sends in a fixed order: the investigator, the investigator's parent, then each CC user
    /// followed by that user's parent. Earlier recipients take precedence, so a CC user who is also
    /// the investigator's parent gets the team notification instead of the CC one.
    /// </summary>
    public async Task CreateAssignmentNotificationsAsync(Guid incidentId, string incidentNumber, string incidentTitle, Guid assignedInvestigatorId, List<Guid> ccUserIds, Guid createdByUserId)
    {
        // Shared by the local function and the checks below; each user ID is added only after its
        // notification call returns.
        var processedUserIds = new HashSet<Guid>();
        // Skips users already notified. If CreateNotificationAsync throws, the ID is not recorded
        // and the exception ends the whole method, leaving later recipients unnotified.
        async Task TrySendNotificationAsync(Guid userId, string title, string description, List<string> labels, NotificationPriorityEnum priority, string? emailBody = null)
        {
            if (processedUserIds.Contains(userId)) return;
            var result = await _systemNotificationService.CreateNotificationAsync(new CreateSystemNotificationRequest
            {
                UserId = userId,
                NotificationType = SystemNotificationTypeEnum.ComplianceIncidentActionRequired,
                Module = NotificationModuleEnum.IncidentManagement,
                Audience = NotificationAudienceEnum.Admin,
                Title = title,
                Description = description,
                Priority = priority,
                Labels = labels,
                TriggeringEvent = "IncidentAssigned",
                AssociatedItemType = "Incident Review",
                AssociatedItemId = incidentId,
                AssociatedItemTitle = $"Incident #{incidentNumber}",
                EmailSubject = "Action required: Compliance incident",
                EmailBody = emailBody
            });
            processedUserIds.Add(userId);
        }

        // Supplies the name in the email greeting.
        var investigator = await _context.Users.FindAsync(assignedInvestigatorId);

        var frontendUrl = _configuration["FrontEnd:URL"];
        var localFrontend = _configuration["FrontEnd:LocalURL"];
        var frontendBaseUrl = _env.IsDevelopment() ? localFrontend : frontendUrl;
        var historyMediaAttachment = await _mediaAttachmentService.GetAttachmentForAsync<User>(createdByUserId);
        // Uses the creator's uploaded image when one exists, else a default icon.
        var displayAvatar = historyMediaAttachment?.FilePath ?? "https://storage.googleapis.com/example-public-bucket/lms-images/user-icon.png";

        // Departments and the owned organization are loaded for the sender's details shown in the
        // email.
        var user = await _context.Users.Include(x => x.Departments).Include(x => x.OwnedOrganization).Where(u => u.Id == createdByUserId).FirstOrDefaultAsync();
        var name = (user?.FirstName + " " + user?.LastName).Trim();
        var jobTitle = user?.JobTitle ?? "Admin";
        // Prefers the name of the organization the creator owns, then their first department, then
        // a fixed label.
        var department = user?.OwnedOrganization?.Name ?? user?.Departments?.FirstOrDefault()?.Name ?? "Admin Department";

        var html = await _templateLoader.LoadAsync("Compliance", "IncidentAssigned.html");
        // Values are HTML-encoded so names containing characters like < or & show as text instead
        // of markup.
        html = html.Replace("{UserName}", WebUtility.HtmlEncode($"{investigator.FirstName} {investigator.LastName}".Trim()));

        // Replaces every occurrence of the placeholder, since the template can contain several
        // links.
        while (html.Contains("{frontendUrl}"))
            html = html.Replace("{frontendUrl}", frontendBaseUrl);
        while (html.Contains("{assigned_by_avatar}"))
            html = html.Replace("{assigned_by_avatar}", WebUtility.HtmlEncode(displayAvatar));

        html = html
                   .Replace("{Sender_Name}", WebUtility.HtmlEncode(name ?? "Admin"))
                   .Replace("{Designation}", WebUtility.HtmlEncode(jobTitle))
                   .Replace("{Department}", WebUtility.HtmlEncode(department));

        // Only the investigator gets high priority and the HTML email body; all later calls pass
        // no body.
        await TrySendNotificationAsync(assignedInvestigatorId, "New Incident Assigned", $"You have been assigned as the primary investigator for incident {incidentNumber}: {incidentTitle}", new List<string> { "Assigned", "Primary" }, NotificationPriorityEnum.High, html);

        var parentOfInvestigator = await _extractParent.GetParentIdAsync(assignedInvestigatorId);
        if (parentOfInvestigator != assignedInvestigatorId && !processedUserIds.Contains(parentOfInvestigator))
            await TrySendNotificationAsync(parentOfInvestigator, "Incident Assigned to Your Team", $"An incident has been assigned to a team member for investigation: {incidentNumber} – {incidentTitle}", new List<string> { "Team", "Monitor" }, NotificationPriorityEnum.Medium);

        // Excludes the investigator and repeated IDs before looping.
        var distinctCc = ccUserIds.Where(id => id != assignedInvestigatorId).Distinct().ToList();
        foreach (var ccId in distinctCc)
        {
            // Skips anyone already notified earlier, such as the investigator's parent or a CC
            // user's parent handled in an earlier round.
            if (processedUserIds.Contains(ccId)) continue;
            await TrySendNotificationAsync(ccId, "Incident Requires Attention", $"You have been CC'd on incident {incidentNumber}: {incidentTitle}", new List<string> { "CC", "Monitor" }, NotificationPriorityEnum.Medium);
            // Each CC user's parent also gets a medium-priority notice, unless the CC user is a
            // parent or that parent was already notified.
            var parentOfCc = await _extractParent.GetParentIdAsync(ccId);
            if (parentOfCc != ccId && !processedUserIds.Contains(parentOfCc))
                await TrySendNotificationAsync(parentOfCc, "Incident Requires Attention", $"A team member has been CC'd on incident {incidentNumber}: {incidentTitle}", new List<string> { "CC", "Monitor" }, NotificationPriorityEnum.Medium);
        }
    }
}
