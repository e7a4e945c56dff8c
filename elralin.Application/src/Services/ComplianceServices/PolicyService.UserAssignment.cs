/*
 * Assigns a policy to users, teams or departments, and records each user's review of it.
 * CreatePolicyUserAsync deletes the policy's earlier assignment rows. It then saves team and
 * department rows first so they have ids, and expands them through team membership into per-user
 * rows marked pending review. UpdatePolicyUserAsync marks a set of those per-user rows reviewed,
 * and marks a team or department row reviewed once no other member behind it is still pending.
 * Both methods look up the acting user through GetActiveUserAsync and turn any exception into a
 * server error that carries the inner exception's message when there is one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;

namespace elralin.Application.Services.ComplianceServices;

public partial class PolicyService : IPolicyService, IAppService
{
    /// <summary>
    /// Replaces every assignment of the policy with those in the request. A result of zero saved
    /// rows is reported as not modified.
    /// </summary>
    public async Task<ApiResult> CreatePolicyUserAsync(CreatePolicyUserRequest request)
    {
        try
        {
            // 1. Validar request
            await request.ValidateAsync();
            if (!request.IsValid)
            {
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
            }

            // 2. Normalizar targets
            switch (request.AssigneeType)
            {
                // Copies the assignee ids into the list that matches the assignee type. The other
                // two lists keep whatever the request already held, and any other type fills none
                // of them from Assignees.
                case PolicyAssigneeTypeEnum.User:
                    request.UserIds = request.Assignees.Select(a => a.AssigneeId).ToList();
                    break;
                case PolicyAssigneeTypeEnum.Team:
                    request.TeamIds = request.Assignees.Select(a => a.AssigneeId).ToList();
                    break;
                case PolicyAssigneeTypeEnum.Department:
                    request.DepartmentIds = request.Assignees.Select(a => a.AssigneeId).ToList();
                    break;
            }

            // 3. Usuario activo
            var user = await GetActiveUserAsync();
            if (user == null)
                return ApiResult.ResponseUnauthorized("No active user session.");

            // 4. Policy principal
            var existing = await _context.Policies
                .FirstOrDefaultAsync(p => p.Id == request.PolicyId);

            // A missing policy returns before any delete, so its existing assignments stay
            // untouched.
            if (existing == null)
                return ApiResult.ResponseNotFound("Policy not found.");

            // 5. Preparar colecciones en memoria
            var policyUsers = new List<PolicyUser>();
            var policyTeams = new List<PolicyTeam>();
            var policyDepartments = new List<PolicyDepartment>();

            // 6. Limpiar asignaciones previas
            await _context.PolicyUsers
                .Where(x => x.PolicyId == request.PolicyId)
                .ExecuteDeleteAsync();

            // Each ExecuteDeleteAsync runs at once as its own statement, outside SaveChanges, so
            // the old rows are gone before any new row is added.
            await _context.PolicyTeams
                .Where(x => x.PolicyId == request.PolicyId)
                .ExecuteDeleteAsync();

            await _context.PolicyDepartments
                .Where(x => x.PolicyId == request.PolicyId)
                .ExecuteDeleteAsync();

            // 7. Asignaciones por USUARIOS
            if (request.UserIds?.Any() == true)
            {
                // Direct user assignments link to neither a team nor a department row. An id
                // listed twice gives two rows.
                foreach (var userId in request.UserIds)
                {
                    policyUsers.Add(new PolicyUser
                    {
                        Status = PolicyStatus.PendingReview,
                        UserId = userId,
                        PolicyId = request.PolicyId,
                        CreatedById = user.Id
                    });
                }
            }

            // 8. Asignaciones por EQUIPOS
            var teams = _context.Teams
                .Where(x => request.TeamIds.Contains(x.Id))
                .ToList();

            // Only ids that match an existing team produce rows; unknown ids are skipped without
            // an error.
            if (request.TeamIds?.Any() == true && teams.Any())
            {
                foreach (var team in teams)
                {
                    policyTeams.Add(new PolicyTeam
                    {
                        Status = PolicyStatus.PendingReview,
                        TeamId = team.Id,
                        PolicyId = request.PolicyId,
                        CreatedById = user.Id
                    });
                }

                // Guardar PolicyTeams antes de expandir a PolicyUser
                _context.PolicyTeams.AddRange(policyTeams);
                // This save gives the new PolicyTeam rows their database ids, which the expanded
                // user rows need for PolicyTeamId.
                await _context.SaveChangesAsync();

                // Obtener con Include/ThenInclude
                policyTeams = await _context.PolicyTeams
                    .Include(x => x.Team)
                        .ThenInclude(x => x.TeamUsers)
                    .Where(x => x.PolicyId == request.PolicyId)
                    .ToListAsync();

                // The reload returns every team row of the policy, which after the deletes are
                // only the ones just added. Each member gives one user row, so a user who belongs
                // to two assigned teams gets two rows.
                foreach (var pt in policyTeams)
                {
                    foreach (var tu in pt.Team.TeamUsers)
                    {
                        policyUsers.Add(new PolicyUser
                        {
                            Status = PolicyStatus.PendingReview,
                            UserId = tu.UserId,
                            PolicyId = request.PolicyId,
                            CreatedById = user.Id,
                            PolicyTeamId = pt.Id
                        });
                    }
                }
            }

            // 9. Asignaciones por DEPARTAMENTOS
            var departments = _context.Departments
                .Where(x => request.DepartmentIds.Contains(x.Id))
                .ToList();

            // As with teams, department ids that match no department are skipped.
            if (request.DepartmentIds?.Any() == true && departments.Any())
            {
                foreach (var department in departments)
                {
                    policyDepartments.Add(new PolicyDepartment
                    {
                        Status = PolicyStatus.PendingReview,
                        DepartmentId = department.Id,
                        PolicyId = request.PolicyId,
                        CreatedById = user.Id
                    });
                }

                // Guardar PolicyDepartments antes de expandir a PolicyUser
                _context.PolicyDepartments.AddRange(policyDepartments);
                // This save gives the PolicyDepartment rows ids to use as PolicyDepartmentId on
                // the expanded user rows.
                await _context.SaveChangesAsync();

                // Obtener con Includes completos
                policyDepartments = await _context.PolicyDepartments
                    .Include(x => x.Department)
                        .ThenInclude(x => x.DepartmentTeams)
                            .ThenInclude(x => x.Team)
                                .ThenInclude(x => x.TeamUsers)
                    .Where(x => x.PolicyId == request.PolicyId)
                    .ToListAsync();

                // Expansion goes from department to its teams to their members. For example, a
                // department with teams of 3 and 4 members gives 7 user rows, and a user in both
                // teams appears twice.
                foreach (var pd in policyDepartments)
                {
                    foreach (var dt in pd.Department.DepartmentTeams)
                    {
                        foreach (var tu in dt.Team.TeamUsers)
                        {
                            policyUsers.Add(new PolicyUser
                            {
                                Status = PolicyStatus.PendingReview,
                                UserId = tu.UserId,
                                PolicyId = request.PolicyId,
                                CreatedById = user.Id,
                                PolicyDepartmentId = pd.Id
                            });
                        }
                    }
                }
            }
            int result = 0;

            // The policy's assignee type is recorded only when at least one user row was produced.
            // Otherwise it is reset to the enum's default value.
            if (policyUsers.Any())
            {
                existing.AssigneeType = request.AssigneeType;
                _context.Policies.Update(existing);

                // 10. Guardar entidades
                await _context.PolicyUsers.AddRangeAsync(policyUsers);
                // The count covers only this save: the policy update and the user rows. Team and
                // department rows were saved and counted earlier.
                result = await _context.SaveChangesAsync();
            }
            else
            {
                existing.AssigneeType = default(PolicyAssigneeTypeEnum);
                _context.Policies.Update(existing);
                result = await _context.SaveChangesAsync();
            }
            if (result == 0)
                return ApiResult.ResponseNotModified($"Policy not assigned to {(request.AssigneeType == PolicyAssigneeTypeEnum.User ? "User" : request.AssigneeType == PolicyAssigneeTypeEnum.Team ? "Team" : request.AssigneeType == PolicyAssigneeTypeEnum.Department ? "Department" : "User")}");

            return ApiResult.ResponseSuccess($"Policy assigned to {(request.AssigneeType == PolicyAssigneeTypeEnum.User ? "User" : request.AssigneeType == PolicyAssigneeTypeEnum.Team ? "Team" : request.AssigneeType == PolicyAssigneeTypeEnum.Department ? "Department" : "User")} successfully.");


        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
            // The inner exception's message is preferred because EF Core wraps database errors,
            // and that text goes back to the caller.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Marks the given users' rows for one policy as reviewed and rolls the status up to their team
    /// and department rows.
    /// </summary>
    public async Task<ApiResult> UpdatePolicyUserAsync(UpdatePolicyUserRequest request)
    {
        try
        {
            await request.ValidateAsync();
            if (!request.IsValid)
            {
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
            }


            var user = await GetActiveUserAsync();
            if (user == null)
            {
                return ApiResult.ResponseUnauthorized("No active user session.");
            }

            // A user can have several rows for the same policy, one direct and one per team or
            // department link, and all of them are updated. No match gives an empty list.
            var existingPolicyUser = await _context.PolicyUsers.Where(p => p.PolicyId == request.PolicyId && request.UserIdList.Contains(p.UserId)).ToListAsync();
            if (existingPolicyUser == null)
            {
                return ApiResult.ResponseNotFound("Policy user not found.");
            }
            foreach (var policyUser in existingPolicyUser)
            {

                // Every matched row takes the same ReviewedAt value from the request.
                policyUser.ReviewedAt = request.ReviewedAt;
                policyUser.Status = PolicyStatus.Reviewed;

                if (policyUser.PolicyTeamId != null)
                {
                    // Users in the request list are excluded because they are being reviewed in
                    // this call but are not saved yet. For example, in a team of 3 where 2 members
                    // have already reviewed, a request for the third finds no pending member, so
                    // the team row becomes Reviewed.
                    var existingTeamsUser = await _context.PolicyUsers.Where(p => p.PolicyTeamId == policyUser.PolicyTeamId && !request.UserIdList.Contains(p.UserId) && p.Status == PolicyStatus.PendingReview).ToListAsync();
                    if (existingTeamsUser != null && !existingTeamsUser.Any())
                    {
                        // When several requested users share a team row, the same row is looked up
                        // and updated once for each of them.
                        var team = await _context.PolicyTeams.FirstOrDefaultAsync(p => p.Id == policyUser.PolicyTeamId);
                        team.Status = PolicyStatus.Reviewed;
                        _context.PolicyTeams.Update(team);
                    }
                }
                if (policyUser.PolicyDepartmentId != null)
                {
                    // Same roll-up as for teams, counted per department row. Pending members
                    // reached through any team of the department keep it pending.
                    var existingDepartmentsUser = await _context.PolicyUsers.Where(p => p.PolicyDepartmentId == policyUser.PolicyDepartmentId && !request.UserIdList.Contains(p.UserId) && p.Status == PolicyStatus.PendingReview).ToListAsync();
                    if (existingDepartmentsUser != null && !existingDepartmentsUser.Any())
                    {
                        var department = await _context.PolicyDepartments.FirstOrDefaultAsync(p => p.Id == policyUser.PolicyDepartmentId);
                        department.Status = PolicyStatus.Reviewed;
                        _context.PolicyDepartments.Update(department);
                    }
                }


            }

            // All changes to user, team and department rows go to the database in this one save.
            _context.PolicyUsers.UpdateRange(existingPolicyUser);
            var saveChanges = await _context.SaveChangesAsync();
            // Zero saved rows, which includes the case where no row matched, is reported as not
            // modified.
            if (saveChanges == 0)
            {
                return ApiResult.ResponseNotModified("Policy user not update.");
            }

            return ApiResult.ResponseSuccess("Policy user updated. successfully.");

        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

}
