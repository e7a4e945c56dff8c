/*
 * Runs the OTP flows for the signed-in user, whose id comes from the current-user provider and
 * must match a row in Users, or the call returns Unauthorized. SendOtpAsync has IOtpCodeService
 * create and store a code, then attaches an OtpSent event carrying the user's email.
 * VerifyOtpAsync passes the submitted code to the same service's VerifyAsync and, for two-factor
 * codes only, stamps LastMfaVerifiedAt. MarkMfaVerifiedAsync sets that stamp with no code check.
 * Each method turns any exception into a logged server-error ApiResult instead of throwing.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests.Common;
using elralin.Domain.Entities.Common;
using elralin.Domain.Entities.Common.Events;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Result;
using AutoMapper;

namespace elralin.Application.Services.common;

public class OtpManagerService(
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
    IExtractParentService extractParent,
    ILogger<OtpManagerService> logger
) : IOtpManagerService, IAppService
{
    private readonly IDateTimeService _dateTimeService = dateTimeService;
    private readonly IHashService _hashService = hashService;
    private readonly ITokenClaimsService _tokenClaimsService = tokenClaimsService;
    private readonly ICurrentUserProvider _currentUser = currentUser;
    private readonly DatabaseContext _context = context;
    private readonly IConfiguration _configuration = configuration;
    private readonly IFileStorageService _fileStorage = fileStorage;
    private readonly IMapper _mapper = mapper;
    private readonly IMediaAttachmentUploadService _media = media;
    private readonly IOtpCodeService _optCode = optCode;
    private readonly IExtractParentService _extractParent = extractParent;
    private readonly ILogger<OtpManagerService> _logger = logger;

    public async Task<ApiResult> SendOtpAsync(SendOtpRequest request)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

            var user = await _context.Users
            .Where(query => query.Id == userInfo.Id)
            .FirstOrDefaultAsync();

            if (user is null)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // Two-factor codes expire after one minute and every other OTP type after five, so a
            // TwoFactorAuth code issued at 10:00:00 UTC stops verifying after 10:01:00.
            var time = request.OtpType == OtpType.TwoFactorAuth ? TimeSpan.FromMinutes(1) : TimeSpan.FromMinutes(5);

            // GenerateAsync has already saved the new code by the time it returns, so the event
            // and timestamp below are applied to a stored row.
            var otp = await _optCode.GenerateAsync(userInfo.Id, request.TargetType, request.OtpType, time);

            // The event carries the user's email address, which is where the success message says
            // the code was sent.
            otp.AddDomainEvent(new OtpSent(otp, user.Email.Address));

            // The row was already saved before the event was attached, so UpdatedAt is changed and
            // the context is saved a second time.
            otp.UpdatedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess("An OTP code has been sent to your email address");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in OtpManagerService: {Message}", ex.Message);
            // The caller gets the inner exception's message when there is one, otherwise the outer
            // message.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<ApiResult> VerifyOtpAsync(VerifyOtpRequest request)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

            var user = await _context.Users
                .Where(query => query.Id == userInfo.Id)
                .FirstOrDefaultAsync();

            if (user is null)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // VerifyAsync takes the newest unused code matching the user, target, type and value,
            // and it marks that code used on success, so sending the same code again fails.
            var verified = await _optCode.VerifyAsync(userInfo.Id, request.TargetType, request.OtpType, request.OtpCode);

            // An unknown, expired or already-used code all get this same bad-request reply.
            if (!verified)
                return ApiResult.ResponseBadRequest("The provided OTP code is invalid!");

            // ✅ Only update MFA timestamp if verification is for MFA/login
            if (request.OtpType == OtpType.TwoFactorAuth)
            {
                user.LastMfaVerifiedAt = _dateTimeService.Now;
                await _context.SaveChangesAsync();
            }

            return ApiResult.ResponseAccepted("OTP code has been verified successfully!");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in OtpManagerService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Records MFA as verified for the current user without checking any code, so it depends on the
    /// caller having done that check.
    /// </summary>
    public async Task<ApiResult> MarkMfaVerifiedAsync()
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var user = await _context.Users.Where(u => u.Id == userInfo.Id).FirstOrDefaultAsync();
            if (user is null)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            user.LastMfaVerifiedAt = _dateTimeService.Now;
            await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess("MFA verification timestamp updated successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in OtpManagerService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
