/*
 * Keeps one organization chart per parent scope. The chart is a CEO record plus
 * manager-to-reporting-user rows, keyed by the id that IExtractParentService returns for the
 * current user. Each public method resolves that scope first, then reads or changes
 * OrganizationCharts, OrganizationalHierarchies and Users through the shared DatabaseContext.
 * SetCeoAsync and AddHierarchyAsync end by calling GetOrganizationChartAsync, so the caller
 * receives the rebuilt chart. That method loads every hierarchy row for the scope in one query and
 * builds a nested tree down from the CEO. A CEO must be set before AddHierarchyAsync will accept
 * rows, and every public method turns exceptions into logged server-error results.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests.OrganizationChartRequests;
using elralin.Application.Responses.OrganizationChartResponses;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.User;
using elralin.Shared.Result;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace elralin.Application.Services
{
    public class OrganizationChartService : IOrganizationChartService
  , IAppService
    {
        private readonly DatabaseContext _context;
        private readonly ICurrentUserProvider _currentUser;
        /// <summary>
        /// Maps the current user's id to the parent id that every scoped query here filters on, so
        /// all users resolving to the same parent read and edit the same chart.
        /// </summary>
        private readonly IExtractParentService _extractParent;
        private readonly IMediaAttachmentUploadService _mediaService;
        private readonly IMapper _mapper;
        private readonly ILogger<OrganizationChartService> _logger;

        public OrganizationChartService(
            DatabaseContext context,
            ICurrentUserProvider currentUser,
            IExtractParentService extractParent,
            IMediaAttachmentUploadService mediaService,
            IMapper mapper,
            ILogger<OrganizationChartService> logger)
        {
            _context = context;
            _currentUser = currentUser;
            _extractParent = extractParent;
            _mediaService = mediaService;
            _mapper = mapper;
            _logger = logger;
        }

        /// <summary>
        /// Returns the chart as a flat relationship list, a user count and a nested tree, all built
        /// from a single load of the scope's live hierarchy rows.
        /// </summary>
        public async Task<ApiResult<OrganizationChartResponse>> GetOrganizationChartAsync()
        {
            try
            {
                var currentUser = _currentUser.GetCurrentUser();
                var parentId = await _extractParent.GetParentIdAsync(currentUser.Id);

                var orgChart = await _context.OrganizationCharts
                    .Include(oc => oc.CeoUser)
                    .FirstOrDefaultAsync(oc => !oc.IsDeleted && oc.UserId == parentId);

                // A missing chart is a success, not a not-found result: it has a null Id, CEO and
                // tree, an empty relationship list and a count of zero.
                if (orgChart == null)
                {
                    return ApiResult.ResponseSuccess<OrganizationChartResponse>(
                        new OrganizationChartResponse 
                        { 
                            Id = null,
                            Ceo = null,
                            HierarchyTree = null,
                            Relationships = new List<HierarchyRelationshipResponse>(),
                            TotalUsersInHierarchy = 0
                        }
                    );
                }

                // Get all hierarchies
                var hierarchies = await _context.OrganizationalHierarchies
                    .Include(oh => oh.Manager)
                    .Include(oh => oh.ReportingUser)
                    .Where(oh => !oh.IsDeleted && oh.UserId == parentId)
                    .ToListAsync();

                // The count starts at 1 for the CEO and later adds the distinct reporting user
                // ids. For example, rows A→B, A→C and B→D give 1 + 3 = 4.
                var response = new OrganizationChartResponse
                {
                    Id = orgChart.Id,
                    Ceo = _mapper.Map<HierarchyUserResponse>(orgChart.CeoUser),
                    Relationships = new List<HierarchyRelationshipResponse>(),
                    TotalUsersInHierarchy = 1 // CEO
                };

                // Build relationships list
                foreach (var hierarchy in hierarchies)
                {
                    // Each live row becomes one relationship entry. The order is whatever the
                    // query returned, and deleted rows are already filtered out.
                    response.Relationships.Add(new HierarchyRelationshipResponse
                    {
                        Id = hierarchy.Id,
                        Manager = _mapper.Map<HierarchyUserResponse>(hierarchy.Manager),
                        ReportingUser = _mapper.Map<HierarchyUserResponse>(hierarchy.ReportingUser)
                    });
                }

                // Calculate total users (CEO + all users in hierarchy)
                response.TotalUsersInHierarchy += hierarchies
                    .Select(h => h.ReportingUserId)
                    .Distinct()
                    .Count();

                // Build hierarchy tree starting from CEO
                response.HierarchyTree = await BuildHierarchyTreeAsync(orgChart.CeoUserId, hierarchies);

                // The tree was built from the in-memory rows, so only the per-node user lookups
                // hit the database. It is null if the CEO's user row cannot be found.
                return ApiResult.ResponseSuccess<OrganizationChartResponse>(response);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in OrganizationChartService: {Message}", e.Message);
                // The inner exception's message is preferred because a wrapper such as
                // DbUpdateException from SaveChangesAsync carries the database error there. The
                // outer message is used only when there is no inner exception.
                return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
            }
        }

        /// <summary>
        /// Validates the request and checks that the candidate is an active, non-deleted user who
        /// is either the parent itself or has it as ParentId. It then updates the scope's chart or
        /// creates one.
        /// </summary>
        public async Task<ApiResult<OrganizationChartResponse>> SetCeoAsync(SetCeoRequest request)
        {
            try
            {
                await request.ValidateAsync();
                if (!request.IsValid)
                    return ApiResult.ResponseBadRequest(request.ValidationResult.Errors.FirstOrDefault()?.ErrorMessage);

                var currentUser = _currentUser.GetCurrentUser();
                var parentId = await _extractParent.GetParentIdAsync(currentUser.Id);

                // Validate CEO user exists
                var ceoUser = await _context.Users
                    .FirstOrDefaultAsync(u => u.Id == request.CeoUserId && !u.IsDeleted && u.Status == UserStatus.Active
                        && (u.ParentId == parentId || u.Id == parentId));

                // Users outside the scope, inactive users or deleted users all fail this same
                // lookup, so the caller gets one not-found message for every case.
                if (ceoUser == null)
                    return ApiResult.ResponseNotFound("User not found or is not active.");

                // Check if organization chart already exists
                var existingChart = await _context.OrganizationCharts
                    .FirstOrDefaultAsync(oc => !oc.IsDeleted && oc.UserId == parentId);

                if (existingChart != null)
                {
                    // Remove the new CEO's own reporting relationship, if any
                    var oldCeoHierarchy = await _context.OrganizationalHierarchies
                        .FirstOrDefaultAsync(oh => oh.ReportingUserId == request.CeoUserId && !oh.IsDeleted && oh.UserId == parentId);
                    
                    // The new CEO's own reporting row is soft-deleted so the CEO has no manager in
                    // the tree. Rows where the new CEO is the manager stay, and their reports hang
                    // under the CEO. The previous CEO gets no hierarchy row from this method.
                    if (oldCeoHierarchy != null)
                    {
                        oldCeoHierarchy.IsDeleted = true;
                    }

                    // Update existing organization chart
                    existingChart.CeoUserId = request.CeoUserId;
                }
                else
                {
                    // Create new organization chart
                    var orgChart = new OrganizationChart
                    {
                        CeoUserId = request.CeoUserId,
                        UserId = parentId
                    };
                    // A new chart is only added when the scope has no live chart, which keeps one
                    // chart per parent id through this path.
                    await _context.OrganizationCharts.AddAsync(orgChart);
                }

                // The soft-delete and the CEO change are committed together. The returned chart is
                // then re-read through GetOrganizationChartAsync, which resolves the current user
                // and scope again.
                await _context.SaveChangesAsync();
                
                // Return the full organization chart
                return await GetOrganizationChartAsync();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in OrganizationChartService: {Message}", e.Message);
                return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
            }
        }

        /// <summary>
        /// Attaches each requested reporting user under one manager. Each id is checked on its own,
        /// so a bad id is recorded and skipped without stopping the rest.
        /// </summary>
        public async Task<ApiResult<OrganizationChartResponse>> AddHierarchyAsync(AddHierarchyRequest request)
        {
            try
            {
                await request.ValidateAsync();
                if (!request.IsValid)
                    return ApiResult.ResponseBadRequest(request.ValidationResult.Errors.FirstOrDefault()?.ErrorMessage);

                var currentUser = _currentUser.GetCurrentUser();
                var parentId = await _extractParent.GetParentIdAsync(currentUser.Id);

                // Verify organization chart exists
                var orgChart = await _context.OrganizationCharts
                    .FirstOrDefaultAsync(oc => !oc.IsDeleted && oc.UserId == parentId);

                // Requires SetCeoAsync to have run for this scope, because the CEO id is needed
                // for the manager and reporting-user checks below.
                if (orgChart == null)
                    return ApiResult.ResponseBadRequest("Organization chart not found. Please set a CEO first.");

                // Verify manager exists
                var manager = await _context.Users
                    .FirstOrDefaultAsync(u => u.Id == request.ManagerId && !u.IsDeleted && u.Status == UserStatus.Active
                        && (u.ParentId == parentId || u.Id == parentId));

                // The manager must pass the same active, in-scope user filter as the CEO candidate
                // before any hierarchy check.
                if (manager == null)
                    return ApiResult.ResponseNotFound("Manager user not found or is not active.");

                // Verify manager is CEO or exists in hierarchy
                var isManagerValid = request.ManagerId == orgChart.CeoUserId
                    || await _context.OrganizationalHierarchies
                        .AnyAsync(oh => oh.ManagerId == request.ManagerId && !oh.IsDeleted && oh.UserId == parentId);
                
                // This is reached only when the manager is neither the CEO nor already managing
                // someone. The manager is then still accepted if it appears as a reporting user in
                // the scope, so anyone already placed in the tree can take reports.
                if (!isManagerValid)
                {
                    // Check if manager exists in hierarchy as reporting user
                    var managerExists = await _context.OrganizationalHierarchies
                        .AnyAsync(oh => oh.ReportingUserId == request.ManagerId && !oh.IsDeleted && oh.UserId == parentId);
                    
                    if (!managerExists && request.ManagerId != orgChart.CeoUserId)
                        return ApiResult.ResponseBadRequest("Manager must be the CEO or already exist in the organizational hierarchy.");
                }

                // Verify all reporting users exist and are active
                var errors = new List<string>();
                // Every id either adds an error and continues, or stages one insert or update.
                // Nothing is saved until the loop ends.
                foreach (var reportingUserId in request.ReportingUserIds)
                {
                    // Can't add CEO as a reporting user
                    if (reportingUserId == orgChart.CeoUserId)
                    {
                        // The CEO is the root of the tree, so giving it a manager would place it
                        // under another node.
                        errors.Add("CEO cannot be added as a reporting user.");
                        continue;
                    }

                    var reportingUser = await _context.Users
                        .FirstOrDefaultAsync(u => u.Id == reportingUserId && !u.IsDeleted && u.Status == UserStatus.Active
                            && (u.ParentId == parentId || u.Id == parentId));

                    if (reportingUser == null)
                    {
                        // This uses the same active, in-scope filter as the manager check. Users
                        // of another parent are reported here and are never linked.
                        errors.Add($"Reporting user {reportingUserId} not found or is not active.");
                        continue;
                    }

                    // Check for circular references
                    if (await WouldCreateCircularReferenceAsync(request.ManagerId, reportingUserId))
                    {
                        // Linking a user under someone in their own chain would make the rows
                        // cyclic, and BuildHierarchyTreeAsync would then recurse without end.
                        errors.Add($"Adding user {reportingUserId} would create a circular reference in the hierarchy.");
                        continue;
                    }

                    // Check if relationship already exists
                    var existingRelationship = await _context.OrganizationalHierarchies
                        .FirstOrDefaultAsync(oh => oh.ReportingUserId == reportingUserId && !oh.IsDeleted && oh.UserId == parentId);

                    // An existing live row is reassigned instead of adding a second one. The user
                    // keeps one manager, and their own reports follow them because those rows
                    // still point at them.
                    if (existingRelationship != null)
                    {
                        // Update existing relationship
                        existingRelationship.ManagerId = request.ManagerId;
                    }
                    else
                    {
                        // Create new hierarchy relationship
                        var hierarchy = new OrganizationalHierarchy
                        {
                            ManagerId = request.ManagerId,
                            ReportingUserId = reportingUserId,
                            UserId = parentId
                        };
                        // New rows carry the parent id so every scoped query finds them.
                        await _context.OrganizationalHierarchies.AddAsync(hierarchy);
                    }
                }

                // Valid users are saved even when others failed. The collected errors are
                // returned in the message, with the chart, so the caller learns which users were
                // not added.
                await _context.SaveChangesAsync();

                // Errors do not undo the saved changes. The chart comes back with the messages
                // joined by spaces, such as "CEO cannot be added as a reporting user. Reporting
                // user … not found or is not active.". If reading the chart fails, that failure
                // result is returned instead.
                if (errors.Any())
                {
                    var chart = await GetOrganizationChartAsync();
                    return chart.IsSuccess ? ApiResult.ResponseSuccess(chart.Value!, string.Join(" ", errors)) : chart;
                }

                return await GetOrganizationChartAsync();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in OrganizationChartService: {Message}", e.Message);
                return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
            }
        }

        /// <summary>
        /// Detaches one reporting user from their manager, but only when that user manages no one.
        /// This keeps every remaining row connected to the tree.
        /// </summary>
        public async Task<ApiResult> RemoveHierarchyAsync(Guid reportingUserId)
        {
            try
            {
                var currentUser = _currentUser.GetCurrentUser();
                var parentId = await _extractParent.GetParentIdAsync(currentUser.Id);

                var hierarchy = await _context.OrganizationalHierarchies
                    .FirstOrDefaultAsync(oh => oh.ReportingUserId == reportingUserId && !oh.IsDeleted && oh.UserId == parentId);

                if (hierarchy == null)
                    return ApiResult.ResponseNotFound("Reporting relationship not found.");

                // Check if this user has any direct reports
                var hasDirectReports = await _context.OrganizationalHierarchies
                    .AnyAsync(oh => oh.ManagerId == reportingUserId && !oh.IsDeleted && oh.UserId == parentId);

                // Removing a manager with live reports would leave those reports under someone who
                // no longer reaches the CEO, so the call is refused until the reports are moved or
                // removed.
                if (hasDirectReports)
                {
                    return ApiResult.ResponseBadRequest("Cannot remove this user from the hierarchy as they have direct reports. Please reassign or remove their direct reports first.");
                }

                // The row is deleted through Remove, unlike SetCeoAsync, which only sets
                // IsDeleted.
                _context.OrganizationalHierarchies.Remove(hierarchy);
                await _context.SaveChangesAsync();

                return ApiResult.ResponseSuccess("Reporting relationship removed successfully.");
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in OrganizationChartService: {Message}", e.Message);
                return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
            }
        }

        /// <summary>
        /// Lists the users that SetCeoAsync would accept: active, non-deleted users under the
        /// parent, plus the parent user itself.
        /// </summary>
        public async Task<ApiResult<AvailableUsersResponse>> GetUsersForCeoAsync()
        {
            try
            {
                var currentUser = _currentUser.GetCurrentUser();
                var parentId = await _extractParent.GetParentIdAsync(currentUser.Id);

                // Get all active users (including parent user as they can be CEO)
                var users = await _context.Users
                    .Where(u => !u.IsDeleted && u.Status == UserStatus.Active)
                    .Where(u => u.ParentId == parentId || u.Id == parentId)
                    .ToListAsync();

                var response = new AvailableUsersResponse
                {
                    Users = _mapper.Map<ICollection<HierarchyUserResponse>>(users).ToList(),
                    TotalCount = users.Count
                };

                // TotalCount is the number of users loaded, so it always equals the list length.
                return ApiResult.ResponseSuccess<AvailableUsersResponse>(response);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in OrganizationChartService: {Message}", e.Message);
                return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
            }
        }

        /// <summary>
        /// Lists candidates for reporting users: the same in-scope active users as
        /// GetUsersForCeoAsync, minus the current CEO. Users already placed in the hierarchy are
        /// not excluded.
        /// </summary>
        public async Task<ApiResult<AvailableUsersResponse>> GetReportingUsersAsync()
        {
            try
            {
                var currentUser = _currentUser.GetCurrentUser();
                var parentId = await _extractParent.GetParentIdAsync(currentUser.Id);

                // Get CEO first
                var orgChart = await _context.OrganizationCharts
                    .FirstOrDefaultAsync(oc => !oc.IsDeleted && oc.UserId == parentId);

                // Get all active users excluding CEO, include parent user as they can be reporting users
                var ceoId = orgChart?.CeoUserId;
                // When there is no chart, ceoId is null and the third filter keeps every user.
                // Otherwise it drops only the CEO's id.
                var users = await _context.Users
                    .Where(u => !u.IsDeleted && u.Status == UserStatus.Active)
                    .Where(u => u.ParentId == parentId || u.Id == parentId)
                    .Where(u => ceoId == null || u.Id != ceoId) // Exclude CEO if CEO is set
                    .ToListAsync();

                var response = new AvailableUsersResponse
                {
                    Users = _mapper.Map<ICollection<HierarchyUserResponse>>(users).ToList(),
                    TotalCount = users.Count
                };

                return ApiResult.ResponseSuccess<AvailableUsersResponse>(response);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in OrganizationChartService: {Message}", e.Message);
                return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
            }
        }

        /// <summary>
        /// Builds the tree depth-first from userId using only the preloaded rows, with one user
        /// query per node. ReportsToId comes from the first row naming this user as reporting user,
        /// so the CEO's is null when it has no live row. Recursion ends only if the rows contain no
        /// cycle, which AddHierarchyAsync's check enforces.
        /// </summary>
        private async Task<HierarchyNodeResponse?> BuildHierarchyTreeAsync(Guid userId, List<OrganizationalHierarchy> allHierarchies)
        {
            var user = await _context.Users
                .FirstOrDefaultAsync(u => u.Id == userId);

            // A missing user yields null. The caller then skips the node, so that user's whole
            // subtree is left out of the tree.
            if (user == null)
                return null;

            var node = new HierarchyNodeResponse
            {
                User = _mapper.Map<HierarchyUserResponse>(user),
                ReportsToId = allHierarchies.FirstOrDefault(h => h.ReportingUserId == userId)?.ManagerId,
                DirectReports = new List<HierarchyNodeResponse>()
            };

            // Find all users who report to this user
            var directReports = allHierarchies.Where(h => h.ManagerId == userId).ToList();

            // Children are visited in row order, and each child's subtree is fully built before
            // the next child starts.
            foreach (var reportingUserHierarchy in directReports)
            {
                var childNode = await BuildHierarchyTreeAsync(reportingUserHierarchy.ReportingUserId, allHierarchies);
                if (childNode != null)
                {
                    node.DirectReports.Add(childNode);
                }
            }

            return node;
        }

        /// <summary>
        /// Walks up the manager chain from the proposed manager and reports true if it reaches the
        /// proposed reporting user or revisits a node. For example, with manager M, reporting user
        /// R and rows M→X and X→R, the walk visits M, then X, then finds R in the set and returns
        /// true.
        /// </summary>
        private async Task<bool> WouldCreateCircularReferenceAsync(Guid managerId, Guid reportingUserId)
        {
            // Traverse up from managerId to ensure we don't reach reportingUserId
            var currentManagerId = managerId;
            // Seeding the set with the reporting user makes M == R an immediate cycle, and it
            // catches R anywhere above M.
            var visited = new HashSet<Guid> { reportingUserId };

            // Guid.Empty ends the walk, as does a manager with no live row of its own.
            while (currentManagerId != Guid.Empty)
            {
                if (visited.Contains(currentManagerId))
                {
                    return true; // Circular reference detected
                }

                visited.Add(currentManagerId);

                // Each step looks up the current node's own reporting row and moves to that row's
                // manager.
                var managerHierarchy = await _context.OrganizationalHierarchies
                    .FirstOrDefaultAsync(oh => oh.ReportingUserId == currentManagerId && !oh.IsDeleted);

                // No row means the top of the chain, such as the CEO or a manager not yet linked,
                // was reached without meeting the reporting user.
                if (managerHierarchy == null)
                    break; // Reached CEO or end of chain

                currentManagerId = managerHierarchy.ManagerId;
            }

            return false;
        }
    }
}
