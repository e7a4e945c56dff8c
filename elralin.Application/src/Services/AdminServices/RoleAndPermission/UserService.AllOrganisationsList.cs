/*
 * Returns the active users with their roles, optionally narrowed to holders of one of three
 * compliance-related role names, as a list of detail responses. The caller must match a row in
 * Users, or an unauthorized result comes back before any listing query runs. The query eagerly
 * loads each user's roles, keeps only status 1, applies the optional role filter and is then
 * loaded and mapped in memory. Any exception becomes a server-error result that carries the
 * innermost-available message.
 */
using System.Linq;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces.AdminInterfaces.ManageTenant;
using elralin.Infrastructure.Interfaces;
using elralin.Application.Requests.RoleAndPermission;
using elralin.Application.Responses.RoleAndPermissionResponse;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.DTOs.Catalog;
using elralin.Shared.Paginations;
using elralin.Shared.Result;
using Microsoft.AspNetCore.Http;
using MediatR;
using System;
using elralin.Application.EmailSenderService;
using elralin.Application.Interfaces.AdminInterfaces.RoleAndPermission;
using elralin.Domain.Entities.PermissionAggregate;
using elralin.Infrastructure.Contexts;
using elralin.Infrastructure.FileStorageService;
using System.Collections.Generic;
using System.Threading.Tasks;
using elralin.Domain.ValueObject;

namespace elralin.Application.Services.AdminServices.RoleAndPermission
{
    public partial class UserService : IUserService, IAppService
    {
public async Task<ApiResult<ICollection<UserDetailResponse>>> GetAllUsers(bool getOnlyComplianceUsers)
{
    try
    {
        // Get the current user
        var userInfo = _currentUser.GetCurrentUser();
        
        // First verify if the current user exists using Users collection
        var currentUserExists = await _context.Users
            .Where(query => query.Id == userInfo.Id)
            .FirstOrDefaultAsync();
            
        // A session whose user id has no row in Users is rejected here, so a deleted account
        // cannot list users.
        if (currentUserExists == null)
        {
            return (ApiResult<ICollection<UserDetailResponse>>)ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
        }
            
        // Build the base query for users with their roles
        var query = _context.Users
            .Include(query => query.UserRoles)
            .ThenInclude(userRole => userRole.Role)
            .Where(x => (int)x.Status == 1)
            .AsQueryable();
            
        // Apply role filter if needed
        if (getOnlyComplianceUsers)
        {
            // Matching is by exact role name, so a role renamed in the database no longer counts
            // as a compliance role.
            var complianceRoles = new List<string>
            {
                "Compliance Officer",
                "Privacy Officer",
                "Security Officer"
            };
            
            // A user holding any one of these roles passes once, even with several matches. The
            // Include is not filtered, so the response still lists all of that user's roles, not
            // only the compliance ones.
            query = query.Where(u => u.UserRoles.Any(ur => complianceRoles.Contains(ur.Role.Name)));
        }
        
        // With no matching users, this gives an empty list, and the method returns success with an
        // empty collection.
        var userDetailResponses = await query.ToListAsync();

        // if the result is null return not found
        if (userDetailResponses == null)
        {
            return (ApiResult<ICollection<UserDetailResponse>>)ApiResult.ResponseNotFound("No user found on the server!");
        }

        var userDetails = new List<UserDetailResponse>();

        foreach (var user in userDetailResponses)
        {
            // Only the email's Address is exposed. Roles come from the eagerly loaded UserRoles,
            // one entry per assignment.
            var response = new UserDetailResponse
            {
                FirstName = user.FirstName,
                LastName = user.LastName,
                Designation = user.Designation,
                Email = user.Email.Address,
                Id = user.Id,
                Is2FaEnabled = user.Is2FaEnabled,
                Roles = user.UserRoles.Select(userRole => new RoleResponse
                {
                    Id = userRole.Role.Id,
                    Name = userRole.Role.Name,
                }).ToList()
            };

            userDetails.Add(response);
        }

        // if the result is successful return the list view(user is successfully fetched from db)
        return ApiResult<ICollection<UserDetailResponse>>.ResponseSuccess(userDetails);
    }
    catch (Exception e)
    {
        // The inner exception's message is preferred because wrapper exceptions often carry only a
        // generic message. The outer message is used when there is none.
        var exception = e.InnerException?.Message ?? e.Message;
        return (ApiResult<ICollection<UserDetailResponse>>)ApiResult.ResponseServerError(exception);
    }
}
}
}
