/*
 * Declares the dependencies of the user-side learning path service and keeps each one in a
 * readonly field for the class's methods to read. The container builds the service and passes
 * every dependency into the constructor, which only stores them. The constructor makes no calls
 * and no checks, so nothing here depends on call order. Because the fields are readonly, each
 * dependency stays fixed for the life of the instance.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces.TrainingCategoryInfo;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Requests.UserRequests.LearningRequests;
using elralin.Application.Responses.UserResponses.LearningPathResponses;
using elralin.Application.Responses;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Constants;
using elralin.Shared.Result;
using elralin.Shared.Responses;
using AutoMapper;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Domain.Entities;
using System.Security.Claims;
using elralin.Application.Interfaces.common;
using MediatR;
using Microsoft.AspNetCore.Http;

namespace elralin.Application.Services.UserServices
{
    /// <summary>
    /// User-side service for learning path endpoints.
    /// </summary>
    public partial class UserLearningPathService : IUserLearningPathService, IAppService
    {
        private readonly IDateTimeService _dateTimeService;
        private readonly IHashService _hashService;
        private readonly ITokenClaimsService _tokenClaimsService;
        private readonly ICurrentUserProvider _currentUser;
        /// <summary>
        /// Every method on one service instance works through this context, so entities it tracks
        /// and changes not yet saved are visible to all of them until SaveChanges runs.
        /// </summary>
        private readonly DatabaseContext _context;
        private readonly IConfiguration _configuration;
        private readonly IFileStorageService _fileStorage;
        private readonly IMapper _mapper;
        private readonly IMediaAttachmentUploadService _media;
        private readonly IExtractParentService _extractParent;
        private readonly ILogger<UserLearningPathService> _logger;
        /// <summary>
        /// The full namespace is written out here; the short name alone would bind to the same
        /// interface only as long as no other imported namespace also declares an IJWTService.
        /// </summary>
        private readonly elralin.Infrastructure.Services.IJWTService _jwtToken;
        /// <summary>
        /// This and _dateTimeService are separate dependencies, so code that needs times may read
        /// either one; a change to one does not reach the other.
        /// </summary>
        private readonly ITimezoneHelper _timezoneHelper;
        /// <summary>
        /// Kept as a factory, so metadata for a training category is obtained through it on demand
        /// rather than supplied once to the constructor.
        /// </summary>
        private readonly ITrainingCategoryMetadataFactory _metadataFactory;

        /// <summary>
        /// All dependencies come through the container, where the IAppService scan registers this
        /// class as scoped. A single DatabaseContext instance is therefore shared for the whole
        /// request.
        /// </summary>
        public UserLearningPathService(
            IDateTimeService dateTimeService,
            IHashService hashService,
            ITokenClaimsService tokenClaimsService,
            ICurrentUserProvider currentUser,
            DatabaseContext context,
            IConfiguration configuration,
            IFileStorageService fileStorage,
            IMapper mapper,
            IMediaAttachmentUploadService media,
            IExtractParentService extractParent,
            ILogger<UserLearningPathService> logger,
            elralin.Infrastructure.Services.IJWTService jwtToken,
            ITimezoneHelper timezoneHelper,
            ITrainingCategoryMetadataFactory metadataFactory)
        {
            // Each argument is copied into its matching field with nothing validated or called, so
            // a null passed in is stored as null and fails only when a method first uses that
            // field.
            _dateTimeService = dateTimeService;
            _hashService = hashService;
            _tokenClaimsService = tokenClaimsService;
            _currentUser = currentUser;
            _context = context;
            _configuration = configuration;
            _fileStorage = fileStorage;
            _mapper = mapper;
            _media = media;
            _extractParent = extractParent;
            _logger = logger;
            _jwtToken = jwtToken;
            _timezoneHelper = timezoneHelper;
            _metadataFactory = metadataFactory;
        }
    }
}
