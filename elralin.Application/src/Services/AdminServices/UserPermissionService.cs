/*
 * Builds the permission tree shown for one role, scoped to the current user's account. The method
 * first checks that the session user still exists, then resolves a parent id and loads that
 * parent's permissions of the requested type, marking each one permitted if the given role is
 * linked to it. It sorts these flat records into a fixed hierarchy of titled entries. Each entry
 * has a view permission and may have a download permission, both found by name through the
 * get-permission service. Any exception is logged and returned as a server-error result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Responses.AdminResponses;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Result;

namespace elralin.Application.Services.AdminServices
{
    public class UserPermissionService : IUserPermissionService, IAppService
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
        private readonly ILogger<UserPermissionService> _logger;

        public UserPermissionService(IDateTimeService dateTimeService, IHashService hashService, ITokenClaimsService tokenClaimsService, ICurrentUserProvider currentUser, DatabaseContext context, IConfiguration configuration, IFileStorageService fileStorage, IMapper mapper, IMediaAttachmentUploadService media, IGetPermissionService getPermission, IExtractParentService extractParent, ILogger<UserPermissionService> logger)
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
            _getPermission = getPermission;
            _extractParent = extractParent;
            _logger = logger;
        }

        /// <summary>
        /// The id is a role id and filters only the IsPermitted flag, not which permissions are
        /// returned. Which permissions are returned depends on the parent user and on type. The
        /// result always has the same fixed set of top-level entries, whatever the database holds.
        /// </summary>
        public async Task<ApiResult<List<PermissionResponse>>> GetPermissionsByRoleIdAsync(Guid id, PermissionType type)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();

                // This runs before any permission query, so a token whose user row no longer
                // exists gets an unauthorized result instead of an empty tree.
                if (await _context.Users.FirstOrDefaultAsync(q => q.Id == userInfo.Id) is null)
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                // Permissions are stored per parent user, so every user resolving to the same
                // parent sees one shared permission set.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Both enum sides are cast to int so the comparison is done in the database query.
                // IsPermitted is computed there too: it is true when any RolePermissions row for
                // this permission has RoleId equal to id, and false when none does.
                var permissions = await _context.Permissions
                .Where(p => p.UserId == parentId && (int)p.Type == (int)type)
                .OrderBy(p => p.Index)
                .ThenBy(p => p.Name)
                .Select(p => new PermissionDetailViewResponse
                {
                    Id = p.Id,
                    Name = p.Name,
                    IsPermitted = p.RolePermissions.Any(rp => rp.RoleId == id)
                })
                .ToListAsync();

                // Downloads are only looked up when a download name is given. Entries such as
                // Dashboard therefore keep Download as null, which is different from a looked-up
                // download that is not permitted.
                PermissionResponse ParsePermission(string title, string viewName, List<PermissionDetailViewResponse> source, string? downloadName = null)
                {
                    return new PermissionResponse
                    {
                        Title = title,
                        View = _getPermission.GetPermission(source, viewName),
                        Download = downloadName is not null ? _getPermission.GetPermission(source, downloadName) : null,
                    };
                }

                // This filters the already loaded list in memory and makes no new database call.
                // Contains is an ordinal, case-sensitive substring match, so "my-training" matches
                // "my-training.company.view" and also any other name containing that text.
                List<PermissionDetailViewResponse> FilterPermissionsByKeyword(string keyword)
                {
                    return permissions
                        .Where(p => p.Name.Contains(keyword))
                        .ToList();
                }

                // Define permission items
                var myTrainingPermissions = FilterPermissionsByKeyword("my-training");

                // Grouping entries such as "Training Management" and "Courses" have only a Title
                // and SubPermissions, with no View of their own. All five training children search
                // the same myTrainingPermissions list, which is filtered once above.
                var accessPermissions = new List<PermissionResponse>
                {
                    ParsePermission("Dashboard", "my-user-dashboard.view", FilterPermissionsByKeyword("my-user-dashboard")),
                    new()
                    {
                        Title = "Training Management",
                        SubPermissions = new List<PermissionResponse>
                        {
                            ParsePermission("Company", "my-training.company.view", myTrainingPermissions, "my-training.company.download"),
                            ParsePermission("Policies", "my-training.policies.view", myTrainingPermissions, "my-training.policies.download"),
                            ParsePermission("Procedures", "my-training.procedures.view", myTrainingPermissions, "my-training.procedures.download"),
                            new()
                            {
                                Title = "Courses",
                                SubPermissions = new List<PermissionResponse>
                                {
                                    ParsePermission("General", "my-training.generalcourses.view", myTrainingPermissions, "my-training.generalcourses.download"),
                                    ParsePermission("Compliance", "my-training.compliancecourses.view", myTrainingPermissions, "my-training.compliancecourses.download"),
                                },
                            },
                        },
                    },
                    ParsePermission("Learning Path", "my-user-learning-paths.view", FilterPermissionsByKeyword("my-user-learning-paths")),
                    ParsePermission("Knowledge Assessments", "my-user-knowledge-assessments.view", FilterPermissionsByKeyword("my-user-knowledge-assessments")),
                    ParsePermission("My Certificates", "my-certificates.view", FilterPermissionsByKeyword("my-certificates"), "my-certificates.download"),
                    ParsePermission("My Requested Retake", "my-requested-retake.view", FilterPermissionsByKeyword("my-requested-retake")),
                    ParsePermission("HIPAA Policies & Procedures", "my-hipaa-policies-and-procedures.view", FilterPermissionsByKeyword("my-hipaa-policies-and-procedures")),
                    ParsePermission("Report Incident", "my-report-incident.view", FilterPermissionsByKeyword("my-report-incident")),
                    ParsePermission("Reports & Analytics", "my-reports-and-analytics.view", FilterPermissionsByKeyword("my-reports-and-analytics")),
                };

                return ApiResult.ResponseSuccess(accessPermissions);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in UserPermissionService: {Message}", ex.Message);
                // When an inner exception exists, its message is returned to the caller instead of
                // the outer one. The outer message is still logged on the line above.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
