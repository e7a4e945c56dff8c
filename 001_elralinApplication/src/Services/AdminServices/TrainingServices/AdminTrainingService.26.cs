using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.CompanyAggregate;
using elralin.Domain.Entities.DepartmentAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.DatabaseManagement.DataContext;
using elralin.Infrastructure.Logging;
using elralin.Infrastructure.StorageProvider;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Shared;
using elralin.Shared.Enums.Training;
using elralin.Infrastructure.HelperExtractor;
using elralin.Infrastructure.PdfGeneration.Interfaces;
using elralin.Shared.Result;
using elralin.Shared.Abstractions;
using elralin.Shared.Configurations;
using elralin.Shared.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using elralin.Domain.Entities.AuditAggregate;
using System;
using System.Linq;
using System.Threading.Tasks;
using elralin.Shared.Responses;
using elralin.Shared.Enums.Domain;
using elralin.Shared.Helpers;
using elralin.Shared.Enums.Course;
using elralin.Application.Responses.AdminResponses.UserResponses;
using elralin.Application.Requests.AdminRequests.UserRequests;
using elralin.Application.Responses.AdminResponses.JobResponses;
using elralin.Shared.Notifications;
using elralin.Application.Services.AdminServices.AccessServices;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    public partial class AdminTrainingService(ApplicationDbContext context,
                                    ILoggerService logger,
                                    ICurrentUser currentUser,
                                    IEmailService emailService,
                                    IJwtAccessToken jwtToken,
                                    IOptions<ApplicationAuth> authOptions,
                                    IOptions<EmailSettings> emailOptions,
                                    IExtractParent extractParent,
                                    IOptions<AppSettings> settingsOptions,
                                    IOptions<NotificationSettings> notificationOptions,
                                    IOptions<FileStorageSettings> fileStorageOptions,
                                    IUserService userService,
                                    IStorageFactory storageFactory) : IAdminTrainingService, IAppService
    {
        private readonly AppSettings _appSettings = settingsOptions.Value;
        private readonly ApplicationAuth _applicationAuth = authOptions.Value;
        private readonly ApplicationDbContext _context = context;
        private readonly IJwtAccessToken _jwtToken = jwtToken;
        private readonly ILoggerService _logger = logger;
        private readonly ICurrentUser _currentUser = currentUser;
        private readonly IExtractParent _extractParent = extractParent;
        private readonly IOptions<NotificationSettings> _notificationOptions = notificationOptions;
        private readonly FileStorageSettings _fileStorageSettings = fileStorageOptions.Value;

        public async Task<ApiResult<TrainingDetailResponse>> GetTrainingByIdAsync(Guid id)
        {
            try
            {
                if (id == Guid.Empty)
                    return ApiResult<TrainingDetailResponse>.ResponseBadRequest("Invalid training ID.");

                var userInfo = _currentUser.GetCurrentUser();
                // When there is no user at all, this check is false and the null check below
                // handles it. This check only catches a user whose Id is empty.
                if (userInfo?.Id == Guid.Empty)
                    return ApiResult<TrainingDetailResponse>.ResponseUnauthorized("No active user session found. Please log in to continue.");
                if (userInfo is null)
                    return ApiResult<TrainingDetailResponse>.ResponseUnauthorized("User not found.");

                var userTimezone = _jwtToken.ExtractTimezone();
                var userDateFormat = _jwtToken.ExtractDateFormat();
                var userTimeFormat = _jwtToken.ExtractTimeFormat();

                // An empty parent ID counts as not found and stops the request before the training
                // is loaded.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                if (parentId == Guid.Empty)
                    return ApiResult<TrainingDetailResponse>.ResponseNotFound("Parent ID not found for the user.");

                var training = await _context.Trainings
                    .AsNoTracking()
                    .Where(x => x.Id == id)
                    .FirstOrDefaultAsync();

                if (training is null)
                    return ApiResult<TrainingDetailResponse>.ResponseNotFound("Training not found.");

                var parentCompanyId = training.ParentCompanyId;

                if (userInfo.Role?.Name == Roles.Admin.ToString())
                {
                    // An admin tied to a company is compared by its own CompanyId. An admin with
                    // no CompanyId is not limited here.
                    if (userInfo.CompanyId is not null && parentCompanyId != userInfo.CompanyId)
                        return ApiResult<TrainingDetailResponse>.ResponseBadRequest("Admin can only access trainings from their own company.");
                }

                // This applies to any role that has a CompanyId, admins included. The training
                // must belong to the caller's resolved parent company. Users without a CompanyId
                // skip both this check and the admin check above.
                if (userInfo.CompanyId is not null && training.ParentCompanyId != parentId)
                    return ApiResult<TrainingDetailResponse>.ResponseBadRequest("User does not have access to this training.");

                // A missing renewal type is shown as AtTheEndOfAcademicYear, and the response gets
                // that enum's description text, not its name. Modules always go out as an empty
                // list from this method.
                var data = new TrainingDetailResponse
                {
                    Id = id,
                    ParentCompanyId = parentCompanyId,
                    Name = training.Name,
                    Description = training.Description,
                    Tags = training.Tags,
                    PreviewTemplate = training.PreviewTemplate,
                    AllowAutoEnrollment = training.AllowAutoEnrollment,
                    AutoEnrollmentRenewalType = EnumHelper.GetEnumDescription(training.AutoEnrollmentRenewalType ?? TrainingDeterminingRenewalEnum.AtTheEndOfAcademicYear),
                    AutoEnrollmentRenewalDays = training.AutoEnrollmentRenewalDays,
                    Policy = training.Policy,
                    Modules = []
                };
                return ApiResult.ResponseSuccess(data);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "TrainingService - GetTrainingByIdAsync - Failed to retrieve training information for ID {TrainingId}: {Message}",
                    id, ex.Message);
                // The exception message goes back to the caller as is, after being logged with the
                // training ID.
                return ApiResult<TrainingDetailResponse>.ResponseServerError(ex.Message);
            }
        }

        public async Task<ApiResult<PagedResult<TrainingProgressListResponse>>> GetProgressRecordsAsync(GetAllTrainingProgressRequest request, Guid id, TrainingCategoryEnum type)
        {
            try
            {
                if (request is null)
                    return ApiResult<PagedResult<TrainingProgressListResponse>>.ResponseBadRequest("Request cannot be null.");

                var userInfo = _currentUser.GetCurrentUser();
                var userTimezone = _jwtToken.ExtractTimezone();
                var userDateFormat = _jwtToken.ExtractDateFormat();
                var userTimeFormat = _jwtToken.ExtractTimeFormat();

                if (userInfo?.Id == Guid.Empty)
                    return ApiResult<PagedResult<TrainingProgressListResponse>>.ResponseUnauthorized("No active user session found. Please log in to continue.");
                // The session user must also exist in the database; a stale token for a deleted
                // user is turned away here.
                if (await _context.Users.AsNoTracking().FirstOrDefaultAsync(query => query.Id == userInfo!.Id) is null)
                    return ApiResult<PagedResult<TrainingProgressListResponse>>.ResponseUnauthorized("User not found.");

                var parentId = await _extractParent.GetParentIdAsync(userInfo!.Id);
                if (parentId == Guid.Empty)
                    return ApiResult<PagedResult<TrainingProgressListResponse>>.ResponseNotFound("Parent ID not found for the user.");

                var restrictToParent = userInfo.CompanyId is not null;

                var query = _context.AssignedTrainingModules
                    .AsNoTracking()
                    .Where(x => x.AssignedTraining.TrainingId == id && (int)x.AssignedTraining.Training.Category == (int)type)
                    .Where(x => !restrictToParent || x.AssignedTraining.Training.ParentCompanyId == parentId)
                    .Include(x => x.AssignedTraining)
                    .ThenInclude(x => x.AssignedTo)
                    .Include(q => q.AssignedAssessments);

                // Paging runs on assigned modules, not on learners, so one page can hold several
                // modules for the same learner. The page size and TotalCount count modules, while
                // the returned items count learners. For example, a page size of 10 holding two
                // learners with five modules each gives two items.
                var courses = await query.ToPagedResultAsync(request.PageNumber, request.PageSize);

                // An empty page is reported as not found, not as an empty success. This also
                // happens when the page number goes past the last page.
                if (courses is null || courses.Items?.Any() != true)
                    return ApiResult<PagedResult<TrainingProgressListResponse>>.ResponseNotFound("No assigned modules found.");

                // Rows are grouped by learner, so each item sums up one person's modules from this
                // page only. A learner whose modules fall across two pages shows up on both pages.
                var response = new PagedResult<TrainingProgressListResponse>(courses.Items.GroupBy(x => x.AssignedTraining.AssignedToId).Select(x =>
                {
                    // A null RegionId is passed on as Guid.Empty. Dates are shown in the viewer's
                    // timezone and date and time formats read from the token. Groups that map to
                    // null are dropped, so a page can hold fewer items than its groups.
                    return x.ProgressResponse(userInfo!.RegionId ?? Guid.Empty, userTimezone, userDateFormat, userTimeFormat);
                }).Where(x => x != null).ToList(), courses.TotalCount, request.PageNumber, request.PageSize);

                return ApiResult<PagedResult<TrainingProgressListResponse>>.ResponseSuccess(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "GetProgressRecordsAsync failed for Training {TrainingId}, Type {Type}: {Message}",
                    id, type, ex.Message);
                // Any failure, including database errors during paging, becomes a server error
                // with the exception message.
                return ApiResult<PagedResult<TrainingProgressListResponse>>.ResponseServerError($"An error occurred: {ex.Message}");
            }
        }
    }
}
