/*
 * Lists the policies owned by the current user's parent account, with creation times formatted for
 * the user and stored file names swapped for temporary links. GetAllAsync drives the flow: it
 * looks up the signed-in user, resolves the parent id, and loads the policies with their
 * signatures, category, type, document and creator. It then maps them to responses and passes the
 * same response objects to SetPolicyCreatedAtFormatted and SetFilesPaths. Both helpers change
 * those objects in place. Any exception is logged and returned as a server-error result instead of
 * being thrown.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Processing;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;

using Microsoft.Extensions.Logging;
using System.Net.NetworkInformation;

namespace elralin.Application.Services.ComplianceServices
{
    public partial class PolicyService : IPolicyService, IAppService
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
        private readonly IJWTService _jwtToken;
        private readonly ITimezoneHelper _timezoneHelper;
        private readonly IExtractParentService _extractParent;
        private readonly ILogger<PolicyService> _logger;

        public PolicyService(
            IDateTimeService dateTimeService,
            IHashService hashService,
            ITokenClaimsService tokenClaimsService,
            ICurrentUserProvider currentUser,
            DatabaseContext context,
            IConfiguration configuration,
            IFileStorageService fileStorage,
            IMapper mapper,
            IMediaAttachmentUploadService media,
            IJWTService jwtToken,
            ITimezoneHelper timezoneHelper,
            IExtractParentService extractParent,
    ILogger<PolicyService> logger)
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
            _jwtToken = jwtToken;
            _timezoneHelper = timezoneHelper;
            _extractParent = extractParent;
            _logger = logger;
        }

        /// <summary>
        /// Matches only on the id from the current-user provider and yields null when no Users row
        /// has it, which GetAllAsync reports as unauthorized.
        /// </summary>
        private async Task<elralin.Domain.Entities.UserAggregate.User?> GetActiveUserAsync()
        {
            var userInfo = _currentUser.GetCurrentUser();

            return await _context.Users
                .FirstOrDefaultAsync(u => u.Id == userInfo.Id);
        }




        public async Task<ApiResult<ICollection<PolicyResponse>>> GetAllAsync()
        {
            try
            {
                var user = await GetActiveUserAsync();
                if (user == null)
                {
                    return ApiResult<ICollection<PolicyResponse>>
                        .ResponseUnauthorized("No active user session.");
                }
                // The query below compares Policy.UserId with this value, not with user.Id, so the
                // listed policies depend on what GetParentIdAsync returns for this user.
                var parentId = await _extractParent.GetParentIdAsync(user.Id);
                // ComplianceSignature is included twice so that both its provider and sender
                // signatures load. AsSplitQuery makes EF Core send a separate SQL query for each
                // include instead of one wide join that would repeat policy rows.
                var list = await _context.Policies
        .Include(p => p.ComplianceSignature)
            .ThenInclude(s => s.ProviderSignature)
        .Include(p => p.ComplianceSignature)
            .ThenInclude(s => s.SenderSignature)
        .Include(p => p.PolicyCategory)
        .Include(p => p.PolicyType)
        .Include(p => p.ComplianceDocument)
        .Include(p => p.CreatedBy)
        .AsSplitQuery()
    .Where(p => p.UserId == parentId)
    .ToListAsync();
                // An empty result is returned as not-found rather than as a successful empty list.
                if (!list.Any())
                {
                    return ApiResult<ICollection<PolicyResponse>>
                        .ResponseNotFound("No policies found.");
                }

               
                var response = _mapper.Map<ICollection<PolicyResponse>>(list);
                // These JWT values may be null; SetPolicyCreatedAtFormatted falls back to defaults
                // for each one that is missing.
                var timezone = _jwtToken.ExtractTimezone();
                var dateFormat = _jwtToken.ExtractDateFormat() ;
                var timeFormat = _jwtToken.ExtractTimeFormat();

                SetPolicyCreatedAtFormatted(response, timezone, dateFormat, timeFormat);
                // ToList copies only the references, so the links written by SetFilesPaths show up
                // in the response that is returned.
                await SetFilesPaths(response.ToList());

                return ApiResult<ICollection<PolicyResponse>>.ResponseSuccess(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
                // Prefers the inner exception's message when one exists, for example the database
                // error wrapped by an EF Core update exception.
                return ApiResult<ICollection<PolicyResponse>>
                    .ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Writes three display strings on each item: date and time together, date alone, and time
        /// alone, all from the same local value.
        /// </summary>
        private void SetPolicyCreatedAtFormatted(IEnumerable<PolicyResponse> items, string? userTimezone, string? userDateFormat, string? userTimeFormat)
        {
            // Each default applies on its own, so a token with only a date format still gets the
            // default timezone and time format.
            var timezone = userTimezone ?? "America/Los_Angeles";
            var dateFormat = userDateFormat ?? "MM/dd/yyyy";
            var timeFormat = userTimeFormat ?? "hh:mm tt";
            foreach (var item in items)
            {
                var utcDateTime = item.CreatedAt;
                // Only values marked Utc are converted; Local or Unspecified values are formatted
                // unchanged, with no timezone shift.
                var localDateTime =
    utcDateTime.Kind == DateTimeKind.Utc
        ? _timezoneHelper.ConvertToLocalTime(utcDateTime, timezone)
        : utcDateTime;
                // With the defaults, a local time of 14:05 gives "hh:mm tt" as "02:05 PM", placed
                // after the date with one space. ToString uses the current culture's AM/PM
                // designators.
                item.CreatedAtFormatted = localDateTime.ToString(dateFormat + " " + timeFormat);
                item.CreatedAtDate = localDateTime.ToString(dateFormat);
                item.CreatedAtTime = localDateTime.ToString(timeFormat);

            }


        }

        /// <summary>
        /// Handles three file-name fields per policy one after another, so a policy can need up to
        /// three storage calls.
        /// </summary>
        private async Task SetFilesPaths(List<PolicyResponse> response)
        {
            foreach (var item in response)
            {
                if (!string.IsNullOrEmpty(item.ProviderSignatureFileName))
                {
                    // The link expires after 30 minutes. On any status other than 200, the field
                    // keeps the raw stored file name.
                    var fileResult = await _fileStorage.GetFileUrlAsync(item.ProviderSignatureFileName, timeOutInMinutes: 30);
                    if (fileResult.Status == 200)
                    {
                        item.ProviderSignatureFileName = fileResult.Location;
                    }
                }
                if (!string.IsNullOrEmpty(item.SenderSignatureFileName))
                {
                    var fileResult = await _fileStorage.GetFileUrlAsync(item.SenderSignatureFileName, timeOutInMinutes: 30);
                    if (fileResult.Status == 200)
                    {
                        item.SenderSignatureFileName = fileResult.Location;
                    }
                }
                if (!string.IsNullOrEmpty(item.UploadedPolicyFileName))
                {
                    var fileResult = await _fileStorage.GetFileUrlAsync(item.UploadedPolicyFileName, timeOutInMinutes: 30);
                    if (fileResult.Status == 200)
                    {
                        item.UploadedPolicyFileName = fileResult.Location;
                    }
                }
            }
        }


    }
}
