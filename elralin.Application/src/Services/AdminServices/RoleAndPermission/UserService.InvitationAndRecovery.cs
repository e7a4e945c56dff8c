/*
 * Activates invited accounts, restores soft-deleted users and lists active users, all through the
 * shared EF Core context. Activation takes a stored invitation token, marks its user Active with
 * the new password, revokes the token and raises events for that user's assigned trainings.
 * Recovery and listing both resolve the caller from the current-user extractor, then a parent id,
 * and only touch users whose ParentId equals it. Every method converts an uncaught exception into
 * a server-error result, preferring the inner exception's message.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces.AdminInterfaces.RoleAndPermission;
using elralin.Application.Requests.RoleAndPermissionRequests;
using elralin.Application.Responses.RoleAndPermissionResponse;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.PermissionAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Entities.UserAggregate.Events.LoginEvents;
using elralin.Domain.Entities.UserAggregate.Events.RegisterAccountEvents;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.User;
using elralin.Shared.Result;

namespace elralin.Application.Services.AdminServices.RoleAndPermission;

public partial class UserService : IUserService, IAppService
{
    public async Task<ApiResult> AcceptInvitationAsync(AcceptInvitationRequest request)
    {
        try
        {
            await request.ValidateAsync();
            if (!request.IsValid)
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

            // The raw token string must equal a stored token's Access value and be of Invitation
            // type, so other token kinds are rejected here.
            var isTokenExist = await _context.Tokens
                .FirstOrDefaultAsync(t => t.Access == request.Token && t.TokenType == TokenTypeEnum.Invitation);
            if (isTokenExist == null)
                return ApiResult.ResponseUnauthorized("The provided refresh token is either invalid or expired.");

            // Finding the record is not enough; the record itself must still pass IsValid against
            // the date service before it is used.
            if (!isTokenExist.IsValid(_dateTimeService))
                return ApiResult.ResponseUnauthorized("The provided refresh token is either invalid or expired.");

            var jwtToken = new JwtSecurityTokenHandler().ReadJwtToken(request.Token);
            // The email comes from the token's "email" claim; if the claim is absent First throws
            // and the outer catch returns a server error instead of unauthorized.
            var userEmail = jwtToken.Claims.First(c => c.Type == "email").Value;

            var userExtracted = await _context.Users
                .Include(u => u.Tokens.OrderByDescending(t => t.ExpiresAt))
                .FirstOrDefaultAsync(u => u.Email.Address == userEmail);
            if (userExtracted == null)
                return ApiResult.ResponseUnauthorized("The provided refresh token is either invalid or expired.");
            // An already active account gets a conflict and its token is left unrevoked.
            if (userExtracted.Status == UserStatus.Active)
                return ApiResult.ResponseConflict("Your account has already been verified.");

            // Status, password hash, the AccountVerified event, token revocation and UpdatedAt are
            // all pending changes written by the single save below.
            userExtracted.Status = UserStatus.Active;
            userExtracted.HashedPassword = _hashService.Hash(request.NewPassword);
            userExtracted.AddDomainEvent(new AccountVerified(userExtracted));

            isTokenExist.Revoke(DateTime.UtcNow);
            userExtracted.UpdatedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync();

            // Trainings are loaded only after activation is saved, with their user, assigner and
            // training included for the AssignedTrainingToUser events.
            var assignedTrainings = await _context.AssignedTrainings
                .Include(at => at.AssignedTo)
                .Include(at => at.AssignedBy)
                .Include(at => at.Training)
                .Where(at => at.AssignedToId == userExtracted.Id)
                .ToListAsync();

            foreach (var assignedTraining in assignedTrainings)
                assignedTraining.AddDomainEvent(new AssignedTrainingToUser(assignedTraining));
            
            // A second save runs only when at least one training received an event.
            if (assignedTrainings.Any())
                await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess("Your account has been activated successfully!");
        }
        catch (Exception ex)
        {
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    // Recover User
    public async Task<ApiResult> RecoverUserAsync(Guid userId)
    {
        try
        {
            // The caller must exist as a stored user; otherwise recovery is refused as
            // unauthorized.
            var userInfo = _currentUser.GetCurrentUser();
            var checkUser =
                await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            if (checkUser == null)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            // The parent id limits recovery to users sharing the caller's parent.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // Matching both Id and ParentId means a user under another parent gives not found, the
            // same as a missing user.
            var userToBeRecovered = _context.Users?
                .FirstOrDefault(query => query.Id == userId && query.ParentId == parentId);
            if (userToBeRecovered == null)
                return ApiResult.ResponseNotFound("No user found on the server!");

            // Only IsDeleted is cleared; Status and other fields keep their values.
            userToBeRecovered.IsDeleted = false;
            await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess(
                $"You have successfully recovered the user '{userToBeRecovered.FirstName}'");
        }
        catch (Exception ex)
        {
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    // Get All Users simple
    public async Task<ApiResult<ICollection<UserListSimpleResponse>>> GetAllUsersSimpleAsync()
    {
        try
        {
            IQueryable<User> usersQuery;
            // Any failure while resolving the caller or parent id is reported as unauthorized
            // rather than falling through to the server-error handler.
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                if (await _context.Users
                    .FirstOrDefaultAsync(query => query.Id == userInfo.Id) != null)
                {
                    var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                    // Only Active users under the same parent are listed, so pending or inactive
                    // accounts are left out.
                    usersQuery = _context.Users
                        .Where(query => query.ParentId == parentId &&
                                        query.Status == UserStatus.Active).AsQueryable();
                }
                else
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
            }
            catch
            {
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

            // The list is read-only, so entities are loaded without change tracking.
            var users = await usersQuery.AsNoTracking().ToListAsync();

            // An empty result is returned as not found rather than as a successful empty
            // collection.
            if (users.Count == 0)
                return ApiResult.ResponseNotFound("No users found on the server!");
            return ApiResult.ResponseSuccess(_mapper.Map<ICollection<UserListSimpleResponse>>(users));
        }
        catch (Exception ex)
        {
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
