/*
 * Reads, sets and clears the current user's authenticator-app two-factor settings stored on the
 * user record. Every method looks up the caller through ICurrentUserProvider, loads the matching
 * row from DatabaseContext.Users, and returns an unauthorized result when there is none. Any
 * exception becomes a server-error result. Setting stores the supplied token as the key and turns
 * two-factor on. Clearing nulls the key and turns two-factor off, which makes key retrieval answer
 * with a conflict afterwards.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Result;

namespace elralin.Application.Services
{
    public class GoogleAuthenticatorService : IAuthenticatorInterface, IAppService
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


        public GoogleAuthenticatorService(
            IDateTimeService dateTimeService,
            IHashService hashService,
            ITokenClaimsService tokenClaimsService,
            ICurrentUserProvider currentUser,
            DatabaseContext context,
            IConfiguration configuration,
            IFileStorageService fileStorage,
            IMapper mapper,
            IMediaAttachmentUploadService media
)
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
        }


        /// <summary>
        /// Returns the stored key and user id only while IsTwoFactorEnabled is true. A user who
        /// never added an authenticator, or who removed it, gets a conflict result instead.
        /// </summary>
        public async Task<ApiResult<AuthenticatorTokenResponse>> GetAuthenticatorKeyAsync()
        {
            try
            {
                CurrentUser userInfo = _currentUser.GetCurrentUser();

                // FirstOrDefaultAsync yields null when no user row has the session's id, and the
                // check below turns that into an unauthorized result.
                var user = await _context.Users.
                        Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                if (!user.IsTwoFactorEnabled)
                {
                    return ApiResult.ResponseConflict("Two-factor authentication is not set up for your account. Please configure an authenticator app to continue.");
                }

                return ApiResult.ResponseSuccess(new AuthenticatorTokenResponse()
                {
                    AuthenticatorKey = user.AuthenticatorKey,
                    Id = user.Id

                });

            }
            catch (Exception ex)
            {
                // The inner exception's message is used when there is one, for example the
                // database error wrapped by an EF Core DbUpdateException; otherwise the outer
                // message is returned.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }

        }

        /// <summary>
        /// Stores request.Token as the authenticator key without checking it here, overwriting any
        /// earlier key. It then marks the user as using a Google authenticator with two-factor
        /// enabled.
        /// </summary>
        public async Task<ApiResult> AddAuthenticatorAsync(CreateAuthTokenRequest request)
        {
            try
            {
                CurrentUser userInfo = _currentUser.GetCurrentUser();

                var user = await _context.Users.
                        Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                user.AuthenticatorKey = request.Token;
                user.AuthenticatorType = AuthenticatorTypeEnum.Google;
                user.IsTwoFactorEnabled = true;

                // All three changes are written in one SaveChangesAsync call. If that call throws,
                // the catch below reports a server error instead of the success message.
                await _context.SaveChangesAsync();
                return ApiResult.ResponseSuccess("Congrats! You have successfully added the authenticator.");

            }
            catch (Exception ex)
            {
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }

        }
        /// <summary>
        /// Clears the key and disables two-factor even when none was set up, so it succeeds for any
        /// user that is found. AuthenticatorType is left as Google.
        /// </summary>
        public async Task<ApiResult> RemoveAuthenticatorAsync()
        {
            try
            {
                CurrentUser userInfo = _currentUser.GetCurrentUser();

                var user = await _context.Users.
                        Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                user.AuthenticatorKey = null;
                user.AuthenticatorType = AuthenticatorTypeEnum.Google;
                user.IsTwoFactorEnabled = false;

                await _context.SaveChangesAsync();

                return ApiResult.ResponseSuccess("Congrats! You have successfully removed the authenticator.");

            }
            catch (Exception ex)
            {
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }

        }

    }
}
