/*
 * Reads, sets and clears a user's authenticator key and two-factor flag through the database
 * context. Each public method loads the target user by the id string in the request. It then
 * checks, through IsSameOrganizationAsync, that the signed-in user shares the target's
 * organization root before reading or writing. A user outside that organization gets the same
 * not-found result as a missing one. Any exception, including a malformed id that Guid.Parse
 * rejects, is logged and returned as a server error carrying the inner exception's message when
 * there is one, else the outer message.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace elralin.Application.Services
{
    public class AuthenticatorService : IMfaAuthenticatorInterface, IAppService
    {
        private readonly DatabaseContext _context;
        private readonly ILogger<AuthenticatorService> _logger;
        private readonly ICurrentUserProvider _currentUser;

        public AuthenticatorService(DatabaseContext context, ILogger<AuthenticatorService> logger, ICurrentUserProvider currentUser)
        {
            _context = context;
            _logger = logger;
            _currentUser = currentUser;
        }

        public async Task<ApiResult<MfaAuthenticatorTokenResponse>> GetAuthenticatorKeyAsync(ProfileUserIdRequest request)
        {
            try
            {
                // Guid.Parse throws on a malformed id, so the catch below turns bad input into a
                // server error rather than a not-found result.
                var user = await _context.Users
                    .Where(x => x.Id.Equals(Guid.Parse(request.userId)))
                    .FirstOrDefaultAsync();
                if (user is null || !await IsSameOrganizationAsync(user))
                {
                    return ApiResult<MfaAuthenticatorTokenResponse>.ResponseNotFound("User not found");
                }

                // The response starts with only the id and the flag. The key is added only when
                // two-factor is enabled, so a user without it gets the key field left unset along
                // with an explanatory message.
                var result = new MfaAuthenticatorTokenResponse()
                {
                    Id = user.Id.ToString(),
                    IsTwoFactorEnabled = user.IsTwoFactorEnabled
                };

                if (!user.IsTwoFactorEnabled)
                {
                    return ApiResult<MfaAuthenticatorTokenResponse>.ResponseSuccess(result, "No authenticator is currently set up for your account. Please add one to continue.");
                }
                result.AuthenticatorKey = user.AuthenticatorKey;

                return ApiResult<MfaAuthenticatorTokenResponse>.ResponseSuccess(result, "Authenticator details fetched successfully");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetAuthenticatorKeyAsync: {Message}", ex.Message);
                return ApiResult<MfaAuthenticatorTokenResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
        public async Task<ApiResult> AddAuthenticatorAsync(CreateMfaAuthTokenRequest request)
        {
            try
            {
                var user = await _context.Users
                    .Where(x => x.Id.Equals(Guid.Parse(request.userId)))
                    .FirstOrDefaultAsync();
                if (user is null)
                {
                    return ApiResult.ResponseNotFound("User not found");
                }

                if (!await IsSameOrganizationAsync(user))
                {
                    return ApiResult.ResponseNotFound("User not found");
                }
                
                // The token from the request is stored as the key as given, and the type is always
                // set to Google whatever was there before.
                user.AuthenticatorKey = request.Token;
                user.AuthenticatorType = Shared.Enums.AuthenticatorTypeEnum.Google;
                user.IsTwoFactorEnabled = true;
                // All three field changes on the tracked user are written together by this one
                // SaveChangesAsync call.
                await _context.SaveChangesAsync();


                return ApiResult.ResponseSuccess("Congrats! You have successfully added the authenticator.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AuthenticatorService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        public async Task<ApiResult> RemoveAuthenticatorAsync(ProfileUserIdRequest request)
        {
            try
            {
                var user = await _context.Users
                    .Where(x => x.Id.Equals(Guid.Parse(request.userId)))
                    .FirstOrDefaultAsync();
                if (user is null)
                {
                    return ApiResult.ResponseNotFound("User not found");
                }

                if (!await IsSameOrganizationAsync(user))
                {
                    return ApiResult.ResponseNotFound("User not found");
                }

                // Clearing the key and turning off the flag makes GetAuthenticatorKeyAsync report
                // that no authenticator is set up. The type is reset to Google rather than
                // cleared.
                user.AuthenticatorKey = null;
                user.AuthenticatorType = Shared.Enums.AuthenticatorTypeEnum.Google;
                user.IsTwoFactorEnabled = false;
                await _context.SaveChangesAsync();


                return ApiResult.ResponseSuccess("Congrats! You have successfully removed the authenticator.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AuthenticatorService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when a signed-in user is present with a non-empty id, that user exists
        /// in the database, and both users resolve to the same organization root. A missing current
        /// user, a Guid.Empty id or a requester not found in the database all yield false.
        /// </summary>
        private async Task<bool> IsSameOrganizationAsync(User target)
        {
            var ctx = _currentUser.GetCurrentUser();
            if (ctx == null || ctx.Id == Guid.Empty)
                return false;
            var requestingUser = await _context.Users.FirstOrDefaultAsync(u => u.Id == ctx.Id);
            if (requestingUser == null)
                return false;
            // Each user's root is its ParentId, or its own Id when ParentId is null. Example: the
            // requester has Id A and no parent, and the target has ParentId A, so both roots are A
            // and the check passes. A target with ParentId B fails.
            return (requestingUser.ParentId ?? requestingUser.Id) == (target.ParentId ?? target.Id);
        }
    }
}
