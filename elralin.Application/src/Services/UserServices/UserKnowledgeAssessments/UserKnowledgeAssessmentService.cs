/*
 * Serves a signed-in user's knowledge assessments: it lists the ones visible to them, opens one
 * for an attempt, scores a submitted attempt and shows the results of the latest attempt. Each
 * public method first loads the current user's row and returns Unauthorized if none exists. Each
 * also wraps its work in a catch that logs the exception and returns a server error carrying the
 * inner message when present. The list is scoped to assessments owned by the user's parent id and
 * reaches the user through direct, team, department or location assignment, or through assigned
 * trainings and learning paths. Opening an assessment stamps StartedAt on the user's assignment,
 * and submitting measures time taken from that stamp, so the detail call is expected before a
 * submit.
 */
using AutoMapper;
using Google.Cloud.Storage.V1;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.TrainingCategoryInfo;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Domain.Entities.CategoryAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Repositories;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using elralin.Application.Requests.UserRequests.UserKnowldege;
using elralin.Application.Responses.UserResponses;
using elralin.Application.Services.UserServices.TrainingServices;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Shared.Extensions;


namespace elralin.Application.Services.UserServices.UserKnowledgeAssessments
{
    /// <summary>
    /// Stateless apart from its injected dependencies; every result is built from fresh database
    /// reads through the shared context.
    /// </summary>
    public class UserKnowledgeAssessmentService : IUserKnowledgeAssessmentService, IAppService
    {
        #region feilds

        private readonly IDateTimeService _dateTimeService;
        private readonly IHashService _hashService;
        private readonly ITokenClaimsService _tokenClaimsService;
        private readonly ICurrentUserProvider _currentUser;
        /// <summary>
        /// One EF Core context serves every method, and the list path also queries it once per
        /// response row inside CreateAssessmentResponse.
        /// </summary>
        private readonly DatabaseContext _context;
        private readonly IConfiguration _configuration;
        private readonly IFileStorageService _fileStorage;
        private readonly IMapper _mapper;
        private readonly elralin.Application.Interfaces.common.IMediaAttachmentUploadService _media;
        private readonly IJWTService _jwtToken;
        private readonly ITimezoneHelper _timezoneHelper;
        /// <summary>
        /// Resolves the parent id that GetAllAsync uses to scope teams, departments, locations and
        /// assessments to a single owning account.
        /// </summary>
        private readonly IExtractParentService _extractParent;
        private readonly IDashboardRepository _dashboardRepository;
        private readonly ILogger<UserKnowledgeAssessmentService> _logger;
        /// <summary>
        /// Maps a training category to metadata whose DisplayName becomes the related-item type
        /// label shown in list rows.
        /// </summary>
        private readonly ITrainingCategoryMetadataFactory _metadataFactory;

        public UserKnowledgeAssessmentService(
            IDateTimeService dateTimeService,
            IHashService hashService,
            ITokenClaimsService tokenClaimsService,
            ICurrentUserProvider currentUser,
            DatabaseContext context,
            IConfiguration configuration,
            IFileStorageService fileStorage,
            IMapper mapper,
            elralin.Application.Interfaces.common.IMediaAttachmentUploadService media,
            IJWTService jwtToken, ITimezoneHelper timezoneHelper,
            IExtractParentService extractParent, IDashboardRepository dashboardRepository,
            ILogger<UserKnowledgeAssessmentService> logger, ITrainingCategoryMetadataFactory metadataFactory)
        {
            _dateTimeService = dateTimeService;
            _hashService = hashService;
            _tokenClaimsService = tokenClaimsService;
            _currentUser = currentUser;
            _context = context;
            _configuration = configuration;
            _fileStorage = fileStorage;
            _mapper = mapper;
            _jwtToken = jwtToken;
            _timezoneHelper = timezoneHelper;
            _extractParent = extractParent;
            _media = media;
            _dashboardRepository = dashboardRepository;
            _logger = logger;
            _metadataFactory = metadataFactory;
        }

        #endregion

        /// <summary>
        /// Builds the user's assessment list in stages. It resolves team, department and location
        /// membership, gathers assessment ids from learning paths and assigned trainings, then
        /// loads the matching assessments. Each assessment is expanded into one row per related
        /// item, and the rows are filtered, sorted and paged in memory. The total record count
        /// reflects the filtered rows, not the database rows.
        /// </summary>
        public async Task<ApiResult<PagedResult<UserKnowledgeAssessmentListResponse>>> GetAllAsync(
            GetAllKnowledgeAssessmentRequest request)
        {
            try
            {
                // Timezone and the date and time formats from the token are passed into every row
                // so that attempt and assignment dates render in the user's local form.
                var userTimezone = _jwtToken.ExtractTimezone();
                var userDateFormat = _jwtToken.ExtractDateFormat();
                var userTimeFormat = _jwtToken.ExtractTimeFormat();

                var userInfo = _currentUser.GetCurrentUser();
                // The current user row is re-read from the database because
                // CreateAssessmentResponse needs its Id to find the matching assignment.
                var user = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
                if (user is null)
                    return ApiResult<PagedResult<UserKnowledgeAssessmentListResponse>>.ResponseUnauthorized(
                        "There is no active user session found. Please log in to continue.");

                // Teams, departments, locations and assessments are only counted when their UserId
                // equals this parent id, so membership in another account's groups is ignored.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Get teams user is member of
                var teamIds = await _context.Teams
                    .Include(q => q.TeamUsers.Where(tu => tu.UserId == userInfo.Id))
                    .Where(q => q.UserId == parentId && q.IsDeleted == false &&
                                q.TeamUsers.Any(tu => tu.UserId == userInfo.Id))
                    .Select(q => q.Id)
                    .ToListAsync();

                // Get departments the user's teams are connected to
                var departmentIds = await _context.Departments
                    .Include(q => q.DepartmentTeams.Where(dt => teamIds.Contains(dt.TeamId)))
                    .Where(q => q.UserId == parentId && q.IsDeleted == false &&
                                q.DepartmentTeams.Any(dt => teamIds.Contains(dt.TeamId)))
                    .Select(q => q.Id)
                    .ToListAsync();

                // Get locations the user's departments are connected to or user is directly assigned to
                var locationIds = await _context.Locations
                    .Include(q => q.DepartmentLocations.Where(ld => departmentIds.Contains(ld.DepartmentId)))
                    .Include(q => q.UserLocations.Where(ul => ul.UserId == userInfo.Id))
                    .Where(q => q.UserId == parentId && q.IsDeleted == false &&
                                (q.DepartmentLocations.Any(ld => departmentIds.Contains(ld.DepartmentId)) ||
                                 q.UserLocations.Any(ul => ul.UserId == userInfo.Id)))
                    .Select(q => q.Id)
                    .ToListAsync();

                // Get learning paths that the user is assigned to and extract their assessment IDs
                var learningPathsAssessmentIds = await _context.UserLearnings
                    .Include(x => x.LearningPath)
                    .Where(x => x.UserId == userInfo.Id && x.LearningPath.AssessmentId.HasValue)
                    .Select(x => x.LearningPath.AssessmentId.Value)
                    .Distinct()
                    .ToListAsync();

                // Joins the user's non-deleted assigned trainings to non-deleted trainings that
                // carry an AssessmentId, yielding each such assessment id once.
                var assessmentIdsFromAssignedTrainings = await _context.AssignedTrainings
                    // Assigned to the current user (and not deleted)
                    .Where(at => at.AssignedToId == userInfo.Id && !at.IsDeleted)
                    // Join to the Training to get the AssessmentId
                    .Join(_context.Trainings
                            .Where(t => t.AssessmentId != null && !t.IsDeleted),
                        at => at.TrainingId,
                        t => t.Id,
                        (at, t) => t.AssessmentId.Value)
                    .Distinct()
                    .ToListAsync();


                // Each assignment branch only applies when the assessment's AssigneeType matches
                // it. For example, a Team-type assessment is not picked up through a
                // UserAssessments row. The last two branches bypass AssigneeType entirely, so
                // training- and learning-path-linked assessments appear whatever their type.
                var query = _context.Assessments
                    .Include(q => q.AssessmentQuestions)
                    .Include(q => q.LinkedTrainings.Where(lt => !lt.IsDeleted))
                    .Include(q => q.LearningPaths.Where(lp => !lp.IsDeleted))
                    .Include(q => q.CreatedBy)
                    .Include(q => q.KnowledgeAssessmentCategories)
                    .ThenInclude(kac => kac.Category)
                    .Include(q => q.UserAssessments)
                    .Include(q => q.TeamAssessments)
                    .Include(q => q.DepartmentAssessments)
                    .Include(q => q.LocationAssessments)
                    .Where(q => q.UserId == parentId)
                    .Where(q =>
                        // Direct user assignment
                        (q.AssigneeType == TrainingAssigneeTypeEnum.User && q.UserAssessments != null &&
                         q.UserAssessments.Any(ut => ut.UserId == userInfo.Id)) ||

                        // Team assignment
                        (q.AssigneeType == TrainingAssigneeTypeEnum.Team && q.TeamAssessments != null &&
                         q.TeamAssessments.Any(tt => teamIds.Contains(tt.TeamId))) ||

                        // Department assignment
                        (q.AssigneeType == TrainingAssigneeTypeEnum.Department && q.DepartmentAssessments != null &&
                         q.DepartmentAssessments.Any(dt => departmentIds.Contains(dt.DepartmentId))) ||

                        // Location assignment
                        (q.AssigneeType == TrainingAssigneeTypeEnum.Location && q.LocationAssessments != null &&
                         q.LocationAssessments.Any(la => locationIds.Contains(la.LocationId))) ||

                        // Include assessments from assigned trainings
                        assessmentIdsFromAssignedTrainings.Contains(q.Id) ||
                        // Include assessments from user's assigned learning paths
                        learningPathsAssessmentIds.Contains(q.Id)
                    );

                // Search filter
                if (!string.IsNullOrEmpty(request.SearchQuery) &&
                    request.QueryType != UserKnowledgeAssessmentQueryType.All &&
                    request.QueryType == UserKnowledgeAssessmentQueryType.AssessmentName)
                {
                    // Database-side title filter that narrows the query before loading; a second,
                    // case-insensitive pass after expansion also matches related item names.
                    query = query.Where(r => r.Title.Contains(request.SearchQuery));
                }

                // Execute query
                var assessments = await query
                    .OrderByDescending(q => q.CreatedAt)
                    .ToListAsync();

                // NotFound is only returned when nothing matches before the in-memory search and
                // status filters. If those later filters remove every row, the result is instead a
                // success with an empty page.
                if (assessments.Count == 0)
                    return ApiResult<PagedResult<UserKnowledgeAssessmentListResponse>>.ResponseNotFound(
                        "No assessments found on the server!");

                // Get assessment IDs for efficient queries
                var assessmentIds = assessments.Select(a => a.Id).ToList();

                // Get trainings that link to these assessments by AssessmentId
                var trainingsWithAssessmentId = await _context.AssignedTrainings
                    .Include(x => x.Training)
                    .Where(t => t.Training.AssessmentId.HasValue &&
                                assessmentIds.Contains(t.Training.AssessmentId.Value) &&
                                !t.IsDeleted && t.AssignedToId == userInfo.Id)
                    .ToListAsync();

                // Rows are one per assessment and related item pair, so a single assessment linked
                // to two trainings produces two list entries.
                var responses = new List<UserKnowledgeAssessmentListResponse>();

               
                foreach (var assessment in assessments)
                {
                    // Related items come from linked trainings, learning paths and the user's
                    // assigned trainings that point at this assessment; see GetRelatedItems for
                    // the order and duplicate rules.
                    var relatedItems = GetRelatedItems(assessment, trainingsWithAssessmentId);

                    // If truly standalone (no related items)
                    if (relatedItems.Count == 0)
                    {
                        // With no related item, the row has null item id and name and the type
                        // label "Standalone".
                        var response = CreateAssessmentResponse(assessment, null, null, "Standalone", user,
                            userTimezone, userDateFormat, userTimeFormat);
                        responses.Add(response);
                    }
                    else
                    {
                        // Create separate entry for each related item
                        foreach (var relatedItem in relatedItems)
                        {
                            // Each row carries the same assessment data and progress but a
                            // different related item id, name and type.
                            var response = CreateAssessmentResponse(
                                assessment,
                                relatedItem.ItemId,
                                relatedItem.ItemName,
                                relatedItem.ItemType,
                                user,
                                userTimezone,
                                userDateFormat,
                                userTimeFormat);

                            responses.Add(response);
                        }
                    }
                }

                // Apply search filter to final responses
                if (!string.IsNullOrEmpty(request.SearchQuery) &&
                    request.QueryType == UserKnowledgeAssessmentQueryType.AssessmentName)
                {
                    // Case-insensitive match against the assessment title or the related item
                    // name, so searching a training's title also returns the assessment rows tied
                    // to it.
                    responses = responses.Where(r =>
                        (r.Title != null && r.Title.Contains(request.SearchQuery, StringComparison.OrdinalIgnoreCase)) ||
                        (r.RelatedItemName != null && r.RelatedItemName.Contains(request.SearchQuery,
                            StringComparison.OrdinalIgnoreCase))
                    ).ToList();
                }

                // Apply status filter at the end, after Status is calculated
                if (request.Status != KnowledgeAssessmentStatusFilterEnum.All)
                {
                    // Status filtering runs on the Status string that CreateAssessmentResponse set
                    // from the assignment's ProgressStatus enum name or from the "Not Started"
                    // default.
                    switch (request.Status)
                    {
                        case KnowledgeAssessmentStatusFilterEnum.Completed:
                            responses = responses.Where(r => string.Equals(r.Status, "Completed", StringComparison.OrdinalIgnoreCase)).ToList();
                            break;
                        case KnowledgeAssessmentStatusFilterEnum.Failed:
                            responses = responses.Where(r => string.Equals(r.Status, "Failed", StringComparison.OrdinalIgnoreCase)).ToList();
                            break;
                        case KnowledgeAssessmentStatusFilterEnum.InProgress:
                            responses = responses.Where(r => string.Equals(r.Status, "InProgress", StringComparison.OrdinalIgnoreCase)).ToList();
                            break;
                        case KnowledgeAssessmentStatusFilterEnum.NotStarted:
                            // Not Started covers both the default text written when the user has
                            // no assignment row and a "Pending" status name.
                            responses = responses.Where(r => string.Equals(r.Status, "Not Started", StringComparison.OrdinalIgnoreCase) ||
                                                            string.Equals(r.Status, "Pending", StringComparison.OrdinalIgnoreCase)).ToList();
                            break;
                    }
                }

                // The count is taken after all filters and before paging, so it is the number of
                // rows across all pages.
                var totalRecords = responses.Count;
                var pageNumber = request.PageNumber;
                var pageSize = request.PageSize;

                // Rows are sorted by the formatted LastAttemptedAtDate string descending and then
                // by title. Paging skips (PageNumber - 1) * PageSize rows; for example, page 3
                // with size 10 skips 20 rows and takes rows 21 to 30.
                return ApiResult<PagedResult<UserKnowledgeAssessmentListResponse>>.ResponseSuccess(new PagedResult<UserKnowledgeAssessmentListResponse>(
                    responses.OrderByDescending(r => r.LastAttemptedAtDate)
                    .ThenBy(r => r.Title)
                    .Skip((pageNumber - 1) * pageSize)  // Calculates the number of records to skip
                    .Take(pageSize)  // Takes only the records for the current page
                    .ToList(),  // Converts to a list
                    totalRecords,
                    pageNumber,
                    pageSize
                ));
            }
            catch (Exception ex)
            {
                // The catch covers every query above, so any database or mapping exception becomes
                // a logged server error instead of propagating.
                _logger.LogError(ex, "Error in UserKnowledgeAssessmentService: {Message}", ex.Message);
                return ApiResult<PagedResult<UserKnowledgeAssessmentListResponse>>.ResponseServerError(ex.InnerException?.Message ??   ex.Message);
            }
        }

        /// <summary>
        /// Opens one assessment for answering. It returns the questions and answer options in
        /// display order together with the last attempt's score and the total possible score. It
        /// refuses with a bad request when no assignment exists for this user or when the attempt
        /// limit is reached. On success it records the start time used later by
        /// SubmitAssessmentResponseAsync.
        /// </summary>
        public async Task<ApiResult<UserKnowledgeAssessmentDetailResponse>> GetByIdAsync(Guid assessmentId)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
                if (user is null)
                    return ApiResult<UserKnowledgeAssessmentDetailResponse>.ResponseUnauthorized(
                        "There is no active user session found. Please log in to continue.");

                await _extractParent.GetParentIdAsync(userInfo.Id);

                // Questions are ordered by Index and each question's answer options by Label, so
                // the mapped response keeps that presentation order.
                var assessment = _context.Assessments.Where(x => x.Id == assessmentId)
                    .Include(x => x.AssessmentQuestions.OrderBy(q => q.Index)).ThenInclude(x => x.QuestionAnswers.OrderBy(q=>q.Label))
                    .Include(q => q.UserAssessments)
                    .FirstOrDefault();

                if (assessment == null)
                    return ApiResult<UserKnowledgeAssessmentDetailResponse>.ResponseNotFound(
                        "No assessment found on the server!");

                // If the user has several assignments for the same assessment, the most recently
                // created one is used.
                var assignedAssessment = await _context.AssignedAssessments
                    .Include(x => x.AssignedAssessmentAttempts)
                    .Where(q => q.AssessmentId == assessmentId && q.UserId == userInfo.Id).OrderByDescending(x=> x.CreatedAt)
                    .FirstOrDefaultAsync();

                if (assignedAssessment is null)
                    return ApiResult<UserKnowledgeAssessmentDetailResponse>.ResponseBadRequest(
                        $"Such Assigned Assessment not found! Assessment Id {assessmentId}");

                // The newest attempt by CreatedAt supplies ObtainedScore; with no attempts yet the
                // score is reported as 0.
                var attempt = await _context.AssignedAssessmentAttempts
                    .Where(x => x.AssignedAssessmentId == assignedAssessment.Id)
                    .OrderByDescending(x => x.CreatedAt)
                    .FirstOrDefaultAsync();

                // Once the stored attempt count reaches MaxAttemptCount the assessment is closed.
                // For example, with a maximum of 3 and 3 attempts, the user gets a bad request
                // that still carries total and obtained scores, and StartedAt is not touched.
                if (assignedAssessment.MaxAttemptCount <= assignedAssessment.AssignedAssessmentAttempts.Count)
                {
                    var errorMessage =
                        $"You’ve tried {assignedAssessment.AssignedAssessmentAttempts.Count} times but haven’t passed the assessment yet. " +
                        $"We know it’s challenging, let’s work together to help you succeed.\n ";

                    return ApiResult<UserKnowledgeAssessmentDetailResponse>.ResponseBadRequest(new UserKnowledgeAssessmentDetailResponse{TotalScore=assessment.AssessmentQuestions.Sum(x=> x.Score),ObtainedScore = attempt != null?attempt.Score:0}, errorMessage);
                        
                }

                // TotalScore is summed from the question scores of the assessment itself, not read
                // from the assignment row.
                var response = _mapper.Map<UserKnowledgeAssessmentDetailResponse>(assessment);
                response.ObtainedScore = attempt != null ? attempt.Score : 0;
                response.TotalScore = assessment.AssessmentQuestions.Sum(x => x.Score);
                // Every successful open overwrites StartedAt, so the time taken recorded on submit
                // runs from the most recent open, not from the first.
                assignedAssessment.StartedAt = _dateTimeService.Now;

                // Saving here persists the start stamp before the response is returned.
                _context.AssignedAssessments.Update(assignedAssessment);
                await _context.SaveChangesAsync();

                return ApiResult<UserKnowledgeAssessmentDetailResponse>.ResponseSuccess(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in UserKnowledgeAssessmentService: {Message}", ex.Message);
                return ApiResult<UserKnowledgeAssessmentDetailResponse>.ResponseServerError(ex.InnerException?.Message ??   ex.Message);
            }
        }

        /// <summary>
        /// Scores a submission and records it as a new attempt. It loads the user's assignment,
        /// checks the attempt limit, grades each answered question, and sets pass or fail against
        /// PassingPercentage. It then updates the assignment's progress status and best score,
        /// saves, notifies the dashboard, and returns the attempt summary.
        /// </summary>
        public async Task<ApiResult<PostAssessmentResponse>> SubmitAssessmentResponseAsync(
            SubmitAssessmentRequest request)
        {
            try
            {
                var userTimezone = _jwtToken.ExtractTimezone();
                var userDateFormat = _jwtToken.ExtractDateFormat();
                var userTimeFormat = _jwtToken.ExtractTimeFormat();

                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
                if (user is null)
                    return ApiResult<PostAssessmentResponse>.ResponseUnauthorized(
                        "There is no active user session found. Please log in to continue.");
                
                await _extractParent.GetParentIdAsync(userInfo.Id);
                // Unlike GetByIdAsync this takes the first matching assignment without ordering by
                // CreatedAt.
                var assignedAssessment = await _context.AssignedAssessments.Where(q =>
                        q.AssessmentId == request.AssessmentId && q.UserId == userInfo.Id)
                    .Include(x=> x.AssignedAssessmentAttempts)
                    .FirstOrDefaultAsync();
                if (assignedAssessment is null)
                    return ApiResult<PostAssessmentResponse>.ResponseBadRequest("Invalid assessment id provided!");

                // The limit check uses the attempts stored before this submission; with a maximum
                // of 3 and 2 stored attempts, one more submission is accepted.
                if (assignedAssessment.MaxAttemptCount <= assignedAssessment.AssignedAssessmentAttempts.Count)
                    return ApiResult<PostAssessmentResponse>.ResponseBadRequest(
                        "You have no attempts remaining for this assessment.");

                // CompletedAt is set before the attempt is built because TimeTaken is computed
                // from CompletedAt minus the StartedAt stamped by GetByIdAsync.
                assignedAssessment.CompletedAt = _dateTimeService.Now;
                // Grading reads the assessment's questions and correct answers from the database;
                // the request supplies only the user's answers.
                var newScores = await CalculateScoreAndAssessmentHistoryAsync(request);

                // Pass when score * 100 / TotalScore reaches PassingPercentage. For example, 7 *
                // 100 / 10 = 70 passes a threshold of 70. A TotalScore of 0 is replaced by 1 so
                // the division cannot fail. Attempt numbers continue from the stored count.
                var newAttempt = new AssignedAssessmentAttempts()
                {
                    Score = newScores.Sum(x => x.Score),
                    TimeTaken = (assignedAssessment.CompletedAt.Value - assignedAssessment.StartedAt.Value).FormatTimeTaken(),
                    Status = newScores.Sum(x => x.Score) * 100 / (assignedAssessment.TotalScore == 0? 1 : assignedAssessment.TotalScore) >= assignedAssessment.PassingPercentage ? AssessmentStatusEnum.Pass : AssessmentStatusEnum.Fail,
                    Attempt = assignedAssessment.AssignedAssessmentAttempts.Count + 1,
                    CreatedAt = _dateTimeService.Now,
                    AssessmentResults = newScores,
                    AssignedAssessment = assignedAssessment
                };
                var assessmentAttempt = newAttempt;
                // Adding the attempt, with its AssessmentResults and its AssignedAssessment
                // navigation set, queues the new rows for insert in the single SaveChangesAsync
                // below.
                _context.AssignedAssessmentAttempts.Add(assessmentAttempt);
                // A pass completes the assignment. A fail marks it Failed once the attempt count
                // has reached MaxAttemptCount, and otherwise leaves it InProgress so the user can
                // retry.
                if (assessmentAttempt.Status == AssessmentStatusEnum.Pass)
                {
                    assignedAssessment.ProgressStatus = TrainingProgressStatus.Completed;
                }
                else if (assessmentAttempt.Status == AssessmentStatusEnum.Fail &&
                         assignedAssessment.MaxAttemptCount <= assignedAssessment.AssignedAssessmentAttempts.Count)
                {
                    assignedAssessment.ProgressStatus = TrainingProgressStatus.Failed;
                }
                
                else if (assessmentAttempt.Status == AssessmentStatusEnum.Fail &&
                         assignedAssessment.MaxAttemptCount > assignedAssessment.AssignedAssessmentAttempts.Count)
                {
                    assignedAssessment.ProgressStatus = TrainingProgressStatus.InProgress;
                }

                // ObtainedScore keeps the highest score across the assignment's attempts, so a
                // weaker retry does not lower it.
                assignedAssessment.ObtainedScore = assignedAssessment.AssignedAssessmentAttempts.Max(x => x.Score);
                _context.Update(assignedAssessment);
                await _context.SaveChangesAsync();
                
                // Dashboard update notification
                await _dashboardRepository.NotifyDashboardUpdateAsync();
                // Reports the new attempt's score, time and status alongside the assignment's
                // totals. RemainingAttempts is MaxAttemptCount minus the attempt count held in the
                // collection, and the attempt time is converted into the user's timezone.
                return ApiResult<PostAssessmentResponse>.ResponseSuccess(new PostAssessmentResponse
                {
                    Score = assessmentAttempt.Score,
                    TimeTaken = assessmentAttempt.TimeTaken,
                    Status = assessmentAttempt.Status,
                    TotalScore = assignedAssessment.TotalScore,
                    TotalAttempts = assignedAssessment.MaxAttemptCount,
                    RemainingAttempts = (assignedAssessment.MaxAttemptCount - (assignedAssessment.AssignedAssessmentAttempts.Count)),
                    RetakeDelay = assignedAssessment.RetakeDelay,
                    LastAttemptedAt = _timezoneHelper.ConvertToLocalTime(assessmentAttempt.CreatedAt, userTimezone).ToString(),
                    AttemptId = assessmentAttempt.Id
                });
            }
            catch (Exception ex)
            {
                // Any failure in grading, saving or notifying ends here, so a save that succeeded
                // before a later failure is still reported as a server error.
                _logger.LogError(ex, "Error in UserKnowledgeAssessmentService: {Message}", ex.Message);
                return ApiResult<PostAssessmentResponse>.ResponseServerError(ex.InnerException?.Message ??   ex.Message);
            }
        }

        /// <summary>
        /// Grades each answer in the request against the stored assessment and returns one
        /// AssessmentResult per distinct question. The results are unsaved; the caller attaches
        /// them to the new attempt.
        /// </summary>
        private async Task<List<AssessmentResult>> CalculateScoreAndAssessmentHistoryAsync(
            SubmitAssessmentRequest request)
        {

            var result = new List<AssessmentResult>();
            // Questions are loaded with their answer options because an answer can be given either
            // as text or as the id of an option.
            var assessment = _context.Assessments.Where(x => x.Id == request.AssessmentId)
                .Include(x => x.AssessmentQuestions).ThenInclude(x => x.QuestionAnswers)
                .FirstOrDefault();
            // Answers for questions not in this assessment are dropped, and if a question id
            // appears twice only its first answer is graded.
            foreach (var question in request.AssessmentQuestions.Where(q => assessment.AssessmentQuestions.Any(x => x.Id == q.QuestionId)).DistinctBy(q => q.QuestionId))
            {
                // The Where filter above guarantees the question exists in the loaded assessment.
                var respectiveQuestion = assessment.AssessmentQuestions.Where(x => x.Id == question.QuestionId).FirstOrDefault()!;
                // An answer is correct when its text equals CorrectAnswer, or when its AnswerId
                // parses to the Id of the option whose Label equals CorrectAnswer. So
                // CorrectAnswer serves as an option label for choice questions and as exact
                // expected text otherwise.
                var isCorrect = respectiveQuestion.CorrectAnswer == question.AnswerText 
                                || (!string.IsNullOrEmpty(question.AnswerId) 
                                    && respectiveQuestion.QuestionAnswers.Where(x => x.Label == respectiveQuestion.CorrectAnswer).FirstOrDefault()!.Id == Guid.Parse(question.AnswerId));


                // The stored Answer is the submitted text, or the chosen option's Title when no
                // text was sent. Score is the question's full score if correct and 0 otherwise;
                // there is no partial credit.
                var newResult = new AssessmentResult()
                {
                    AssessmentQuestionId = respectiveQuestion.Id,
                    Answer = string.IsNullOrEmpty(question.AnswerText) ?respectiveQuestion.QuestionAnswers.Where(x=> x.Id == Guid.Parse(question.AnswerId)).FirstOrDefault()!.Title : question.AnswerText,
                    IsCorrect = isCorrect,
                    Score = (isCorrect ? respectiveQuestion.Score : 0),
                    CreatedAt = _dateTimeService.Now
                };

                result.Add(newResult);
            }

            return result;
        }

        /// <summary>
        /// Returns a single related-item label for an assessment, taking the first source that
        /// applies. The order is a non-deleted linked training's category name, then "Learning
        /// Path", then a matching training's category name, and finally "Standalone".
        /// </summary>
        private string DetermineRelatedItem(Assessment assessment,
                                            List<Training> trainingsWithAssessmentId)
        {
            // 1. Check if assessment has LinkedTrainings (assessment created from training)
            if (assessment.LinkedTrainings != null &&
                assessment.LinkedTrainings.Any(lt => !lt.IsDeleted))
            {
                // Only the first non-deleted linked training decides the label, even if several
                // are linked.
                var linkedTraining = assessment.LinkedTrainings.FirstOrDefault(lt => !lt.IsDeleted);
                if (linkedTraining != null)
                    return _metadataFactory.GetMetadata(linkedTraining.Category).DisplayName;
            }

            // 2. Check if assessment has LearningPaths (assessment created from learning path)
            if (assessment.LearningPaths != null &&
                assessment.LearningPaths.Any(lp => !lp.IsDeleted))
                return "Learning Path";

            // 3. Check if a training links to this assessment by AssessmentId
            var trainingFromAssessmentId = trainingsWithAssessmentId
                .FirstOrDefault(t => t.AssessmentId == assessment.Id && !t.IsDeleted);
            // Step 3 is reached only when no linked training or learning path exists, so the label
            // comes from a training that points at this assessment through its AssessmentId.
            if (trainingFromAssessmentId != null)
                return _metadataFactory.GetMetadata(trainingFromAssessmentId.Category).DisplayName;

            // 4. Default to Standalone
            return "Standalone";
        }

        /// <summary>
        /// Shows the latest attempt's per-question results for an assessment assigned to the
        /// current user, along with the attempt's status and score and the total number of attempts
        /// made.
        /// </summary>
        public async Task<ApiResult<UserKnowledgeAssessmentResultDetailResponse>> GetResultDetailAsync(Guid assessmentId)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users.FirstOrDefaultAsync(q => q.Id == userInfo.Id);
                if (user is null)
                    return ApiResult<UserKnowledgeAssessmentResultDetailResponse>.ResponseUnauthorized(
                        "There is no active user session found. Please log in to continue.");

                // Attempts are loaded with their results and each result's question so that
                // titles, indexes and question types are available without further queries.
                var assignedAssessment = await _context.AssignedAssessments
                    .Include(a => a.AssignedAssessmentAttempts)
                    .ThenInclude(x => x.AssessmentResults)
                    .ThenInclude(r => r.AssessmentQuestion)
                    .Where(a => a.AssessmentId == assessmentId && a.UserId == userInfo.Id)
                    .FirstOrDefaultAsync();

                // NotFound covers both an assessment that does not exist and one that is not
                // assigned to this user.
                if (assignedAssessment is null)
                    return ApiResult<UserKnowledgeAssessmentResultDetailResponse>.ResponseNotFound(
                        "Assessment not found or not assigned to you.");

                // A null attempts collection is treated as empty so the next check can report "not
                // attempted" instead of throwing.
                var attempts = assignedAssessment.AssignedAssessmentAttempts?
                    .OrderByDescending(x => x.Attempt).ToList() ?? new List<AssignedAssessmentAttempts>();

                // The latest attempt is the one with the highest Attempt number, not the newest
                // CreatedAt.
                var latestAttempt = attempts.FirstOrDefault();
                if (latestAttempt is null)
                    return ApiResult<UserKnowledgeAssessmentResultDetailResponse>.ResponseNotFound(
                        "You have not attempted this assessment yet.");

                // Attempt in the response is the number of attempts made, not the number of the
                // attempt being shown.
                var attemptsCount = attempts.Count;

                // Map AssessmentResults -> DTO
                var items = (latestAttempt.AssessmentResults ?? Array.Empty<AssessmentResult>())
                    .OrderBy(r => r.AssessmentQuestion?.Index ?? 0)
                    .Select((r, i) =>
                    {
                        // Fallback if Index isn't set
                        var q = r.AssessmentQuestion;
                        // Uses the question's Index when it is positive and otherwise the 1-based
                        // position after sorting. For example, the third result with Index 0 is
                        // shown as "Q 3".
                        var displayIndex = (q?.Index ?? 0) > 0 ? q!.Index : (i + 1);
                        // A result whose question did not load still produces a row, with an empty
                        // title.
                        var title = q?.Title ?? "";

                        // Optional status for Shorthand questions
                        var status = q?.QuestionType == QuestionTypeEnum.TextType
                            ? "Optional"
                            : (r.IsCorrect ? "Correct" : "Wrong");

                        // TextType questions are labelled "Optional" whatever their IsCorrect
                        // value, while all other question types show Correct or Wrong.
                        return new UserKnowledgeAssessmentQuestionResultResponse
                        {
                            QuestionStatus = status,
                            QuestionTitle = $"Q {displayIndex} — {title}",
                            Answer = r.Answer ?? "",
                            Score = r.Score
                        };
                    })
                    .ToList();

                return ApiResult<UserKnowledgeAssessmentResultDetailResponse>.ResponseSuccess(
                    new UserKnowledgeAssessmentResultDetailResponse
                    {
                        Status = latestAttempt.Status.ToString(),
                        Attempt = attemptsCount,
                        TotalScore = latestAttempt.Score,
                        AssessmentResults = items
                    });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in UserKnowledgeAssessmentService.GetResultDetailAsync: {Message}", ex.Message);
                return ApiResult<UserKnowledgeAssessmentResultDetailResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// One list row's related item: its id and title, plus a type label that is a category
        /// display name, "Learning Path" or "Standalone".
        /// </summary>
        private class RelatedItemInfo
        {
            public Guid ItemId { get; set; }
            public string ItemName { get; set; }
            public string ItemType { get; set; }
        }

        // Helper method to get all related items for an assessment
        private List<RelatedItemInfo> GetRelatedItems(Assessment assessment,
                                                      List<AssignedTraining> trainingsWithAssessmentId)
        {
            // Collects related items in a fixed order: non-deleted linked trainings first, then
            // non-deleted learning paths, then trainings from the user's assignments that point at
            // this assessment.
            var relatedItems = new List<RelatedItemInfo>();
            // Only training ids are recorded here, so a training both linked and assigned appears
            // once; learning paths are added without this check.
            var addedItems = new HashSet<Guid>(); // Track added items to avoid duplicates

            // 1. Check if assessment has LinkedTrainings (assessment created from trainings)
            if (assessment.LinkedTrainings != null &&
                assessment.LinkedTrainings.Any(lt => !lt.IsDeleted))
            {
                // Linked trainings come from the Include in GetAllAsync, which already filters out
                // deleted rows; this Where applies the same rule to the loaded collection.
                foreach (var training in assessment.LinkedTrainings.Where(lt => !lt.IsDeleted))
                {
                    if (!addedItems.Contains(training.Id))
                    {
                        relatedItems.Add(new RelatedItemInfo
                        {
                            ItemId = training.Id,
                            ItemName = training.Title,
                            ItemType = _metadataFactory.GetMetadata(training.Category).DisplayName
                        });
                        addedItems.Add(training.Id);
                    }
                }
            }

            // 2. Check if assessment has LearningPaths (assessment created from learning paths)
            if (assessment.LearningPaths != null &&
                assessment.LearningPaths.Any(lp => !lp.IsDeleted))
            {
                // Every non-deleted learning path that uses this assessment becomes its own row
                // labelled "Learning Path".
                foreach (var learningPath in assessment.LearningPaths.Where(lp => !lp.IsDeleted))
                {
                    relatedItems.Add(new RelatedItemInfo
                    {
                        ItemId = learningPath.Id,
                        ItemName = learningPath.Title,
                        ItemType = "Learning Path"
                    });
                }
            }


            // The assigned trainings were loaded once for all assessments, so this picks those
            // whose training's AssessmentId matches the current assessment.
            foreach (var training in trainingsWithAssessmentId.Where(t =>
                         t.Training.AssessmentId == assessment.Id && !t.IsDeleted).ToList())
            {
                // The check is on the training id, so two assignments of the same training, or a
                // training already added as linked, produce one row.
                if (!addedItems.Contains(training.Training.Id))
                {
                    relatedItems.Add(new RelatedItemInfo
                    {
                        ItemId = training.Training.Id,
                        ItemName = training.Training.Title,
                        ItemType = _metadataFactory.GetMetadata(training.Training.Category).DisplayName
                    });
                    addedItems.Add(training.Training.Id);
                }
            }

            return relatedItems;
        }

        // Helper method to create assessment response
        private UserKnowledgeAssessmentListResponse CreateAssessmentResponse(
            Assessment assessment,
            Guid? relatedItemId,
            string? relatedItemName,
            string relatedItemType,
            User user,
            string userTimezone,
            string userDateFormat,
            string userTimeFormat)
        {
            // Starts from the mapped assessment, then overlays the related item and the user's
            // progress. The progress comes from a synchronous database query for the user's
            // assignment, issued once for each row built.
            var response = _mapper.Map<UserKnowledgeAssessmentListResponse>(assessment);

            // Related item information
            response.RelatedItem = relatedItemType;
            // Null id and name mark a standalone row.
            response.RelatedItemId = relatedItemId;
            response.RelatedItemName = relatedItemName;


            // Get assigned assessment with attempts
            var ut = _context.AssignedAssessments.Include(x => x.AssignedAssessmentAttempts)
                .Where(q => q.AssessmentId == assessment.Id && q.UserId == user.Id).FirstOrDefault();

            // With an assignment, progress fields come from it; without one, the row shows zero
            // scores and "Not Started", which the Not Started status filter matches.
            if (ut is not null)
            {
                // The newest attempt by CreatedAt supplies the last-attempted time.
                var attempt = ut.AssignedAssessmentAttempts.OrderByDescending(x => x.CreatedAt).FirstOrDefault();

                if (attempt is not null)
                {
                    // Dates are converted to the user's timezone, then formatted with the token's
                    // formats. For example, a date format "dd/MM/yyyy" and time format "HH:mm"
                    // give "05/03/2024 14:30" for the combined field.
                    var convertedDate = _timezoneHelper.ConvertToLocalTime(attempt.CreatedAt, userTimezone);
                    // The date part alone is what GetAllAsync sorts on, so rows compare by that
                    // formatted text.
                    response.LastAttemptedAt = convertedDate.ToString(userDateFormat + " " + userTimeFormat);
                    response.LastAttemptedAtDate = convertedDate.ToString(userDateFormat);
                    response.LastAttemptedAtTime = convertedDate.ToString(userTimeFormat);
                }
                else
                {
                    response.LastAttemptedAt = "";
                }

                // Populate scoring from the assigned assessment
                response.ObtainedScore = ut.ObtainedScore;
                // Scores come from the assignment row; ObtainedScore there is the best attempt
                // score kept by SubmitAssessmentResponseAsync.
                response.TotalScore = ut.TotalScore;
                // Status is the enum name of ProgressStatus, which the list's status filter
                // compares against case-insensitively.
                response.Status = ut.ProgressStatus.ToString();
                response.MaxAttemptCount = ut.MaxAttemptCount;
                response.CurrentAttemptCount = ut.AssignedAssessmentAttempts.Count;
                // Total time is the time taken of every attempt combined into one formatted value
                // by the shared extension.
                response.TotalTimeTaken = ut.AssignedAssessmentAttempts
                    .Select(x => x.TimeTaken)
                    .ToList()
                    .SumAndFormatTimeTaken();
                
                response.RetakeDelay = ut.RetakeDelay;

                // Convert assigned date
                if (ut.AssignedAt.HasValue)
                {
                    // The assigned date is formatted the same way as the last attempt date, and
                    // only when AssignedAt has a value.
                    var convertedAssignedDate = _timezoneHelper.ConvertToLocalTime(ut.AssignedAt.Value, userTimezone);
                    response.AssignedAt = convertedAssignedDate.ToString(userDateFormat + " " + userTimeFormat);
                    response.AssignedAtDate = convertedAssignedDate.ToString(userDateFormat);
                    response.AssignedAtTime = convertedAssignedDate.ToString(userTimeFormat);
                }
            }
            else
            {
                // Defaults for a user with no assignment row, including a zero duration formatted
                // as "00:00:00".
                response.ObtainedScore = 0;
                response.TotalScore = 0;
                response.Status = "Not Started";
                response.MaxAttemptCount = 0;
                response.CurrentAttemptCount = 0;
                response.TotalTimeTaken = "00:00:00";
                response.RetakeDelay = null;
            }

            return response;
        }
    }
}
