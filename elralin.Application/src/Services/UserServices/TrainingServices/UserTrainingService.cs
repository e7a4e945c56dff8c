/*
 * Holds the injected dependencies of the partial UserTrainingService. The constructor receives
 * seventeen services and stores each one in its own private readonly field. Because the fields are
 * readonly and set only in the constructor, every member of the class, in any of its partial
 * files, works with the same instances for the object's lifetime. The code shown keeps no other
 * state.
 */
using AutoMapper;
using FluentValidation;
using Google.Cloud.Storage.V1;
using MediatR;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces.CertificateInterfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Interfaces.TrainingCategoryInfo;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Domain.Repositories;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using System.IO.Compression;
using System.Web;


namespace elralin.Application.Services.UserServices.TrainingServices
{
    public partial class UserTrainingService : IUserTrainingService, IAppService
    {
        /// <summary>
        /// Private readonly fields can be assigned only during construction. None of them is
        /// exposed, so other types reach these services only through the class's own members.
        /// </summary>
        private readonly IDateTimeService _dateTimeService;
        private readonly IHashService _hashService;
        private readonly ITokenClaimsService _tokenClaimsService;
        private readonly ICurrentUserProvider _currentUser;
        /// <summary>
        /// The database context is held directly, next to the dashboard repository below, so data
        /// access can go through either one.
        /// </summary>
        private readonly DatabaseContext _context;
        private readonly IConfiguration _configuration;
        private readonly IFileStorageService _fileStorage;
        private readonly IMapper _mapper;
        private readonly IMediaAttachmentUploadService _media;
        private readonly IJWTService _jwtToken;
        private readonly ITimezoneHelper _timezoneHelper;
        private readonly ICertificateService _certificateService;
        private readonly IExtractParentService _extractParent;
        private readonly IDashboardRepository _dashboardRepository;
        /// <summary>
        /// ILogger&lt;T&gt; uses the full name of UserTrainingService as its log category, so
        /// entries from this class can be filtered by that name.
        /// </summary>
        private readonly ILogger<UserTrainingService> _logger;
        private readonly ITrainingCompletionStrategy _completionStrategy;
        private readonly ITrainingCategoryMetadataFactory _metadataFactory;

        /// <summary>
        /// Parameters map one-to-one onto the fields. No argument is checked for null, so a null
        /// value is stored as given and only fails when a member first uses that field.
        /// </summary>
        public UserTrainingService(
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
             ICertificateService certificateService,
             IExtractParentService extractParent,
             IDashboardRepository dashboardRepository,
             ILogger<UserTrainingService> logger,
             ITrainingCompletionStrategy completionStrategy,
             ITrainingCategoryMetadataFactory metadataFactory)
        {
            // Each assignment stores a reference; no service is created or disposed here.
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
            _certificateService = certificateService;
            _extractParent = extractParent;
            _dashboardRepository = dashboardRepository;
            _logger = logger;
            _completionStrategy = completionStrategy;
            _metadataFactory = metadataFactory;
        }
    }
}
