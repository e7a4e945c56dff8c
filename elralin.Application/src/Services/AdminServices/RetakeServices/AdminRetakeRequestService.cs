/*
 * Lets administrators list, look up, approve and deny trainees' requests for another attempt at a
 * training or an assessment. Each public method first gets the signed-in user and confirms that
 * the user still exists in the database. It then maps that user to a parent id through the
 * parent-extraction service, and only retake rows whose UserId equals that parent id are listed,
 * approved or denied. Approval raises the allowed attempt count on the linked assignment, while
 * denial only records the decision. Both then save, attach a notification domain event, save again
 * and push a dashboard refresh. Every method catches any exception, logs it and returns a
 * server-error result instead of throwing.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests.AdminRequests.RetakeRequests;
using elralin.Application.Responses.AdminResponses.RetakeResponses;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Entities.UserAggregate.Events.RetakeEvents;
using elralin.Domain.Repositories;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Services.AdminServices.RetakeServices
{
    /// <summary>
    /// All methods share one database context per instance, so an entity changed earlier in a call
    /// is written by a later SaveChangesAsync in that same call.
    /// </summary>
    public class AdminRetakeRequestService : IAdminRetakeRequestService, IAppService
    {
        private readonly IDateTimeService _dateTimeService;
        private readonly IHashService _hashService;
        private readonly ITokenClaimsService _tokenClaimsService;
        private readonly ICurrentUserProvider _currentUser;
        /// <summary>
        /// EF Core context used for every read and write here; Update calls below mark loaded
        /// entities as modified so the next save writes them.
        /// </summary>
        private readonly DatabaseContext _context;
        private readonly IConfiguration _configuration;
        private readonly IFileStorageService _fileStorage;
        private readonly IMapper _mapper;
        private readonly IMediaAttachmentUploadService _media;
        /// <summary>
        /// Source of the caller's timezone, date format and time format, which GetAllAsync reads
        /// from the token claims.
        /// </summary>
        private readonly IJWTService _jwtToken;
        /// <summary>
        /// Converts stored timestamps into the caller's timezone for the list response.
        /// </summary>
        private readonly ITimezoneHelper _timezoneHelper;
        /// <summary>
        /// Maps the current user's id to the parent id that limits which retake requests the caller
        /// can see and act on.
        /// </summary>
        private readonly IExtractParentService _extractParent;
        /// <summary>
        /// Called after an approval or denial is saved, to signal that dashboard figures have
        /// changed.
        /// </summary>
        private readonly IDashboardRepository _dashboardRepository;
        private readonly ILogger<AdminRetakeRequestService> _logger;

        public AdminRetakeRequestService(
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
            IDashboardRepository dashboardRepository,
            ILogger<AdminRetakeRequestService> logger)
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
        }

        /// <summary>
        /// Returns one page of retake requests for the caller's parent id, newest CreatedAt first.
        /// It can filter by status and by a search term, and it rewrites the timestamp fields in
        /// the caller's own timezone and formats.
        /// </summary>
        public async Task<ApiResult<PagedResult<RetakeRequestsResponse>>> GetAllAsync(
            GetRetakeRequestsRequest request,
            RetakeStatus? retakeStatus)
        {
            try
            {
                // Timezone and formats come from the token claims rather than from the user row,
                // so they follow whatever the caller's token carries.
                var userTimezone = _jwtToken.ExtractTimezone();
                var userDateFormat = _jwtToken.ExtractDateFormat();
                var userTimeFormat = _jwtToken.ExtractTimeFormat();

                var userInfo = _currentUser.GetCurrentUser();
                // A token whose user has since been removed still yields an id; this lookup turns
                // that case into an unauthorized result before any retake data is read.
                var userExists = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
                if (userExists is null)
                {
                    return (ApiResult<PagedResult<RetakeRequestsResponse>>)ApiResult.ResponseUnauthorized(
                        "There is no active user session found. Please log in to continue.");
                }

                // Get parent ID
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Query retake requests owned by the parent
                var query = _context.RetakeTrainingAssesments
                    .Include(rta => rta.AssignedTraining)
                        .ThenInclude(at => at.Training)
                        .ThenInclude(t => t.User)
                    .Include(rta => rta.AssignedTraining)
                        .ThenInclude(at => at.AssignedTo)
                    .Include(rta => rta.AssignedAssessment)
                        .ThenInclude(aa => aa.Assessment)
                        .ThenInclude(a => a.KnowledgeAssessmentCategories)
                        .ThenInclude(kac => kac.Category)
                    .Include(rta => rta.AssignedAssessment)
                        .ThenInclude(aa => aa.User)
                    .Include(rta => rta.ReviewedBy)
                    .Include(rta => rta.User)
                    .Where(r => r.UserId == parentId)
                    .AsQueryable();

                // Apply status filter if provided
                if (retakeStatus.HasValue)
                {
                    // The status filter is optional: a null status returns requests in every
                    // state.
                    query = query.Where(r => r.Status == retakeStatus.Value);
                }

                // Apply search filter
                if (!string.IsNullOrEmpty(request.SearchQuery))
                {
                    // A search term takes effect only together with a specific QueryType; when
                    // QueryType is null or All, the term is ignored and no text filter is added.
                    if (request.QueryType is not null && request.QueryType != AdminGetRetakeRequestsQueryType.All)
                    {
                        switch (request.QueryType)
                        {
                            case AdminGetRetakeRequestsQueryType.TraineeName:
                                // Matches the first name of either the training assignee or the
                                // assessment's user. Each side guards its own navigation for null,
                                // so a request linked to only one kind of assignment can still
                                // match on that side.
                                query = query.Where(r => (r.AssignedTraining != null && r.AssignedTraining.AssignedTo != null && r.AssignedTraining.AssignedTo.FirstName.Contains(request.SearchQuery)) ||
                                                         (r.AssignedAssessment != null && r.AssignedAssessment.User != null && r.AssignedAssessment.User.FirstName.Contains(request.SearchQuery)));
                                break;
                            case AdminGetRetakeRequestsQueryType.RequestReason:
                                query = query.Where(r => r.RequestReason.Contains(request.SearchQuery));
                                break;
                            case AdminGetRetakeRequestsQueryType.Score:
                                // Score search compares text with Contains, so a term of 8 matches
                                // scores of 8, 18 or 80 alike.
                                query = query.Where(r => (r.AssignedTraining != null && r.AssignedTraining.ObtainedScore.ToString().Contains(request.SearchQuery)) ||
                                                         (r.AssignedAssessment != null && r.AssignedAssessment.ObtainedScore.ToString().Contains(request.SearchQuery)));
                                break;
                            case AdminGetRetakeRequestsQueryType.Type:
                                // Matches against the enum value's name text, so part of a type
                                // name is enough.
                                query = query.Where(r => r.Type.ToString().Contains(request.SearchQuery));
                                break;
                            case AdminGetRetakeRequestsQueryType.LastAttemptedAt:
                                // Unlike the other cases, this is an exact equality on the text
                                // form of StartedAt. The term must match that rendering character
                                // for character, so a partial date finds nothing.
                                query = query.Where(r => (r.AssignedTraining != null && r.AssignedTraining.StartedAt != null && r.AssignedTraining.StartedAt.ToString() == request.SearchQuery) ||
                                                         (r.AssignedAssessment != null && r.AssignedAssessment.StartedAt != null && r.AssignedAssessment.StartedAt.ToString() == request.SearchQuery));
                                break;
                        }
                    }
                }

                // Get paginated results
                var result = await query
                    .OrderByDescending(q => q.CreatedAt)
                    .ToPagedResultAsync(request.PageNumber, request.PageSize);

                // An empty page yields NotFound rather than an empty list, and so does a page
                // number beyond the last page.
                if (result.Items.Count == 0)
                {
                    return (ApiResult<PagedResult<RetakeRequestsResponse>>)ApiResult.ResponseNotFound(
                        "No retake requests found on the server!");
                }

                // Map to response
                var retakeRequests = _mapper.Map<List<RetakeRequestsResponse>>(result.Items);

                // Set local time for DateTime fields
                retakeRequests.ForEach(x =>
                {
                    // Mapped timestamps are strings, so each one is parsed back and converted with
                    // the caller's timezone. It is then written three ways: combined date and
                    // time, date only, and time only. For example, date format "dd/MM/yyyy" and
                    // time format "HH:mm" give the combined pattern "dd/MM/yyyy HH:mm". A value
                    // that is null or fails to parse keeps its mapped text.
                    if (x.LastAttemptAt != null && DateTime.TryParse(x.LastAttemptAt, out var lastAttemptUtc))
                    {
                        var localDateTime = _timezoneHelper.ConvertToLocalTime(lastAttemptUtc, userTimezone);
                        x.LastAttemptAt = localDateTime.ToString($"{userDateFormat} {userTimeFormat}");
                        x.LastAttemptAtDate = localDateTime.ToString(userDateFormat);
                        x.LastAttemptAtTime = localDateTime.ToString(userTimeFormat);
                    }
                    // Same parse, convert and three-way formatting for the request time.
                    if (x.RequestedAt != null && DateTime.TryParse(x.RequestedAt, out var requestedUtc))
                    {
                        var localDateTime = _timezoneHelper.ConvertToLocalTime(requestedUtc, userTimezone);
                        x.RequestedAt = localDateTime.ToString($"{userDateFormat} {userTimeFormat}");
                        x.RequestedAtDate = localDateTime.ToString(userDateFormat);
                        x.RequestedAtTime = localDateTime.ToString(userTimeFormat);
                    }
                    // Same treatment for the review time, which is null until the request has been
                    // approved or denied.
                    if (x.ReviewedAt != null && DateTime.TryParse(x.ReviewedAt, out var reviewedUtc))
                    {
                        var localDateTime = _timezoneHelper.ConvertToLocalTime(reviewedUtc, userTimezone);
                        x.ReviewedAt = localDateTime.ToString($"{userDateFormat} {userTimeFormat}");
                        x.ReviewedAtDate = localDateTime.ToString(userDateFormat);
                        x.ReviewedAtTime = localDateTime.ToString(userTimeFormat);
                    }
                });

                // TotalCount, PageNumber and PageSize come from the paged query, so the paging
                // metadata describes the database result and not only the mapped items.
                return ApiResult<PagedResult<RetakeRequestsResponse>>.ResponseSuccess(
                    new PagedResult<RetakeRequestsResponse>(retakeRequests, result.TotalCount, result.PageNumber, result.PageSize));
            }
            catch (Exception ex)
            {
                // Failures from the database, mapping or time conversion all land here; the
                // returned message is the inner exception's message when there is one, else the
                // exception's own message.
                _logger.LogError(ex, "Error in AdminRetakeRequestService: {Message}", ex.Message);
                return (ApiResult<PagedResult<RetakeRequestsResponse>>)ApiResult.ResponseServerError(
                    ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Confirms that the caller still exists and resolves their parent id, then returns
        /// unauthorized when the user record is gone and a plain success message otherwise.
        /// </summary>
        public async Task<ApiResult> GetByIdAsync(Guid id)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var userExists = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
                if (userExists is null)
                {
                    return ApiResult.ResponseUnauthorized(
                        "There is no active user session found. Please log in to continue.");
                }

                // Get parent ID
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                return ApiResult.ResponseSuccess("SUCCESSFULLY");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AdminRetakeRequestService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(
                    ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Grants one extra attempt on a retake request owned by the caller's parent id, records
        /// the reviewer, time and reason, and saves. It then notifies the trainee and the
        /// dashboard. The request must be in neither the Approved nor the Denied state, and the
        /// linked assignment must have no attempts left.
        /// </summary>
        public async Task<ApiResult> ApproveAsync(ApproveRetakeRequest request)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var userExists = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
                if (userExists is null)
                {
                    return ApiResult.ResponseUnauthorized(
                        "There is no active user session found. Please log in to continue.");
                }

                // Get parent ID
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Get the retake request
                var retakeRequest = await _context.RetakeTrainingAssesments
                    .Include(rta => rta.AssignedTraining)
                        .ThenInclude(rta => rta.Training)
                    .Include(rta => rta.AssignedAssessment)
                        .ThenInclude(rta => rta.Assessment)
                    .Include(rta => rta.AssignedTraining)
                        .ThenInclude(rta => rta.AssignedTo)
                    .Include(rta => rta.AssignedAssessment)
                        .ThenInclude(rta => rta.User)
                    .Include(rta => rta.User)
                    .FirstOrDefaultAsync(rta => rta.Id == request.Id && rta.UserId == parentId);

                // The parent-id condition is part of the same query, so a request belonging to
                // another parent is reported as not found rather than as forbidden.
                if (retakeRequest is null)
                {
                    return ApiResult.ResponseNotFound(
                        "Retake request not found or you do not have permission to access it.");
                }

                // Only a request in neither final state can proceed; repeating an approval or a
                // denial gives Conflict.
                if (retakeRequest.Status == RetakeStatus.Denied)
                    return ApiResult.ResponseConflict("Retake request already denied.");

                if (retakeRequest.Status == RetakeStatus.Approved)
                    return ApiResult.ResponseConflict("Retake request already approved.");

                // Update retake request
                retakeRequest.Status = RetakeStatus.Approved;
                // These changes are made in memory before the attempt checks below. If a check
                // returns early, SaveChangesAsync is never reached and nothing is written.
                retakeRequest.ReviewedById = userInfo.Id;
                retakeRequest.ReviewedAt = _dateTimeService.Now;
                retakeRequest.ReviewReason = request.Reason;

                // Set by the switch for the notification text; it stays empty when the type
                // matches no case.
                var trainingTitle = string.Empty;

                // Handle attempt count based on type
                switch (retakeRequest.Type)
                {
                    // A training retake may also carry an assessment id. When that assessment is
                    // found, it decides whether attempts remain; otherwise the training's own
                    // counters decide.
                    case RetakeType.Training:
                        {
                        var assignedTraining = retakeRequest.AssignedTraining;
                        if (assignedTraining is null)
                        {
                            return ApiResult.ResponseNotFound("Assigned training not found for the retake request.");
                        }

                        // AssessmentId is looked up directly as an AssignedAssessment id,
                        // separately from the included AssignedAssessment navigation.
                        AssignedAssessment? assignedAssesment = retakeRequest.AssessmentId.HasValue
                            ? await _context.AssignedAssessments.FirstOrDefaultAsync(q => q.Id == retakeRequest.AssessmentId)
                            : null;
                        
                        // Check if there are remaining attempts
                        if ((assignedAssesment is AssignedAssessment { IsRetakeEnabled: true }) &&
                            assignedAssesment.CurrentAttemptCount < assignedAssesment.MaxAttemptCount)
                        {
                            // For example, an assessment with retakes enabled, MaxAttemptCount 3
                            // and CurrentAttemptCount 1 rejects the request with 2 attempt(s)
                            // left. If the assessment is found but has retakes disabled or no
                            // attempts left, approval goes on without looking at the training
                            // counters.
                            return ApiResult.ResponseBadRequest(
                                $"The requested item still has {assignedAssesment.MaxAttemptCount - assignedAssesment.CurrentAttemptCount} attempt(s) left.");
                        }

                        
                        // The training counters decide only when no assessment was found. Max 2
                        // with Current 1 rejects the request with 1 attempt(s) left, while Current
                        // 2 passes.
                        if (assignedAssesment is null && assignedTraining.CurrentAttemptCount < assignedTraining.MaxAttemptCount)
                        {
                            return ApiResult.ResponseBadRequest(
                                $"The requested item still has {assignedTraining.MaxAttemptCount - assignedTraining.CurrentAttemptCount} attempt(s) left.");
                        }

                        // Falls back to a generic word when the Training navigation is null.
                        trainingTitle = assignedTraining.Training?.Title ?? "Training";

                        // Always increase the MaxAttemptCount so the trainee can do ANOTHER attempt
                        // (Not reset CurrentAttemptCount! They need to continue from where they left off)

                        if (retakeRequest.AssignedTraining is not null)
                        {
                            // With Max 2 and Current 2, this gives Max 3 and leaves exactly one
                            // new attempt.
                            retakeRequest.AssignedTraining.MaxAttemptCount = (retakeRequest.AssignedTraining.MaxAttemptCount) + 1;
                        }

                        if (assignedAssesment is not null)
                        {
                            // The linked assessment is raised by one as well, alongside the
                            // training, and is marked for update.
                            assignedAssesment.MaxAttemptCount = (assignedAssesment.MaxAttemptCount) + 1;
                            _context.Update(assignedAssesment);
                        }
                        // Marks the training assignment modified so that the save below writes the
                        // raised limit.
                        _context.Update(assignedTraining);
                        break;
                    }

                    // Assessment retakes count used attempts from the stored attempt rows rather
                    // than from a current-count field.
                    case RetakeType.Assessment:
                        {
                        // Attempts are included because the check below counts them.
                        var assignedAssessment = await _context.AssignedAssessments
                                .Include(x => x.AssignedAssessmentAttempts)
                                .FirstOrDefaultAsync(aa => aa.Id == retakeRequest.AssessmentId);
                            
                        if (assignedAssessment is null)
                        {
                            return ApiResult.ResponseNotFound("Assigned assessment not found for the retake request.");
                        }

                        // Max 3 with 2 attempt rows rejects the request with 1 attempt(s) left,
                        // while 3 rows pass and Max becomes 4. If the collection is null, the
                        // lifted comparison with a null count is false and approval proceeds.
                        if (assignedAssessment.MaxAttemptCount > assignedAssessment.AssignedAssessmentAttempts?.Count)
                        {
                            return ApiResult.ResponseBadRequest(
                                $"The requested item still has {assignedAssessment.MaxAttemptCount - assignedAssessment.AssignedAssessmentAttempts.Count} attempt(s) left.");
                        }

                        // The Assessment navigation is loaded separately, only to read the title
                        // for the notification.
                        await _context.Entry(assignedAssessment)
                                .Reference(aa => aa.Assessment)
                                .LoadAsync();
                            
                        trainingTitle = assignedAssessment.Assessment?.Title ?? "Assessment";
                        
                        // Increase MaxAttemptCount for additional attempt
                        assignedAssessment.MaxAttemptCount = (assignedAssessment.MaxAttemptCount) + 1;

                        _context.Update(assignedAssessment);
                        break;
                    }
                }
                // Fallback for a type handled by no switch case, so the event still receives a
                // non-empty title.
                if (string.IsNullOrEmpty(trainingTitle))
                {
                    trainingTitle = retakeRequest.Type == RetakeType.Training ? "Training" : "Assessment";
                }

                // Update retake request
                _context.RetakeTrainingAssesments.Update(retakeRequest);
                // The first save commits the status, the review fields and any raised attempt
                // limits before any notification work, so an exception after this point still
                // leaves the approval stored.
                await _context.SaveChangesAsync(CancellationToken.None);

                // Create domain event for retake request approval
                if (retakeRequest.User is not null)
                {
                    // The newest token by CreatedAt for the request's own User is passed with the
                    // event; it is null when that user has no token.
                    var userToken = await _context.Tokens
                        .Where(t => t.UserId == retakeRequest.User.Id)
                        .OrderByDescending(t => t.CreatedAt)
                        .FirstOrDefaultAsync(CancellationToken.None);
                    
                    // The recipient is the assessment's user when present, else the training
                    // assignee, else the request's own User.
                    retakeRequest.AddDomainEvent(new RetakeRequestAccept(retakeRequest.AssignedAssessment?.User ?? retakeRequest.AssignedTraining?.AssignedTo ?? retakeRequest.User, trainingTitle, userToken));
                    // A second save runs after the event is attached to the entity that was
                    // already saved.
                    await _context.SaveChangesAsync(CancellationToken.None);
                    _logger.LogInformation("Created RetakeRequestAccept event for user {UserId}", retakeRequest.User.Id);
                }
                else
                {
                    // Without a request User, no token lookup or event happens, but the approval
                    // is already saved and the method still reports success.
                    _logger.LogWarning("Retake request User is null - cannot create notification");
                }

                // Runs on both branches, only after the decision has been saved.
                await _dashboardRepository.NotifyDashboardUpdateAsync();

                return ApiResult.ResponseSuccess("Retake request approved successfully!");
            }
            catch (Exception ex)
            {
                // Logged with the exception, then returned as a server error carrying the inner
                // message when present.
                _logger.LogError(ex, "Error in AdminRetakeRequestService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(
                    ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Marks a retake request owned by the caller's parent id as Denied, with reviewer, time
        /// and reason. No attempt count changes. Saving, the notification event and the dashboard
        /// refresh then follow the same order as in ApproveAsync.
        /// </summary>
        public async Task<ApiResult> DenyAsync(DenyRetakeRequest request)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                // Same session check as the other methods: a user id with no matching row gives
                // unauthorized.
                var userExists = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
                if (userExists is null)
                {
                    return ApiResult.ResponseUnauthorized(
                        "There is no active user session found. Please log in to continue.");
                }

                // Get parent ID
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Get the retake request
                var retakeRequest = await _context.RetakeTrainingAssesments
                    .Include(rta => rta.AssignedTraining)
                        .ThenInclude(rta => rta.Training)
                    .Include(rta => rta.AssignedAssessment)
                        .ThenInclude(rta => rta.Assessment)
                    .Include(rta => rta.AssignedTraining)
                        .ThenInclude(rta => rta.AssignedTo)
                    .Include(rta => rta.AssignedAssessment)
                        .ThenInclude(rta => rta.User)
                    .Include(rta => rta.User)
                    .FirstOrDefaultAsync(rta => rta.Id == request.Id && rta.UserId == parentId);

                // Not found also covers a request that exists but belongs to a different parent
                // id.
                if (retakeRequest is null)
                {
                    return ApiResult.ResponseNotFound(
                        "Retake request not found or you do not have permission to access it.");
                }

                // The same final-state checks as in approval apply, so a request can move out of
                // the pending state only once.
                if (retakeRequest.Status == RetakeStatus.Denied)
                    return ApiResult.ResponseConflict("Retake request already denied.");

                if (retakeRequest.Status == RetakeStatus.Approved)
                    return ApiResult.ResponseConflict("Retake request already approved.");

                // Update retake request
                retakeRequest.Status = RetakeStatus.Denied;
                // Nothing below can return early before the save, so these review fields are
                // written whenever this point is reached.
                retakeRequest.ReviewedById = userInfo.Id;
                retakeRequest.ReviewedAt = _dateTimeService.Now;
                retakeRequest.ReviewReason = request.Reason;

                // Get training/assessment title for notification event
                var trainingTitle = string.Empty;
                // Titles come from the navigations included in the query, unlike approval, which
                // loads the assessment's title separately. Types other than Training and
                // Assessment fall back to the enum's name text.
                if (retakeRequest.Type == RetakeType.Training)
                {
                    trainingTitle = retakeRequest.AssignedTraining?.Training?.Title ?? "Training";
                }
                else if (retakeRequest.Type == RetakeType.Assessment)
                {
                    trainingTitle = retakeRequest.AssignedAssessment?.Assessment?.Title ?? "Assessment";
                }
                else
                {
                    trainingTitle = retakeRequest.Type.ToString()!;
                }

                _context.RetakeTrainingAssesments.Update(retakeRequest);
                // Saves the denial before the event work, so it persists even if the notification
                // steps throw.
                await _context.SaveChangesAsync(CancellationToken.None);

                // Create domain event for retake request denial
                if (retakeRequest.User is not null)
                {
                    // Looks up the newest token of the request's own User; the event receives null
                    // when there is none.
                    var userToken = await _context.Tokens
                        .Where(t => t.UserId == retakeRequest.User.Id)
                        .OrderByDescending(t => t.CreatedAt)
                        .FirstOrDefaultAsync(CancellationToken.None);
                    
                    // Recipient precedence matches approval: assessment user, then training
                    // assignee, then the request's User.
                    retakeRequest.AddDomainEvent(new RetakeRequestDeclined(retakeRequest.AssignedAssessment?.User ?? retakeRequest.AssignedTraining?.AssignedTo ?? retakeRequest.User, trainingTitle, userToken));
                    // The second save follows the event being attached to the entity that was
                    // already saved.
                    await _context.SaveChangesAsync(CancellationToken.None);
                    _logger.LogInformation("Created RetakeRequestDeclined event for user {UserId}", retakeRequest.User.Id);
                }
                else
                {
                    // The denial stays saved and success is still returned when no notification
                    // can be made.
                    _logger.LogWarning("Retake request User is null - cannot create notification");
                }

                // Dashboard refresh runs whether or not an event was created.
                await _dashboardRepository.NotifyDashboardUpdateAsync();

                return ApiResult.ResponseSuccess("Retake request denied successfully!");
            }
            catch (Exception ex)
            {
                // Any failure is logged and returned as a server error; a denial saved before the
                // failure is not rolled back here.
                _logger.LogError(ex, "Error in AdminRetakeRequestService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(
                    ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
