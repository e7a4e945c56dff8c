/*
 * Loads one assessment attempt's results, or one assessment's full detail for editing, for the
 * caller's parent account. Both methods resolve the current user and return Unauthorized if that
 * user row is gone. They then look up the parent id and filter on it, so records of another
 * account come back as NotFound, the same as a missing id. Responses are built with AutoMapper.
 * The edit view also converts the creation time to the user's timezone and formats, and chooses an
 * assignee type. Exceptions become a server error carrying the inner message when there is one.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Responses.AdminResponses.KnowledgeAssessmentResponse;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.CategoryAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;


namespace elralin.Application.Services.AdminServices.KnowledgeAssesmentServices;

public partial class AdminKnowledgeAssessmentService : IAdminKnowledgeAssessmentService, IAppService
{
    /// <summary>
    /// The id is an attempt id, not an assessment id. The attempt is loaded with its results and
    /// each result's question for the mapping.
    /// </summary>
    public async Task<ApiResult<KnowledgeAssessmentResultResponse>> GetAssessmentResultByAttemptId(Guid id)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

            var userExist = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

            if (userExist is null)
            {
                return ApiResult<KnowledgeAssessmentResultResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var assignedAssessment = await _context.AssignedAssessmentAttempts
                .Include(q => q.AssessmentResults)
                    .ThenInclude(x => x.AssessmentQuestion)
                .Where(q => q.Id == id && q.AssignedAssessment.Assessment.UserId == parentId)
                .FirstOrDefaultAsync();

            if (assignedAssessment is null)
            {
                return ApiResult<KnowledgeAssessmentResultResponse>.ResponseNotFound("No assessment attempt found on the server!");
            }

            return ApiResult.ResponseSuccess(_mapper.Map<KnowledgeAssessmentResultResponse>(assignedAssessment));


        }
        catch (Exception ex)
        {
            return ApiResult<KnowledgeAssessmentResultResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Only assessments of type OnlyAssessment are found here; an id of any other type gives
    /// NotFound.
    /// </summary>
    public async Task<ApiResult<KnowledgeAssessmentFullDetailResponse>> GetByIdForEditAsync(Guid id)
    {
        try
        {
            // Get user timezone
            var userTimezone = _jwtToken.ExtractTimezone();
            var userDateFormat = _jwtToken.ExtractDateFormat();
            var userTimeFormat = _jwtToken.ExtractTimeFormat();

            var userInfo = _currentUser.GetCurrentUser();

            var userExist = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

            if (userExist is null)
            {
                return ApiResult<KnowledgeAssessmentFullDetailResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var assessment = await _context.Assessments
                .Include(q => q.AssessmentSetting)
                .Include(q => q.KnowledgeAssessmentCategories)
                    .ThenInclude(kac => kac.Category)
                .Include(q => q.AssessmentQuestions
                    .OrderBy(qo => qo.Index))
                        .ThenInclude(q => q.QuestionAnswers
                            .OrderBy(qo => qo.Label))
                .Include(q => q.UserAssessments)
                    .ThenInclude(q => q.User)
                .Include(q => q.DepartmentAssessments)
                    .ThenInclude(q => q.Department)
                .Include(q => q.TeamAssessments)
                    .ThenInclude(q => q.Team)
                .Where(q => q.UserId == parentId && q.Id == id && q.AssessmentType == AssessmentTypeEnum.OnlyAssessment)
                .FirstOrDefaultAsync();

            if (assessment is null)
            {
                return ApiResult<KnowledgeAssessmentFullDetailResponse>.ResponseNotFound("No assessment found on the server!");
            }

            // The fields set below overwrite what the mapping produced. For AssigneeType, user
            // links take precedence over team links, and department links are not checked. With no
            // user or team links, the assessment's stored AssigneeType is kept.
            var response = _mapper.Map<KnowledgeAssessmentFullDetailResponse>(assessment);

            // Set CreatedAt in user's timezone
            var createdAtLocal = _timezoneHelper.ConvertToLocalTime(assessment.CreatedAt, userTimezone);
            // The creation time is written three ways: date and time joined by a space, date
            // alone, and time alone.
            response.CreatedAt = createdAtLocal.ToString(userDateFormat + " " + userTimeFormat);
            response.CreatedAtDate = createdAtLocal.ToString(userDateFormat);
            response.CreatedAtTime = createdAtLocal.ToString(userTimeFormat);

            // Determine assignee type based on existing assignments
            response.AssigneeType = assessment.UserAssessments != null && assessment.UserAssessments.Any()
                ? TrainingAssigneeTypeEnum.User
                : assessment.TeamAssessments != null && assessment.TeamAssessments.Any()
                    ? TrainingAssigneeTypeEnum.Team
                    : assessment.AssigneeType; // Default to Everyone if no specific assignments exist

            return ApiResult.ResponseSuccess(response);
        }
        catch (Exception ex)
        {
            // EF Core wraps database errors, so the inner message is preferred where present.
            return ApiResult<KnowledgeAssessmentFullDetailResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

}
