/*
 * Lets the signed-in user file a retake request for an assigned training or assessment, and lists
 * that user's retake requests page by page. Both methods start the same way: they resolve the
 * caller from the current-user provider, confirm the row exists in Users, and look up a parent id.
 * Retake records are stored and filtered under that parent id, while assignment lookups use the
 * caller's own id. Creation checks the request, resolves the assigned training or assessment,
 * rejects duplicate pending requests, saves the record and then attaches a domain event. Listing
 * filters, searches and pages the records, then reformats the request times with timezone and
 * format values taken from the JWT.
 */
using AutoMapper;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Requests.UserRequests.Retake;
using elralin.Application.Responses.UserResponses.RetakeResponses;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate.Events.RetakeEvents;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Extensions;
using elralin.Shared.Result;
using elralin.Infrastructure.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Shared.Responses;

namespace elralin.Application.Services.UserServices
{
    /// <summary>
    /// Implements IUserRetake and IAppService; all state is the injected services below, so each
    /// call works only on its own request and the database context.
    /// </summary>
    public class UserRetakeService : IUserRetake, IAppService
    {
        /// <summary>
        /// Used both to read assignments and existing requests and to write new retake records;
        /// every query here goes through it.
        /// </summary>
        private readonly DatabaseContext _context;
        private readonly ILogger<UserRetakeService> _logger;
        private readonly ICurrentUserProvider _currentUser;
        private readonly IMapper _mapper;
        /// <summary>
        /// Maps the caller's id to the owner id that retake records are stored and filtered under.
        /// </summary>
        private readonly IExtractParentService _extractParent;
        /// <summary>
        /// Supplies the caller's timezone, date format and time format for the listing output.
        /// </summary>
        private readonly IJWTService _jwtToken;
        private readonly ITimezoneHelper _timezoneHelper;

        public UserRetakeService(
            DatabaseContext _context,
            ILogger<UserRetakeService> _logger,
            ICurrentUserProvider _currentUser,
            IMapper _mapper,
            IExtractParentService _extractParent,
            IJWTService _jwtToken,
            ITimezoneHelper _timezoneHelper
            )
        {
            this._context = _context;
            this._logger = _logger;
            this._currentUser = _currentUser;
            this._mapper = _mapper;
            this._extractParent = _extractParent;
            this._jwtToken = _jwtToken;
            this._timezoneHelper = _timezoneHelper;
        }

        /// <summary>
        /// Create a retake request for a training assessment
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<ApiResult> CreateRetakeRequestAsync(CreateRetakeRequest request)
        {
            // Any exception in the body, including database failures, ends in the catch below and
            // gives a server error.
            try
            {
                // Validation
                await request.ValidateAsync();
                // Validation failures come back as BadRequest carrying every error from the
                // validation result.
                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                // Get the current user information
                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users.Include(x => x.Parent).FirstOrDefaultAsync(query => query.Id == userInfo.Id);
                if (user is null)
                {
                    // The caller's id from the session must match a row in Users; otherwise the
                    // call ends here as Unauthorized. The loaded user, with its Parent, is later
                    // passed into the domain event.
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // If the user is an employee get the parent Id for uniformity
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Validate request based on type and parse IDs only when relevant
                Guid? trainingIdParsed = null;      // Extracted TrainingId (required for training type)
                Guid? assignedAssessmentId = null;  // Extracted AssessmentId (nullable for training type)

                // The requested type decides which id must be present and valid. For Training, a
                // bad TrainingId is rejected, but an AssessmentId that fails to parse is dropped
                // without an error; Assessment is handled the same way with the roles swapped. For
                // example, Type=Training with TrainingId valid and AssessmentId "abc" goes on with
                // no assessment. For a type that is neither, both ids stay null.
                if (request.Type == RetakeType.Training)
                {
                    // Training Type - TrainingId is required
                    if (string.IsNullOrWhiteSpace(request.TrainingId) || !Guid.TryParse(request.TrainingId, out var parsedTrainingId))
                    {
                        return ApiResult.ResponseBadRequest("Training Id is required and must be a valid GUID.");
                    }
                    trainingIdParsed = parsedTrainingId;
                    if (!string.IsNullOrWhiteSpace(request.AssessmentId) && Guid.TryParse(request.AssessmentId, out var parsedIdForTraining))
                    {
                        assignedAssessmentId = parsedIdForTraining;
                    }
                }
                else if (request.Type == RetakeType.Assessment)
                {
                    // Assessment Type - AssessmentId is required
                    if (string.IsNullOrWhiteSpace(request.AssessmentId) || !Guid.TryParse(request.AssessmentId, out var parsedAssessment))
                    {
                        return ApiResult.ResponseBadRequest("Assessment Id is required and must be a valid GUID.");
                    }
                    assignedAssessmentId = parsedAssessment;
                    if (!string.IsNullOrWhiteSpace(request.TrainingId) && Guid.TryParse(request.TrainingId, out var parsedTrainingForAssessment))
                    {
                        trainingIdParsed = parsedTrainingForAssessment;
                    }
                }

                // Check if the user already has a training retake request in the queue
                // Simple check: user + type + target entity + pending status
                var checkQuery = _context.RetakeTrainingAssesments
                    .Include(q => q.AssignedTraining)
                    .Where(q => q.UserId == parentId && q.Status == RetakeStatus.Pending)
                    .OrderByDescending(q => q.CreatedAt)
                    .AsQueryable(); // Convert to queryable for dynamic operations

                // These hold the entities that get resolved. assignedTrainingId starts as a fresh
                // Guid, but each path that stores it first sets it to the found
                // AssignedTraining.Id.
                AssignedAssessment? assignedAssessment = null;
                AssignedTraining? assignedTraining = null;
                // Now generate new Id
                var assignedTrainingId = Guid.NewGuid();
                string trainingTitle = string.Empty;

                // Try to fetch an assigned assessment when an assessment Id is provided
                if (assignedAssessmentId.HasValue)
                {
                    // Two lookups run, both scoped to the caller. A client sending the
                    // Assessment's id X is matched by AssessmentId == X. A client sending the
                    // assignment's own id Y misses the first query and is matched by Id == Y in
                    // the second.
                    var assessmentIdGuid = assignedAssessmentId.Value;
                    assignedAssessment = await _context.AssignedAssessments
                        .Include(aa => aa.Assessment)
                        .Where(q => q.AssessmentId == assessmentIdGuid && q.UserId == userInfo.Id)
                        .FirstOrDefaultAsync();

                    // Also allow the case where the client provided the primary assignment Id (AssignedAssessment.Id)
                    if (assignedAssessment == null)
                    {
                        assignedAssessment = await _context.AssignedAssessments
                            .Include(aa => aa.Assessment)
                            .Where(q => q.Id == assessmentIdGuid && q.UserId == userInfo.Id)
                            .FirstOrDefaultAsync();
                    }

                    // When an assessment was found, the id is replaced below with
                    // AssignedAssessment.Id. The stored AssessmentId and the duplicate check then
                    // always compare against the assignment's id, whichever form the client sent.
                    if (assignedAssessment == null)
                    {
                        return ApiResult.ResponseNotFound("No assigned assessment found on the server!");
                    }

                    // Always store the AssignedAssessment.Id to avoid ambiguity
                    assignedAssessmentId = assignedAssessment.Id;
                }

                // For assessment type, AssessmentId is required
                if (request.Type == RetakeType.Assessment)
                {
                    // Validate that AssessmentId is provided for assessment type
                    if (!assignedAssessmentId.HasValue)
                    {
                        return ApiResult.ResponseBadRequest("Assessment Id is required for assessment retakes.");
                    }

                    // Use the assessment title for the event
                    trainingTitle = assignedAssessment.Assessment?.Title ?? "Assessment";

                    // An Assessment retake can also be linked to a training. A TrainingId given
                    // here that is not assigned to the caller makes the whole request NotFound
                    // rather than being ignored. Training is not included, so the title still
                    // comes from the assessment.
                    if (trainingIdParsed.HasValue)
                    {
                        assignedTraining = await _context.AssignedTrainings
                            .Where(q => q.TrainingId == trainingIdParsed && q.AssignedToId == userInfo.Id)
                            .FirstOrDefaultAsync();

                        if (assignedTraining == null)
                        {
                            return ApiResult.ResponseNotFound("No such assigned training assessment found on the server!");
                        }

                        assignedTrainingId = assignedTraining.Id;
                    }
                }

                // For training type, the assigned training is required
                if (request.Type == RetakeType.Training)
                {
                    // Training is included so its title can name the event. Guid.Parse succeeds
                    // here because the same string already passed TryParse in the Training branch.
                    assignedTraining = await _context.AssignedTrainings
                        .Include(at => at.Training)
                        .Where(q => q.TrainingId == Guid.Parse(request.TrainingId) && q.AssignedToId == userInfo.Id)
                        .FirstOrDefaultAsync();

                    if (assignedTraining == null)
                    {
                        return ApiResult.ResponseNotFound("No such assigned training assessment found on the server!");
                    }

                    assignedTrainingId = assignedTraining.Id;
                    trainingTitle = assignedTraining.Training?.Title ?? "Training";
                }

                // In the Training path trainingIdParsed was set above, so the null-forgiving Value
                // holds. Copying it into a local lets the filter expression use a plain Guid.
                if (request.Type == RetakeType.Training)
                {
                    // For training retakes: check for existing pending request for this training
                    var trainingIdForCheck = trainingIdParsed!.Value;
                    // A training retake counts as a duplicate when a pending training request
                    // points at an assigned training for the same TrainingId and the same caller.
                    // The AssignedTraining null guard excludes rows without one.
                    checkQuery = checkQuery.Where(q => 
                        q.Type == RetakeType.Training && 
                        q.AssignedTraining != null && 
                        q.AssignedTraining.AssignedToId == userInfo.Id &&
                        q.AssignedTraining.TrainingId == trainingIdForCheck);
                }
                else if (request.Type == RetakeType.Assessment)
                {
                    // For assessment retakes: check by AssessmentId
                    checkQuery = checkQuery.Where(qu => 
                        qu.Type == RetakeType.Assessment && 
                        qu.AssessmentId == assignedAssessmentId);
                }

                // Because the base query is ordered newest first, this returns the most recent
                // pending request that matches the owner and target, if one exists.
                var existingTrainingRetakeRequest = await checkQuery.FirstOrDefaultAsync();

                if (existingTrainingRetakeRequest != null)
                {
                    // A matching pending request gives Conflict, and nothing is written.
                    return ApiResult.ResponseConflict("You have already requested a retake. Please wait until the admin processes your request.");
                }

                // Builds a second pending-request query with the same owner, status and per-type
                // filters as the check above, this time without ordering.
                var retakeRecordQuery = _context.RetakeTrainingAssesments
                    .Include(q => q.AssignedTraining)
                    .Where(q => q.UserId == parentId && q.Status == RetakeStatus.Pending);

                switch (request.Type)
                {
                    case RetakeType.Training:
                        // For training retakes: check by TrainingId
                        retakeRecordQuery = retakeRecordQuery.Where(q => 
                            q.Type == RetakeType.Training && 
                            q.AssignedTraining != null && 
                            q.AssignedTraining.AssignedToId == userInfo.Id &&
                            q.AssignedTraining.TrainingId == trainingIdParsed!.Value);
                        break;
                    case RetakeType.Assessment:
                        // For assessment retakes: check by AssessmentId
                        retakeRecordQuery = retakeRecordQuery.Where(q => 
                            q.Type == RetakeType.Assessment && 
                            q.AssessmentId == assignedAssessmentId);
                        break;
                }

                // Only one retake record per training and active status
                // Admins will mark records as complete with status like Denied, Success etc, after this the request will be removed on the queue
                var checkRetakeRecord = retakeRecordQuery.FirstOrDefault();
                // A match here returns BadRequest with a queue message, and nothing is written.
                if (checkRetakeRecord != null)
                {
                    return ApiResult.ResponseBadRequest("You already have a pending request in the queue. Please wait until it is processed before submitting another request.");
                }
                
                // Add the retake training
                var retakeRequest = new RetakeTrainingAssessment
                {
                    RequestReason = request.RequestReason,
                    ReviewReason = "",
                    Type = request.Type,
                    Status = RetakeStatus.Pending,
                    CreatedAt = DateTime.UtcNow,
                    UserId = parentId
                };
                
                // Set AssignedTrainingId and AssessmentId
                if (request.Type == RetakeType.Training)
                {
                    // A Training retake always stores the caller's AssignedTraining.Id. It also
                    // stores the assessment assignment's id when one was given, or null otherwise.
                    retakeRequest.AssignedTrainingId = assignedTrainingId;
                    retakeRequest.AssessmentId = assignedAssessmentId;
                }
                
                // An Assessment retake always stores AssignedAssessment.Id, and links a training
                // only when a TrainingId came with it. For example, an assessment-only request
                // saves AssignedTrainingId unset rather than the placeholder Guid.
                if (request.Type == RetakeType.Assessment)
                {
                    retakeRequest.AssessmentId = assignedAssessmentId;
                    
                    if (trainingIdParsed.HasValue)
                    {
                        retakeRequest.AssignedTrainingId = assignedTrainingId;
                    }
                }

                // The record is created Pending with an empty review reason and the parent id as
                // owner. Admin processing later moves it out of Pending, and that releases the
                // duplicate checks for the same target.
                _context.RetakeTrainingAssesments.Add(retakeRequest);
                
                // Save Changes
                await _context.SaveChangesAsync();
                
                // Get the user's last token for the event
                var latestToken = await _context.Tokens
                    .Where(t => t.UserId == userInfo.Id)
                    .OrderByDescending(t => t.CreatedAt)
                    .FirstOrDefaultAsync();
                
                // Create and add a RetakeRequest event
                if (latestToken != null)
                {
                    // The event is attached only after the first save has written the record, and
                    // it carries the caller's newest token by CreatedAt.
                    retakeRequest.AddDomainEvent(new RetakeRequest(user, trainingTitle, latestToken));
                }
                else
                {
                    // When the caller has no token, no RetakeRequest event is added, despite the
                    // log wording. The request is still saved and the call still returns Created.
                    _logger.LogWarning("No token found for user {UserId} when creating retake request. Creating event without token.", userInfo.Id);
                }
                
                // This second save runs after the event has been attached. It runs whether or not
                // a token was found.
                await _context.SaveChangesAsync();
                
                // Created is returned only after both saves complete without throwing.
                return ApiResult.ResponseCreated("Retake request created successfully.");
            }
            catch (Exception ex)
            {
                // The exception and its message are logged, and the client gets a generic message
                // instead of the exception.
                _logger.LogError(ex, "Error in CreateRetakeRequestAsync: {Message}", ex.Message);
                return ApiResult.ResponseServerError("An error occurred while creating the retake request.");
            }
        }

        /// <summary>
        /// Get user retake requests
        /// </summary>
        /// <param name="request"></param>
        /// <param name="retakeStatus"></param>
        /// <returns></returns>
        public async Task<ApiResult<PagedResult<UserRetakeRequestsResponse>>> GetRetakeRequestsAsync(UserGetRetakeRequestsRequest request, RetakeStatus? retakeStatus)
        {
            try
            {
                // Get the user information
                var userInfo = _currentUser.GetCurrentUser();
                // This is the same session check as in creation, but Parent is not loaded because
                // the user is only needed to confirm that the session exists.
                var user = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
                if (user is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // If the user is an employee get the parent Id for uniformity
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Get user timezone, date format, and time format from JWT token
                var userTimeZone = _jwtToken.ExtractTimezone();
                // These three values from the JWT are applied to every returned item's request
                // time further down.
                var userDateFormat = _jwtToken.ExtractDateFormat();
                var userTimeFormat = _jwtToken.ExtractTimeFormat();

                // Initialize Query with filtering
                var query = _context.RetakeTrainingAssesments
                    .Include(rta => rta.AssignedTraining)
                    .ThenInclude(rta => rta.Training)
                    .Include(rta => rta.AssignedAssessment)
                    .ThenInclude(rta => rta.Assessment)
                    .ThenInclude(a => a.KnowledgeAssessmentCategories)
                    .ThenInclude(kac => kac.Category)
                    .AsQueryable()
                    .Where(r => r.UserId == parentId &&
                    
                    // Get only training retake requests for the employee
                    (
                       (r.AssignedTraining != null && r.AssignedTraining.AssignedToId == userInfo.Id)
                       ||
                       (r.AssignedAssessment != null && r.AssignedAssessment.UserId == userInfo.Id)
                     )
                    ); 
                
                // Retake status filtering
                if (retakeStatus.HasValue)
                {
                    // The status filter compares the enum values as ints. A null retakeStatus
                    // leaves requests of every status in the result.
                    query = query.Where(r => (int)r.Status == (int)retakeStatus);
                }

                // Seaching capabilities
                if (!string.IsNullOrEmpty(request.SearchQuery) && request.QueryType != GetRetakeRequestsQueryType.All)
                {
                    switch (request.QueryType)
                    {
                        // Despite the name, this option matches the title of the linked training
                        // or of the linked assessment. So searching a word from an assessment
                        // title finds assessment retakes as well.
                        case GetRetakeRequestsQueryType.TrainingName:
                            query = query.Where(r =>
                                (
                                     r.AssignedTraining != null &&
                                     r.AssignedTraining.Training != null &&
                                     r.AssignedTraining.Training.Title != null &&
                                     r.AssignedTraining.Training.Title.Contains(request.SearchQuery)
                                )
                                ||
                                (
                                     r.AssignedAssessment != null &&
                                     r.AssignedAssessment.Assessment != null &&
                                     r.AssignedAssessment.Assessment.Title != null &&
                                     r.AssignedAssessment.Assessment.Title.Contains(request.SearchQuery)
                                )
                            );
                            break;
                        case GetRetakeRequestsQueryType.RequestReason:
                            query = query.Where(r =>
                                               r.RequestReason.Contains(request.SearchQuery));
                            break;
                        // Scores are turned into text and matched as substrings, so a search for
                        // "8" matches scores such as 8, 18 and 85 on either the training or the
                        // assessment assignment.
                        case GetRetakeRequestsQueryType.Score:
                            query = query.Where(r =>
                                 (
                                    r.AssignedTraining != null &&
                                    r.AssignedTraining.ObtainedScore.ToString().Contains(request.SearchQuery)
                                 )
                                 ||
                                 (
                                     r.AssignedAssessment != null &&
                                     r.AssignedAssessment.ObtainedScore.ToString().Contains(request.SearchQuery)
                                 ));
                            break;
                        // Only the linked training's Category is matched, with a LIKE pattern that
                        // wraps the search text in %. A record linked only to an assessment never
                        // matches here.
                        case GetRetakeRequestsQueryType.Category:
                            query = query.Where(r =>
                                r.AssignedTraining != null &&
                                r.AssignedTraining.Training != null &&
                                EF.Functions.Like(r.AssignedTraining.Training.Category.ToString(), string.Format("%{0}%", request.SearchQuery))
                          );
                            break;
                        // The stored type is turned into its text and matched as a substring, so
                        // "Train" matches Training records.
                        case GetRetakeRequestsQueryType.Type:
                            query = query.Where(r => (r.Type.ToString().Contains(request.SearchQuery)));
                            break;
                        default:
                            break;
                    }
                }

                // Get all user retake requests and paginated
                var getAllUserRetakeRequests = await query.OrderByDescending(q => q.CreatedAt).ToPagedResultAsync(request.PageNumber, request.PageSize);
                // When the page holds no items, the call returns NotFound rather than an empty
                // page.
                if (getAllUserRetakeRequests.Items.Count == 0)
                {
                    return ApiResult.ResponseNotFound("No retake requests found on the server!");
                }
                // The mapped response shows Type as text, so each item is matched back to its
                // entity by Id to read the stored Type enum.
                var getAllUserRetakeRequestsResponse = _mapper.Map<List<UserRetakeRequestsResponse>>(getAllUserRetakeRequests.Items);
                foreach (var item in getAllUserRetakeRequestsResponse)
                {
                    // Determine and assign the retake type
                    var rqt = getAllUserRetakeRequests.Items.FirstOrDefault(r => r.Id == item.Id);
                    if (rqt != null)
                    {
                        // The displayed type follows the stored Type, so an Assessment retake
                        // that also carries an AssignedTrainingId is shown as "Assessment".
                        item.Type = rqt.Type == RetakeType.Training
                            ? "Training" 
                            : "Assessment";

                        // Correctly handle and convert the datetime to the user's timezone
                        if (!string.IsNullOrEmpty(item.RequestedAt) && DateTime.TryParse(item.RequestedAt, out var requestUtcDateTime))
                        {
                            // RequestedAt is parsed back from the mapped string and converted from
                            // UTC to the caller's timezone. If the string is empty or fails to
                            // parse, it is left exactly as mapped.
                            var localDateTime = _timezoneHelper.ConvertToLocalTime(requestUtcDateTime, userTimeZone);
                            
                            // The single RequestedAt string joins the date format and the time
                            // format with a space, while the two fields below hold each part on
                            // its own.
                            item.RequestedAt = localDateTime.ToString($"{userDateFormat} {userTimeFormat}"); // Format: user's date and time format
                            item.RequestedAtDate = localDateTime.ToString(userDateFormat); // Format: e.g., "yyyy-MM-dd"
                            item.RequestedAtTime = localDateTime.ToString(userTimeFormat); // Format: e.g., "HH:mm:ss"
                        }
                    }
                }

                // The reformatted items are wrapped with the total count, page number and page
                // size from the paged entity query, so paging data stays accurate.
                return ApiResult.ResponseSuccess<PagedResult<UserRetakeRequestsResponse>>(
                    new PagedResult<UserRetakeRequestsResponse>(
                        getAllUserRetakeRequestsResponse,
                        getAllUserRetakeRequests.TotalCount,
                        getAllUserRetakeRequests.PageNumber,
                        getAllUserRetakeRequests.PageSize
                        )
                    );
            }
            catch (Exception ex)
            {
                // Any failure in lookup, filtering, mapping or formatting is logged and turned
                // into a server error for the client.
                _logger.LogError(ex, "Error in GetRetakeRequestsAsync: {Message}", ex.Message);
                return ApiResult.ResponseServerError("An error occurred while fetching the retake requests.");
            }
        }
    }
}
