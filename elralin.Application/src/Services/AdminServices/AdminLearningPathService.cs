/*
 * Handles admin operations on learning paths: creating a path with its categories and ordered
 * training sequence, and linking or unlinking one assessment. Each method first reads the caller
 * from the request context and confirms a matching Users row exists. It then maps that user to a
 * parent id through the parent extraction service. That parent id is stored as the owner of new
 * paths and filters every later lookup, so users who share a parent act on the same paths. Any
 * exception is caught, logged and returned as a server error carrying the inner exception's
 * message when there is one.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Interfaces.TrainingCategoryInfo;
using elralin.Application.Requests.AdminRequests;
using elralin.Application.Requests.AdminRequests.LearningPathRequests;
using elralin.Application.Responses.AdminResponses;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Repositories;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using System.Data;

namespace elralin.Application.Services.AdminServices
{
    public partial class AdminLearningPathService : IAdminLearningPathService, IAppService
    {

        private readonly IDateTimeService _dateTimeService;
        private readonly IHashService _hashService;
        private readonly ITokenClaimsService _tokenClaimsService;
        private readonly ICurrentUserProvider _currentUser;
        /// <summary>
        /// Shared EF Core context; every query and write in these methods goes through it, and each
        /// SaveChangesAsync commits whatever it is tracking at that moment.
        /// </summary>
        private readonly DatabaseContext _context;
        private readonly IConfiguration _configuration;
        private readonly IFileStorageService _fileStorage;
        private readonly IMapper _mapper;
        private readonly IMediaAttachmentUploadService _media;
        private readonly IJWTService _jwtToken;
        private readonly ITimezoneHelper _timezoneHelper;
        private readonly IExtractParentService _extractParent;
        private readonly IDashboardRepository _dashboardRepository;
        private readonly ILogger<AdminLearningPathService> _logger;

        private readonly ITrainingCategoryMetadataFactory _metadataFactory;

        /// <summary>
        /// Dependencies are supplied by the container and stored without null checks.
        /// </summary>
        public AdminLearningPathService(IDateTimeService dateTimeService,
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
                                            IDashboardRepository dashboardRepository,
                                            ILogger<AdminLearningPathService> logger,
            ITrainingCategoryMetadataFactory metadataFactory)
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
            _dashboardRepository = dashboardRepository;
            _logger = logger;
            _metadataFactory = metadataFactory;
        }

        /// <summary>
        /// Runs in a fixed order: validate, confirm the caller, check every training id, save the
        /// path, then its categories, then its sequences. Each stage saves on its own, so an
        /// exception after the path is saved leaves the rows already written in the database.
        /// </summary>
        public async Task<ApiResult> CreateAsync(CreateLearningPathRequest request)
        {
            try
            {
                await request.ValidateAsync();
                // IsValid and ValidationResult are read only after the awaited validation above
                // has run.
                if (!request.IsValid)
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

                var userInfo = _currentUser.GetCurrentUser();
                // A token whose user id has no Users row gets Unauthorized, not NotFound.
                var currentUser = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (currentUser == null)
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                // The parent id becomes the path's owner, so paths are grouped by parent rather
                // than by the individual caller.
                var parentId = await _extractParent.GetParentIdAsync(userInfo!.Id);

                List<Guid> validTrainingIds = new List<Guid>();
                // Every TrainingId string must parse as a GUID. The first bad one, e.g. "abc" in
                // ["<valid guid>", "abc"], returns BadRequest before anything is written.
                foreach (var sq in request.SequenceRequests)
                {
                    if(!Guid.TryParse(sq.TrainingId, out Guid tempTrainingId))
                        return ApiResult.ResponseBadRequest("The provided training ID is not a valid id, Please provide a valid GUID");

                    validTrainingIds.Add(tempTrainingId);
                }

                // One query returns which of the parsed ids exist. Except leaves the requested ids
                // that were not found. For example, requested {A, B, C} with only A and C stored
                // gives [B], which rejects the whole request.
                List<Guid> availableTrainingId = await _context.Trainings.Where(ut => validTrainingIds.Contains(ut.Id)).Select(ut => ut.Id).ToListAsync();
                var invalidTrainingIds = validTrainingIds.Except(availableTrainingId).ToList();
                if (invalidTrainingIds.Any())
                    return ApiResult.ResponseBadRequest("One or more training id(s) is/are invalid. Please provide a valid training id.");

                // create the learning path
                elralin.Domain.Entities.LearningPathAggregate.LearningPath newLearningPath = new Domain.Entities.LearningPathAggregate.LearningPath();
                // The owner is the parent id while CreatedById keeps the actual caller, so a child
                // user creates paths owned by its parent.
                newLearningPath.Title = request.Title;
                newLearningPath.Description = request.Description;
                newLearningPath.UserId = parentId;
                newLearningPath.CreatedById = (Guid)userInfo.Id!;
                newLearningPath.VisibilityStatus = request.VisibilityStatus;
                _context.LearningPaths.Add(newLearningPath);
                // The path is saved before any child rows, and those rows copy newLearningPath.Id
                // as their foreign key.
                await _context.SaveChangesAsync();

                // save the categories
                if (request.CategoryIds != null && request.CategoryIds.Any())
                {
                    // A null or empty CategoryIds skips this block and its save. Each id is
                    // written as given, one link row per id.
                    foreach (Guid ct in request.CategoryIds)
                    {
                        LearningPathCategory ctt = new Domain.Entities.RelationshipEntitiesAggregate.LearningPathCategory();
                        ctt.LearningPathId = newLearningPath.Id;
                        ctt.CategoryId = ct;
                        ctt.CreatedAt = DateTime.UtcNow;
                        _context.LearningPathCategories.Add(ctt);
                    }
                    await _context.SaveChangesAsync();
                }

                // Index records each item's position in the request list, starting at zero. Three
                // sequence requests are stored as 0, 1 and 2, and this order is kept from the
                // request as sent.
                int sequenceIndex = 0;
                foreach(var sq in request.SequenceRequests)
                {
                    LearningSequence learningSequence = new Domain.Entities.LearningPathAggregate.LearningSequence();
                    learningSequence.Category = sq.Category;
                    // Guid.Parse cannot fail here because every TrainingId already parsed in the
                    // first loop.
                    learningSequence.TrainingId = Guid.Parse(sq.TrainingId);
                    learningSequence.LearningPathId = newLearningPath.Id;
                    learningSequence.Index = sequenceIndex;
                    _context.LearningSequences.Add(learningSequence);
                    sequenceIndex++;
                    // Saving inside the loop commits each sequence row as it is added, so the save
                    // after the loop normally finds nothing pending.
                    await _context.SaveChangesAsync();
                }
                await _context.SaveChangesAsync();

                // Only the success message depends on the visibility status. Any value not matched
                // by the three explicit branches falls through to the plain "created" message.
                if(request.VisibilityStatus == LearningPathVisibilityStatusEnum.Draft) {
                    return ApiResult.ResponseSuccess($"Your learning path '{request.Title}' has been saved as draft successfully!");
                } else if(request.VisibilityStatus == LearningPathVisibilityStatusEnum.Published) {
                    return ApiResult.ResponseSuccess($"Your learning path '{request.Title}' has been created successfully!");
                } else if(request.VisibilityStatus == LearningPathVisibilityStatusEnum.Archived) {
                    return ApiResult.ResponseSuccess($"Your learning path '{request.Title}' has been created and archived successfully!");
                } else {
                    return ApiResult.ResponseSuccess($"Your learning path '{request.Title}' has been created successfully!");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AdminLearningPathService: {Message}", ex.Message);
                // The inner exception message is preferred because EF Core wraps database errors,
                // such as constraint failures, in an outer update exception.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// This method assigns an assessment to a specified learning path.
        /// </summary>
        /// <param name="request">
        /// A <see cref="LinkAssessmentWithLearningPathRequest"/> object containing:
        /// - LearningPathId: The unique identifier of the learning path.
        /// - AssessmentId: The unique identifier of the assessment to be assigned.
        /// </param>
        /// <returns>
        /// A <see cref="ApiResult"/> indicating whether the assignment was successful 
        /// or contains error information if the assignment failed.
        /// </returns>

        public async Task<ApiResult> LinkAssessmentAsync(LinkAssessmentWithLearningPathRequest request)
        {
            try
            {
                await request.ValidateAsync();
                if (!request.IsValid)
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

                // The same caller and parent checks as in CreateAsync apply before any lookup.
                var userInfo = _currentUser.GetCurrentUser();
                var currentUser = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (currentUser == null)
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");


                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // The path must belong to the caller's parent. A path owned by another parent
                // returns the same NotFound as an id that does not exist.
                var learningPath = await _context.LearningPaths.Where(query => query.Id == request.LearningPathId && query.UserId == parentId).FirstOrDefaultAsync();
                if(learningPath == null)
                    return ApiResult.ResponseNotFound("No such learning path found against the provided id.");

                // The assessment must also be owned by the same parent, so a path can only be
                // linked to an assessment from its own account.
                var assessmentRecord = await _context.Assessments.Where(query => query.Id == request.AssessmentId && query.UserId == parentId).FirstOrDefaultAsync();
                if (assessmentRecord == null)
                    return ApiResult.ResponseNotFound("No such assessment found against the provided id.");

                // save the assessment;
                learningPath.AssessmentId = request.AssessmentId;
                // Assigning AssessmentId replaces any assessment already linked, so a path holds
                // at most one at a time. Linking the same assessment twice succeeds both times.
                await _context.SaveChangesAsync();

                return ApiResult.ResponseSuccess("The requested assessment has been linked with the learning path successfully.");
            } catch (Exception e) {
                _logger.LogError(e, "Error in AdminLearningPathService: {Message}", e.Message);
                return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
            }
        }

        /// <summary>
        /// This method asynchronously unlinks an assessment from a given learning path.
        /// </summary>
        /// <param name="learningPathId">The unique identifier of the learning path from which the assessment should be unlinked.</param>
        /// <returns>
        /// A Task object that, when awaited, is the result of the unlinking operation. This could
        /// succeed and return a success result with detail regarding, or fail and return an error result.
        /// </returns>
        public async Task<ApiResult> UnlinkAssessmentAsync(Guid learningPathId)
        {
            try
            {
                // Only a route id is taken, so there is no request validation step; the caller and
                // parent checks follow the same pattern as the other methods.
                var userInfo = _currentUser.GetCurrentUser();

                var currentUser = await _context.Users.Where(q => q.Id == userInfo.Id).FirstOrDefaultAsync();
                if(currentUser == null)
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                var parentId = await _extractParent.GetParentIdAsync(userInfo!.Id);

                // Retrieve the learning path
                var learningPath = await _context.LearningPaths
                    .Where(q => q.Id == learningPathId
                           && q.UserId == parentId)
                    .FirstOrDefaultAsync();

                // An id that does not exist and a path owned by another parent both give NotFound.
                if (learningPath == null)
                    return ApiResult.ResponseNotFound("No such learning path found against the provided id.");

                // The link is cleared whether or not one was set, so unlinking a path with no
                // assessment still reports success.
                learningPath.AssessmentId = null;
                await _context.SaveChangesAsync();

                return ApiResult.ResponseSuccess("The assessment has been unlinked from the learning path successfully.");

            }
            catch (Exception ex)
            {
                // The log text names this method, unlike the shared message in the other two catch
                // blocks.
                _logger.LogError(ex, "Error in AdminLearningPathService.UnlinkAssessmentAsync: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
