/*
 * Reads and updates the display and watermark settings tied to the signed-in user's account and,
 * after an update, issues a fresh auth token pair. Both methods take the caller from
 * ICurrentUserProvider and check that a matching Users row exists. They then look up the Settings
 * row whose UserId is the id returned by IExtractParentService, so the row read or written can
 * belong to a user other than the caller. Failures come back as an ApiResult, not as an exception:
 * unauthorized when the user row is missing, not found when no settings row exists, and a server
 * error carrying the exception message when anything throws.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Repositories;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Extensions;
using elralin.Shared.Result;
using System.Security.Claims;

namespace elralin.Application.Services
{
    public class SettingService : ISettingService, IAppService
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
        private readonly IOtpCodeService _optCode;
        private readonly IJWTService _jwt;
        private readonly IUserRepository _userRepository;
        private readonly IUnitOfWork uow;
        private readonly IExtractParentService _extractParent;
        private readonly ILogger<SettingService> _logger;

        /// <summary>
        /// All dependencies arrive from the container, and the constructor only stores them for use
        /// by the two methods.
        /// </summary>
        public SettingService(
            IDateTimeService dateTimeService,
            IHashService hashService,
            ITokenClaimsService tokenClaimsService,
            ICurrentUserProvider currentUser,
            DatabaseContext context,
            IConfiguration configuration,
            IFileStorageService fileStorage,
            IMapper mapper,
            IMediaAttachmentUploadService media,
            IOtpCodeService optCode,
            IJWTService jwt,
            IUserRepository userRepository,
            IUnitOfWork uow,
            IExtractParentService extractParent,
            ILogger<SettingService> logger)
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
            _optCode = optCode;
            _jwt = jwt;
            _userRepository = userRepository;
            this.uow = uow;
            _extractParent = extractParent;
            _logger = logger;
        }
        /// <summary>
        /// The session's user id is first checked against Users, then passed to GetParentIdAsync,
        /// and the Settings row with the returned UserId is mapped to ViewSettingResponse.
        /// </summary>
        public async Task<ApiResult<ViewSettingResponse>> ViewSettingAsync()
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();

                var user = await _context.Users
                       .Where(query => query.Id == userInfo.Id)
                       .FirstOrDefaultAsync();

                // A session whose id has no Users row is answered as unauthorized rather than not
                // found, so the client is told to log in again.
                if (user == null)
                {
                    return ApiResult<ViewSettingResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // The settings lookup below keys on this id, not on the caller's own id; which row
                // that selects depends on IExtractParentService.
                Guid parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var setting = await _context.Settings.Where(q => q.UserId == parentId).FirstOrDefaultAsync();

                if (setting == null)
                {
                    return ApiResult<ViewSettingResponse>.ResponseNotFound("No user found!");
                }

                return ApiResult<ViewSettingResponse>.ResponseSuccess(_mapper.Map<ViewSettingResponse>(setting));
            }
            catch (Exception ex)
            {
                //catch and Log error
                _logger.LogError(ex, "Error in SettingService: {Message}", ex.Message);
                // The inner exception's message is preferred, so for a wrapped database error the
                // client sees the underlying provider message instead of the wrapper's.
                var errorMessage = ex.InnerException?.Message ?? ex.Message;
                return ApiResult<ViewSettingResponse>.ResponseServerError(errorMessage);
            }
        }

        /// <summary>
        /// Overwrites the resolved settings row, then builds new claims from the reloaded user and
        /// settings and issues a new access and refresh token for the caller.
        /// </summary>
        public async Task<ApiResult<TokenResponse>> UpdateSettingAsync(UpdateSettingRequest request)
        {
            try
            {
                // Validation runs before any database access, and an invalid request returns bad
                // request with the full list of validation errors.
                await request.ValidateAsync();
                if (!request.IsValid)
                {
                    return ApiResult<TokenResponse>.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }
                var userInfo = _currentUser.GetCurrentUser();

                var user = await _context.Users
                       .Where(query => query.Id == userInfo.Id)
                       .FirstOrDefaultAsync();

                if (user == null)
                {
                    return ApiResult<TokenResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                Guid parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var setting = await _context.Settings.Where(q => q.UserId == parentId).FirstOrDefaultAsync();

                if (setting == null)
                {
                    return ApiResult<TokenResponse>.ResponseNotFound("No setting found!");
                }

                // All six fields take the request values as given, with no partial update, so any
                // field the request leaves at its default overwrites the stored value.
                setting.TimeFormat = request.TimeFormat;
                setting.Timezone = request.Timezone;
                setting.DateFormat = request.DateFormat;
                setting.WaterMarkText = request.WaterMarkText;
                setting.Opacity = request.Opacity;
                setting.FontSize = request.FontSize;

                // Saved here, before any token work, so the settings change stays persisted even
                // if claim generation or the later commit throws and the method returns a server
                // error.
                await _context.SaveChangesAsync();

                // The user is loaded again with Tokens, ordered by ExpiresAt descending, and with
                // its own Setting, so the new token is appended to a tracked collection and claims
                // use fresh data.
                user = await _context.Users.Include(u => u.Tokens.OrderByDescending(t => t.ExpiresAt)).Include(u => u.Setting).FirstOrDefaultAsync(u => u.Id == userInfo.Id);
                Setting? setting1 = null;
                // A user with a ParentId gets the parent's settings row; otherwise the user's own
                // Setting navigation is used.
                if (user.ParentId != null)
                {
                    setting1 = await _context.Settings.Where(q => q.UserId == user.ParentId).FirstOrDefaultAsync();
                }
                else
                {
                    setting1 = user.Setting;
                }

                //Generate Jwt Tokens
                Claim[] claims = _jwt.GenerateClaims(user,setting1);
                // The returned creation and expiry times are stored on the new Token and also
                // echoed back in the response.
                var (accessToken, createdAt, expiresAt) = _tokenClaimsService.GenerateAccessToken(claims, 21600);
                string refreshToken = _tokenClaimsService.GenerateRefreshToken();
                // The pair is recorded as an Auth token, lock status is reset on this path too,
                // and both changes are committed through the unit of work rather than the context.
                user!.AddToken(new Token(accessToken, refreshToken, createdAt, expiresAt, Shared.Enums.TokenTypeEnum.Auth));
                user.ResetLockStatus();
                _userRepository.Update(user);
                await uow.CommitAsync();

                return ApiResult<TokenResponse>.ResponseSuccess(new TokenResponse(accessToken, createdAt, expiresAt, refreshToken), "Settings updated successfully!");
            }
            catch (Exception ex)
            {
                //catch and Log error
                _logger.LogError(ex, "Error in SettingService: {Message}", ex.Message);
                var errorMessage = ex.InnerException?.Message ?? ex.Message;
                return ApiResult<TokenResponse>.ResponseServerError(errorMessage);
            }
        }
    }
}
