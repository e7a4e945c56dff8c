/*
 * Creates a knowledge assessment from an admin request. The request is validated and the calling
 * user is confirmed to exist. An assessment, its settings, its questions with their answers and
 * any category links are then added to the database context and written by a single
 * SaveChangesAsync call. The new assessment is owned by the id returned from the parent-extraction
 * service, while the caller is recorded as its creator. Any exception is returned as a
 * server-error result instead of being thrown.
 */
using AutoMapper;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using OneOf.Types;
using System;
using System.IO.Compression;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests.AdminRequests.KnowledgeAssessmentCreate;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;

namespace elralin.Application.Services.AdminServices.KnowledgeAssesmentServices
{
    public partial class AdminKnowledgeAssessmentService : IAdminKnowledgeAssessmentService, IAppService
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
        private readonly ILogger<AdminKnowledgeAssessmentService> _logger;

        /// <summary>
        /// Dependencies arrive through constructor injection and are kept in read-only fields;
        /// CreateAsync below uses the context, the current-user provider and the parent-extraction
        /// service.
        /// </summary>
        public AdminKnowledgeAssessmentService(IDateTimeService dateTimeService,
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
            ILogger<AdminKnowledgeAssessmentService> logger)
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
        public async Task<ApiResult> CreateAsync(CreateKnowledgeAssessmentRequest request)
        {
            try
            {
                // Validation runs before any database access, so an invalid request returns a
                // bad-request result carrying every validation error without touching the context.
                await request.ValidateAsync();
                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                var userInfo = _currentUser.GetCurrentUser();

                // The id taken from the current session is checked against the Users table, so a
                // session whose user row is missing gets an unauthorized result.
                var user = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }


                // Ownership goes to this parent id, not the caller's own id; the category check
                // below is scoped to the same id.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Create new assessment
                var newAssessment = new Assessment
                {
                    Title = request.Title,
                    Description = request.Description,
                    UserId = parentId,
                    CreatedById = userInfo.Id,
                    AssessmentType = AssessmentTypeEnum.OnlyAssessment,
                    Version = "1.0",
                    VisibilityStatus = request.VisibilityStatus,
                    AssessmentCreationType = request.AssessmentCreationType,
                };
                // Add only starts tracking the entity and nothing is written yet; the settings,
                // questions and category links below read newAssessment.Id as it stands at this
                // point.
                _context.Assessments.Add(newAssessment);

                // Create assessment settings
                var settings = new AssessmentSetting
                {
                    AssessmentId = newAssessment.Id,
                    IsRetakeEnabled = request.IsRetakeEnabled,
                    MaxAttemptCount = request.MaxAttemptCount,
                    TotalScore = request.TotalScore,
                    PassingPercentage = request.PassingPercentage,
                    ShuffleQuestionsAns = request.ShuffleQuestionsAns,
                    RetakeDelay = request.RetakeDelay
                };
                _context.AssessmentSettings.Add(settings);

                // Create questions and their answers
                int index = 0;
                // Questions keep the request's order: index starts at 0 and rises by one per
                // question, so three questions get indexes 0, 1 and 2.
                foreach (var questionItem in request.Questions)
                {
                    // The accepted answer label is stored on the question itself, and the answers
                    // added below carry their own labels; this code does not check that the
                    // accepted label matches one of them.
                    var question = new AssessmentQuestion
                    {
                        AssessmentId = newAssessment.Id,
                        Title = questionItem.Title,
                        CorrectAnswer = questionItem.AcceptedAnswerLabel,
                        Index = index,
                        QuestionType = questionItem.QuestionType,
                        Score = questionItem.Score,
                    };
                    _context.AssessmentQuestions.Add(question);
                    index++;

                    // Each answer is tied to its question through question.Id, read right after
                    // the question is added.
                    foreach (var answerItem in questionItem.Answers)
                    {
                        var answer = new QuestionAnswer
                        {
                            AssessmentQuestionId = question.Id,
                            Title = answerItem.Title,
                            Label = answerItem.Label,
                        };
                        _context.QuestionAnswers.Add(answer);
                    }
                }

                // Create category links if provided
                if (request.CategoryIds != null && request.CategoryIds.Any())
                {
                    // Validate category IDs
                    var validCategories = await _context.Categories
                        .Where(c => request.CategoryIds.Contains(c.Id) && !c.IsDeleted && c.UserId == parentId)
                        .ToListAsync();

                    // Counts are compared, so duplicate ids also fail. For example, ids [5, 5]
                    // matching one category give 1 != 2. Ids of deleted categories, or of
                    // categories owned by another parent, are left out by the query and fail the
                    // same way.
                    if (validCategories.Count != request.CategoryIds.Count)
                    {
                        // Returning here skips SaveChangesAsync, so none of the entities added
                        // above are saved in this call.
                        return ApiResult.ResponseBadRequest("One or more category IDs are invalid.");
                    }


                    // One link is built per requested id, each stamped with the current UTC time.
                    var assessmentCategories = request.CategoryIds.Select(categoryId => new KnowledgeAssessmentCategory
                    {
                        AssessmentId = newAssessment.Id,
                        CategoryId = categoryId,
                        CreatedAt = DateTime.UtcNow
                    }).ToList();

                    await _context.KnowledgeAssessmentCategories.AddRangeAsync(assessmentCategories);
                }

                // This single save writes the assessment, settings, questions, answers and
                // category links together.
                await _context.SaveChangesAsync();

                return ApiResult.ResponseSuccess($"You have successfully created knowledge assessment named as '{request.Title}'");
            }
            catch (Exception ex)
            {
                // The inner exception's message is preferred, since database errors raised by EF
                // Core often wrap the underlying error there; without an inner exception the outer
                // message is returned.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
