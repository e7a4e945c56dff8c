/*
 * Serves two admin operations on role permissions: building a grouped tree of permission entries
 * for one role, and replacing the whole set of permissions linked to a role. Both first load the
 * signed-in user from the database, then scope every role and permission lookup to the id returned
 * by GetParentIdAsync, so permissions and roles are owned by that parent account and not by the
 * caller directly. The read path loads the parent's permissions of one type in a single query,
 * splits them into buckets by name fragment, and maps fixed permission names onto titled nodes
 * through GetPermission. The write path validates the request, checks that every id belongs to the
 * parent, stages removal of the old links and the new links, and saves once. Any exception inside
 * either method is logged and returned as a server-error result instead of propagating.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests.AdminRequests.PermissionRequests;
using elralin.Application.Responses.AdminResponses;
using elralin.Domain.Entities.PermissionAggregate;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Extensions;
using elralin.Shared.Result;

namespace elralin.Application.Services.AdminServices;

/// <summary>
/// Admin-facing service for reading and rewriting role-to-permission links; it keeps no state
/// between calls beyond the injected dependencies.
/// </summary>
public class AdminPermissionService : IAdminPermissionService, IAppService
{
    private readonly IDateTimeService _dateTimeService;
    private readonly IHashService _hashService;
    private readonly ITokenClaimsService _tokenClaimsService;
    private readonly ICurrentUserProvider _currentUser;
    private readonly DatabaseContext _context;
    private readonly IConfiguration _configuration;
    private readonly IFileStorageService _fileStorage;
    private readonly IMapper _mapper;
    private readonly IMediaAttachmentUploadService _media;
    private readonly IGetPermissionService _getPermission;
    private readonly IExtractParentService _extractParent;
    private readonly ILogger<AdminPermissionService> _logger;

    /// <summary>
    /// Stores each injected dependency as given; the database context is shared by both methods,
    /// and the caller's identity always comes from the current user provider, never from request
    /// data.
    /// </summary>
    public AdminPermissionService(IDateTimeService dateTimeService,IHashService hashService,ITokenClaimsService tokenClaimsService,ICurrentUserProvider currentUser,DatabaseContext context, IConfiguration configuration,IFileStorageService fileStorage, IMapper mapper, IMediaAttachmentUploadService media, IGetPermissionService getPermission, IExtractParentService extractParent, ILogger<AdminPermissionService> logger)
    {
        _dateTimeService=dateTimeService;
        _hashService = hashService;
        _tokenClaimsService = tokenClaimsService;
        _currentUser=currentUser;
        _context=context;
        _configuration = configuration;
        _fileStorage = fileStorage;
        _mapper = mapper;
        _media = media;
        _getPermission = getPermission;
        _extractParent = extractParent;
        _logger = logger;
    }


    #region Role & Permission

    /// <summary>
    /// Builds three top-level sections (training, compliance and global menu) for the role id,
    /// limited to permissions of the given type; each node's flags show whether that role already
    /// holds the permission.
    /// </summary>
    public async Task<ApiResult<List<PermissionViewResponse>>> GetPermissionsByRoleIdAsync(Guid id, PermissionType type)
    {
        try
        {
            #region Validation

            // Reads identity from the current request context; the database check below then
            // confirms the user still exists.
            var userInfo = _currentUser.GetCurrentUser();

            // A deleted or unknown user id yields null here, which is reported as an expired
            // session rather than as a missing record.
            var user = await _context.Users.FirstOrDefaultAsync(q => q.Id == userInfo.Id);

            if (user == null)
            {
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

      

            // Permissions are stored against the parent account, so this id, not the caller's own
            // id, filters the query below; a sub-user therefore sees the same permission catalogue
            // as the parent.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);


            #endregion

            // Runs as one database query: the enum is compared by its integer value, rows are
            // ordered by Index and then Name, and IsPermitted becomes an existence check on
            // RolePermissions for the requested role id. If the role has no links, every entry
            // comes back with IsPermitted false. The list is materialised once, and all bucketing
            // below works in memory.
            var permissions = await _context.Permissions.Where(q => q.UserId == parentId && (int)q.Type==(int)type).OrderBy(p => p.Index).ThenBy(p => p.Name).Select(p => new PermissionDetailViewResponse
            {
                Id = p.Id,
                Name = p.Name,
                IsPermitted = p.RolePermissions.Any(rp => rp.RoleId == id)
            }).ToListAsync();

            // Case-insensitive substring match done by lowering both sides. A name can fall into
            // more than one bucket: for example, "ComplianceProgram.admin-dashboard.view" contains
            // both "admin-dashboard" and "complianceprogram", so it appears in the admindashboard
            // and complianceProgram lists.
            List<PermissionDetailViewResponse> FilterByKeyword(string keyword) =>
                permissions.Where(p => p.Name.ToLower().Contains(keyword.ToLower())).ToList();

            // Each bucket keeps the Index-then-Name order of the query, because Where and ToList
            // preserve sequence.
            var admindashboard = FilterByKeyword("admin-dashboard");
            var trainingManagament = FilterByKeyword("training-management");
            var learningPaths = FilterByKeyword("learning-paths");
            var knowledgeAsessment = FilterByKeyword("knowledge-assessments");
            var certificates = FilterByKeyword("certificates");
            var retakeRequest = FilterByKeyword("retake-requests");
            var analyticsandreports = FilterByKeyword("analytics-and-reports");
            var configurations = FilterByKeyword("configurations");
            var organization = FilterByKeyword("organization");
            var people = FilterByKeyword("people");
            // Although written with a capital S, this still matches names such as
            // "Settings.DateAndTime.View", because FilterByKeyword lowers both the name and the
            // keyword.
            var settings = FilterByKeyword("Settings");
            // The lowered keyword matches names written in mixed case, such as
            // "ComplianceProgram.HIPACompliance.Assessments.View", which become
            // "complianceprogram.hipacompliance..." before the comparison.
            var complianceProgram = FilterByKeyword("complianceprogram");
            // Matches the mixed-case "SubscriptionAndBilling." prefix through the same lowering.
            var subscriptionandbilling = FilterByKeyword("subscriptionandbilling");
            // Matches the "HelpAndSupport." prefix in the same way; the entries built from this
            // bucket use lower-case ".view" suffixes, unlike the other mixed-case groups.
            var helpandsupport = FilterByKeyword("helpandsupport");
            // Used only for the Audit Log node in the global menu.
            var securityAuditLogs = FilterByKeyword("security-audit-logs");

            // ── Helper: builds a clean resource-level permission node ──────────
            PermissionResponse Resource(
       string title,
       List<PermissionDetailViewResponse> source,
       string view,
       string? create = null,
       string? update = null,
       string? delete = null,
       string[]? visibilityNames = null,
       List<PermissionDetailViewResponse>? visibilitySource = null)
            {
                // Visibility names are looked up in the separate list when one is supplied;
                // otherwise they are looked up in the same bucket as the grid actions.
                var vSource = visibilitySource ?? source;

                // View is always looked up. Create, Update and Delete stay null when no name is
                // passed; for example, Certificate Template passes null for create, so only its
                // View and Update are resolved. The Visibility list keeps only the lookups that
                // returned non-null, so a role type with no visibility permissions gets an empty
                // list rather than null entries. It is null only when no visibility names were
                // given.
                return new PermissionResponse
                {
                    Title = title,
                    View = _getPermission.GetPermission(source, view),
                    Create = create != null ? _getPermission.GetPermission(source, create) : null,
                    Update = update != null ? _getPermission.GetPermission(source, update) : null,
                    Delete = delete != null ? _getPermission.GetPermission(source, delete) : null,
                    Visibility = visibilityNames != null ?
        visibilityNames
            .Select(n => _getPermission.GetPermission(vSource, n))
            .Where(p => p != null)
            .ToList()
        : null
                };
            }


            // ── Training Management System ────────────────────────────────────
            List<PermissionResponse> tms =
            [
                // Dashboard
                Resource("Dashboard", admindashboard,
                    "admin-dashboard.view",
                    visibilityNames: ["admin-dashboard.visibility.all", "admin-dashboard.visibility.self", "admin-dashboard.visibility.team"]),

                // Training Management (parent — no grid action)
                new PermissionResponse
                {
                    Title = "Training Management",
                    SubPermissions =
                    [
                        Resource("Company",  trainingManagament,
                            "training-management.company.view",
                            "training-management.company.create",
                            "training-management.company.update",
                            "training-management.company.delete",
                            visibilityNames: ["training-management.company.visibility.all", "training-management.company.visibility.self", "training-management.company.visibility.team"]),

                        Resource("Policies", trainingManagament,
                            "training-management.policies.view",
                            "training-management.policies.create",
                            "training-management.policies.update",
                            "training-management.policies.delete",
                            visibilityNames: ["training-management.policies.visibility.all", "training-management.policies.visibility.self",  "training-management.policies.visibility.team"]),

                        Resource("Procedures", trainingManagament,
                            "training-management.procedures.view",
                            "training-management.procedures.create",
                            "training-management.procedures.update",
                            "training-management.procedures.delete",
                            visibilityNames: ["training-management.procedures.visibility.all", "training-management.procedures.visibility.self",  "training-management.procedures.visibility.team"]),

                        // Courses (third level — sub-groups of individual items)
                        new PermissionResponse
                        {
                            Title = "Courses",
                            SubPermissions =
                            [
                                Resource("General", trainingManagament,
                                    "training-management.courses.general.view",
                                    "training-management.courses.general.create",
                                    "training-management.courses.general.update",
                                    "training-management.courses.general.delete",
                                    visibilityNames: ["training-management.courses.general.visibility.all", "training-management.courses.general.visibility.self", "training-management.courses.general.visibility.team"]),

                                Resource("Compliance", trainingManagament,
                                    "training-management.courses.compliance.view",
                                    "training-management.courses.compliance.create",
                                    "training-management.courses.compliance.update",
                                    "training-management.courses.compliance.delete",
                                    visibilityNames: ["training-management.courses.compliance.visibility.all", "training-management.courses.compliance.visibility.self", "training-management.courses.compliance.visibility.team"]),
                            ]
                        },
                    ]
                },

                // Other TMS groups
                Resource("Learning Paths",           learningPaths,           "learning-paths.view",            "learning-paths.create",           "learning-paths.update",           "learning-paths.delete",
                visibilityNames: ["learning-paths.visibility.all", "learning-paths.visibility.self", "learning-paths.visibility.team"]),
                Resource("Knowledge Assessments",    knowledgeAsessment,      "knowledge-assessments.view",     "knowledge-assessments.create",    "knowledge-assessments.update",    "knowledge-assessments.delete",
                visibilityNames: ["knowledge-assessments.visibility.all", "knowledge-assessments.visibility.self", "knowledge-assessments.visibility.team"]),
                Resource("Certificate Template",     certificates,            "certificates.view",              null,                             "certificates.update"),
                Resource("Retake Requests",          retakeRequest,           "retake-requests.view",           null,                             "retake-requests.update"),
                Resource("Analytics & Reports",      analyticsandreports,     "analytics-and-reports.view"),

                // Configurations
                new PermissionResponse
                {
                    Title = "Configurations",
                    SubPermissions =
                    [
                        Resource("Automation", configurations, "configurations.automation.view"),
                        Resource("Category",   configurations, "configurations.category.view", "configurations.category.create", "configurations.category.update", "configurations.category.delete"),
                    ]
                },
            ];

            // ── Compliance Management System ──────────────────────────────────
            List<PermissionResponse> cms =
            [
                // Dashboard
                Resource("Dashboard", complianceProgram,
                    "ComplianceProgram.admin-dashboard.view",
                    visibilityNames: ["ComplianceProgram.admin-dashboard.visibility.all", "ComplianceProgram.admin-dashboard.visibility.self", "ComplianceProgram.admin-dashboard.visibility.team"]),

                // Compliance Program (parent)
                new PermissionResponse
                {
                    Title = "Compliance Program",
                    SubPermissions =
                    [
                        // HIPAA Compliance (third level)
                        new PermissionResponse
                        {
                            // Grouping node with no actions of its own; every child reads from the
                            // complianceProgram bucket using the
                            // "ComplianceProgram.HIPACompliance." key prefix, except Badge of
                            // Compliance, which sits directly under "ComplianceProgram.".
                            Title = "HIPPA Compliance",
                            SubPermissions =
                            [
                                Resource("Compliance Roadmap",            complianceProgram, "ComplianceProgram.HIPACompliance.ComplianceRoadMap.View",          null, "ComplianceProgram.HIPACompliance.ComplianceRoadMap.Update"),
                                Resource("Compliance Officers",           complianceProgram, "ComplianceProgram.HIPACompliance.ComplianceOfficers.View",          null, "ComplianceProgram.HIPACompliance.ComplianceOfficers.Update"),
                                Resource("Assessments",                   complianceProgram, "ComplianceProgram.HIPACompliance.Assessments.View",                 "ComplianceProgram.HIPACompliance.Assessments.Create",                 "ComplianceProgram.HIPACompliance.Assessments.Update",                 "ComplianceProgram.HIPACompliance.Assessments.Delete"),
                                Resource("Remediation",                   complianceProgram, "ComplianceProgram.HIPACompliance.Remediation.View",                 "ComplianceProgram.HIPACompliance.Remediation.Create",                 "ComplianceProgram.HIPACompliance.Remediation.Update",                 "ComplianceProgram.HIPACompliance.Remediation.Delete"),
                                Resource("Policies and Procedures",       complianceProgram, "ComplianceProgram.HIPACompliance.PoliciesAndProcedures.View",      "ComplianceProgram.HIPACompliance.PoliciesAndProcedures.Create",      "ComplianceProgram.HIPACompliance.PoliciesAndProcedures.Update",      "ComplianceProgram.HIPACompliance.PoliciesAndProcedures.Delete"),
                                Resource("Asset Management",              complianceProgram, "ComplianceProgram.HIPACompliance.AssetManagement.View",             "ComplianceProgram.HIPACompliance.AssetManagement.Create",             "ComplianceProgram.HIPACompliance.AssetManagement.Update",             "ComplianceProgram.HIPACompliance.AssetManagement.Delete"),
                                Resource("Service Provider Management",   complianceProgram, "ComplianceProgram.HIPACompliance.ServiceProviderManagement.View",   "ComplianceProgram.HIPACompliance.ServiceProviderManagement.Create",   "ComplianceProgram.HIPACompliance.ServiceProviderManagement.Update",   "ComplianceProgram.HIPACompliance.ServiceProviderManagement.Delete"),
                                Resource("Incident Management",           complianceProgram, "ComplianceProgram.HIPACompliance.IncidentManagement.View",          "ComplianceProgram.HIPACompliance.IncidentManagement.Create",          "ComplianceProgram.HIPACompliance.IncidentManagement.Update",          "ComplianceProgram.HIPACompliance.IncidentManagement.Delete"),
                                Resource("Badge of Compliance",           complianceProgram, "ComplianceProgram.BadgeOfCompliance.View"),
                            ]
                        },

                        // Analytics & Reports (second level, sibling of HIPAA Compliance)
                        Resource("Analytics & Reports", complianceProgram,
                            "ComplianceProgram.AnalyticsAndReports.View",
                            "ComplianceProgram.AnalyticsAndReports.Create",
                            "ComplianceProgram.AnalyticsAndReports.Update",
                            "ComplianceProgram.AnalyticsAndReports.Delete"),
                    ]
                },
            ];

            // ── Global Menu ───────────────────────────────────────────────────
            List<PermissionResponse> globalMenu =
            [
    // Organization (parent only — no grid permissions of its own)
    new PermissionResponse
    {
        // Parent-only nodes like this set just Title and SubPermissions, so View, Create, Update,
        // Delete and Visibility keep their default values, and the client sees them as containers
        // rather than as permissions.
        Title = "Organization",
        SubPermissions =
        [
            Resource("Organization Profile", organization, "organization.organizationprofile.view", null, "organization.organizationprofile.update"),
            Resource("Locations",            organization, "organization.locations.view", "organization.locations.create", "organization.locations.update", "organization.locations.delete"),
            Resource("Departments",          organization, "organization.departments.view", "organization.departments.create", "organization.departments.update", "organization.departments.delete"),
            Resource("Organization Chart",   organization, "organization.organization-chart.view", null, "organization.organization-chart.update"),
        ]
    },

    // People Management (parent only — no grid permissions of its own)
    new PermissionResponse
    {
        Title = "People Management",
        SubPermissions =
        [
            Resource("Role & Permissions",   people, "people.role-and-permissions.view", "people.role-and-permissions.create", "people.role-and-permissions.update", "people.role-and-permissions.delete"),
            Resource("Users",                people, "people.users.view", "people.users.create", "people.users.update", "people.users.delete"),
            Resource("Teams",                people, "people.teams.view", "people.teams.create", "people.teams.update", "people.teams.delete")
        ]
    },

    // Settings (parent only — no grid permissions of its own)
    new PermissionResponse
    {
        Title = "Settings",
        SubPermissions =
        [
            Resource("Date & Time",   settings, "Settings.DateAndTime.View", null, "Settings.DateAndTime.Update"),
            Resource("Watermark",     settings, "Settings.Watermark.View",   null, "Settings.Watermark.Update"),
            Resource("Security",      settings, "Settings.Security.View",    null, "Settings.Security.Update"),

        ]
    },

    // Subscription & Billing (parent only — no grid permissions of its own)
    new PermissionResponse
    {
        Title = "Subscription & Billing",
        SubPermissions =
        [
             Resource("View Current Plan",
                subscriptionandbilling, "SubscriptionAndBilling.ViewCurrentPlan.View"),

            Resource("Payment Methods",
                subscriptionandbilling, "SubscriptionAndBilling.PaymentMethod.View",
                null, "SubscriptionAndBilling.PaymentMethod.Update"),

            Resource("Upgrade or Downgrade",
                subscriptionandbilling, "SubscriptionAndBilling.UpgradeorDowngrade.View",
                null, "SubscriptionAndBilling.UpgradeorDowngrade.Update"),

            Resource("Cancel or Renew Subscription",
                subscriptionandbilling, "SubscriptionAndBilling.CancelorRenewSubscription.View",
                null, "SubscriptionAndBilling.CancelorRenewSubscription.Update"),
        ]
    },

    // Audit Log
    Resource("Audit Log", securityAuditLogs, "security-audit-logs.view"),

    // Help & Support (parent only — no grid permissions of its own)
    new PermissionResponse
    {
        Title = "Help & Support",
        SubPermissions =
        [
            Resource("Resource Library", helpandsupport, "HelpAndSupport.ResourceLibrary.view"),
            Resource("Contact Support", helpandsupport, "HelpAndSupport.ContactSupport.view"),
            Resource("Feedback & Feature Requests",helpandsupport, "HelpAndSupport.FeedbackAndFeature.view")
        ]
    }
            ];

            // ── Final response ────────────────────────────────────────────────
            var response = new List<PermissionViewResponse>
            {
                new() { Title = "Training Management System", IsOpen = true,  Permissions = tms  },
                new() { Title = "Compliance Management System", IsOpen = false, Permissions = cms  },
                new() { Title = "Global Menu",               IsOpen = false, Permissions = globalMenu }
            };



            // The three sections are built even when a bucket is empty; nodes then carry whatever
            // GetPermission returns for names it cannot find in an empty list.
            return ApiResult.ResponseSuccess(response);
        }
        catch (Exception ex)
        {


            // Logs the full exception, including its stack, while only a message is returned to
            // the client.
            _logger.LogError(ex, "Error in AdminPermissionService: {Message}", ex.Message);
            // Prefers the inner exception's message, which for database failures usually carries
            // the provider error, and falls back to the outer message.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Replaces, rather than merges, the role's permission set with exactly the ids in the request;
    /// a request with an empty Permissions list clears every link for the role.
    /// </summary>
    public async Task<ApiResult<PermissionDetailViewResponse>> UpdatePermissionsAsync(UpdatePermissionsRequest request)
    {
        try
        {

            // Validation must run before IsValid and ValidationResult are read, because these two
            // members are set by this call.
            await request.ValidateAsync();

            if (!request.IsValid)
            {
                // Returns every validation error together in one bad-request result, and nothing
                // is written to the database.
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
            }

            // Same session check as in the read path: identity comes from the request context and
            // is confirmed against the Users table.
            var userInfo = _currentUser.GetCurrentUser();

            var user = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);

            if (user == null)
            {
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

          
            // The parent id scopes both the role lookup and the permission-ownership check below,
            // so a role or permission belonging to another account is treated as not found or
            // invalid.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // Guid.Parse throws on a malformed RoleId, and the catch below turns that into a
            // server-error result instead of a not-found result.
            var role = await _context.Roles.FirstOrDefaultAsync(query => query.Id == Guid.Parse(request.RoleId) && query.UserId==parentId);

            if (role == null)
            {
                // Returned both when the role does not exist and when it belongs to a different
                // parent account.
                return ApiResult.ResponseNotFound($"The server could not find a role associated with the role ID '{request.RoleId}'.");
            }

            // One existence query per requested id, run before any change is staged, so the first
            // unknown or foreign permission id aborts the request with the role's links untouched.
            foreach (var reqPermission in request.Permissions)
            {
                // A malformed PermissionId makes Guid.Parse throw here, which ends in the
                // server-error path rather than the bad-request message below.
                var checkIsExist = await _context.Permissions.AnyAsync(p => p.Id == Guid.Parse(reqPermission.PermissionId) && p.UserId==parentId);

                if (!checkIsExist)
                {
                    return ApiResult.ResponseBadRequest("One or more of the provided ID(s) is/are invalid!");
                }
            }
            // Loads every current link for the role, including any that point at permissions
            // outside the filtered type, so all of them are removed.
            var existingRolePermission = await _context.RolePermissions.Where(query => query.RoleId == Guid.Parse(request.RoleId)).ToListAsync();

            if (existingRolePermission.Count > 0)
            {
                // Removal is only staged here; nothing is deleted until SaveChangesAsync, so a
                // failure in the loop below leaves the stored links unchanged.
                _context.RolePermissions.RemoveRange(existingRolePermission);
            }

            // Adds one link per requested entry in request order; ids already checked above are
            // parsed again for the new entity.
            foreach (var permission in request.Permissions)
            {
                var rolePermission = new RolePermission
                {
                    RoleId = Guid.Parse(request.RoleId),
                    PermissionId = Guid.Parse(permission.PermissionId)
                };

                // Staged alongside the removals so that unchanged permissions are deleted and
                // re-added within the same save.
                _context.RolePermissions.Add(rolePermission);

            }
            // Sends the removals and additions in one call; with a relational provider EF Core
            // wraps them in a single transaction, so the role is never left holding only part of
            // the new set.
            await _context.SaveChangesAsync();

            // The result carries only a message; no permission data is returned to the caller.
            return ApiResult.ResponseSuccess("Permissions updated successfully!");
        }
        catch (Exception ex)
        {
            // Catches parse errors, validation exceptions and database failures alike, logging
            // each with its stack before it is turned into a result.
            _logger.LogError(ex, "Error in AdminPermissionService: {Message}", ex.Message);
            // As in the read path, the inner exception's message is preferred, so database
            // constraint errors reach the client with their provider text.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    #endregion
}
