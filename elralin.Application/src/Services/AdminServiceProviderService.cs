/*
 * Creates service provider records for an administrative area, giving each one a risk level worked
 * out from its data sensitivity and record exposure. CreateAsync validates the request, confirms
 * the signed-in user exists in the database, and resolves the parent id through the extract-parent
 * service. It then builds the entity, stores it through the shared DatabaseContext and returns an
 * ApiResult. Every dependency arrives by constructor injection and is kept in a read-only field,
 * so all methods of the class share one context and one current-user provider per instance.
 */
using AutoMapper;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Repositories;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Result;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace elralin.Application.Services
{
    public partial class AdminServiceProviderService : IAdminServiceProviderService, IAppService
    {
        /// <summary>
        /// Dependencies set once in the constructor and never reassigned; this part of the class
        /// reads the current user, context, extract-parent service and logger.
        /// </summary>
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
        private readonly IHostEnvironment _env;
        private readonly IPublisher _mediator;
        private readonly IExtractParentService _extractParent;
        private readonly ISystemNotificationService _systemNotificationService;
        private readonly IComplianceDashboardRepository _complianceDashboardRepository;
        private readonly ILogger<AdminServiceProviderService> _logger;

        /// <summary>
        /// Stores each injected service as given, with no null checks, so a missing registration
        /// only shows up when the matching field is first used.
        /// </summary>
        public AdminServiceProviderService(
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
            IHostEnvironment env,
            IPublisher mediator,
            IExtractParentService extractParent,
            ISystemNotificationService systemNotificationService,
            IComplianceDashboardRepository complianceDashboardRepository,
            ILogger<AdminServiceProviderService> logger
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
            _jwtToken = jwtToken;
            _timezoneHelper = timezoneHelper;
            _env = env;
            _mediator = mediator;
            _extractParent = extractParent;
            _systemNotificationService = systemNotificationService;
            _complianceDashboardRepository = complianceDashboardRepository;
            _logger = logger;
        }

        /// <summary>
        /// Calculate service provider risk level based on data sensitivity and potential records exposure.
        /// </summary>
        private ServiceProviderRiskLevelEnum CalculateServiceProviderRiskLevel(
            DataSensitivityEnum dataSensitivity,
            EstimatedRecordsEnum potentialRecordsExposure)
        {
            // Decision matrix
            if (dataSensitivity == DataSensitivityEnum.HighlySensitiveEPHI)
            {
                // Only LessThan500 lowers the result; any other exposure value falls to the else
                // branch, and any sensitivity other than HighlySensitiveEPHI is handled by the
                // outer else.
                if (potentialRecordsExposure == EstimatedRecordsEnum.LessThan500)
                {
                    // Example: highly sensitive ePHI with fewer than 500 records gives Medium.
                    return ServiceProviderRiskLevelEnum.Medium;
                }
                else // MoreThan100
                {
                    // Highly sensitive ePHI with any exposure value besides LessThan500 gives
                    // High.
                    return ServiceProviderRiskLevelEnum.High;
                }
            }
            else // NotSensitive
            {
                // Same exposure test as above, but the lower bound here is Low instead of Medium.
                if (potentialRecordsExposure == EstimatedRecordsEnum.LessThan500)
                {
                    return ServiceProviderRiskLevelEnum.Low;
                }
                else // MoreThan100
                {
                    // Wide exposure gives High whatever the sensitivity, so sensitivity only
                    // matters for small exposure.
                    return ServiceProviderRiskLevelEnum.High;
                }
            }
        }

        /// <summary>
        /// Every outcome comes back as an ApiResult: bad request, unauthorized, success or server
        /// error. No exception escapes this method.
        /// </summary>
        public async Task<ApiResult> CreateAsync(
            CreateServiceProviderRequest request)
        {
            try
            {
                // Validation must run before IsValid and ValidationResult are read, because both
                // are filled in by this call.
                await request.ValidateAsync();
                if (!request.IsValid)
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

                // The session identity alone is not accepted; its id is checked against the Users
                // table below.
                var userInfo = _currentUser.GetCurrentUser();

                var userExists = await _context.Users
                    .Where(query => query.Id == userInfo.Id)
                    .FirstOrDefaultAsync();

                // A session whose user row no longer exists is treated as not logged in.
                if (userExists == null)
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                // Look up parent id
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Calculate risk level
                var riskLevel = CalculateServiceProviderRiskLevel(
                    request.DataSensitivity,
                    request.PotentialRecordsExposure);

                // Optional text fields that are null, empty or whitespace are stored as null
                // rather than as blank strings. UserId gets the resolved parent id, not the
                // caller's own id, so the provider belongs to the parent account.
                ServiceProvider newProvider = new ServiceProvider
                {
                    Name = request.Name,
                    Type = request.Type,
                    DataSensitivity = request.DataSensitivity,
                    PotentialRecordsExposure = request.PotentialRecordsExposure,
                    RiskLevel = riskLevel,
                    Email = request.Email,
                    FirstName = request.FirstName,
                    LastName = !string.IsNullOrWhiteSpace(request.LastName) ? request.LastName : null,
                    Phone = !string.IsNullOrWhiteSpace(request.Phone) ? request.Phone : null,
                    CountryCode = !string.IsNullOrWhiteSpace(request.CountryCode) ? request.CountryCode : null,
                    AgreementType = request.AgreementType,
                    UserId = parentId,
                    Website = !string.IsNullOrWhiteSpace(request.Website) ? request.Website : null,
                    ServiceProvided = !string.IsNullOrWhiteSpace(request.ServiceProvided) ? request.ServiceProvided : null,
                    DataStored = !string.IsNullOrWhiteSpace(request.DataStored) ? request.DataStored : null,
                };

                _context.ServiceProviders.Add(newProvider);
                // Nothing is written until this call, so an error in any earlier step leaves the
                // database unchanged.
                await _context.SaveChangesAsync();

                // The message repeats the stored name; Name is copied from the request without
                // trimming.
                return ApiResult.ResponseSuccess($"You have successfully created a new service provider '{newProvider.Name}'!");
            }
            catch (Exception ex)
            {
                // Any failure, including database save errors, is logged with the full exception
                // before a response is built.
                _logger.LogError(ex, "Error in CreateServiceProviderAsync: {Message}", ex.Message);
                // The inner exception message is preferred because EF Core save errors usually
                // carry the database cause there; otherwise the outer message is sent back to the
                // caller.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
