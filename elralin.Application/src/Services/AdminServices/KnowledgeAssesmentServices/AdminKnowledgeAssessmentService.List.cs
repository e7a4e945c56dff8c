/*
 * Returns one page of knowledge assessments for the signed-in user's account, with date and time
 * fields rewritten in that user's timezone and formats. GetAllAsync reads the timezone and formats
 * from the JWT and checks that the current user still exists. It then builds a single deferred
 * query of assessments owned by the account's parent id, narrows it by text, creation-day and
 * category filters, and runs it only at paging. The returned rows are mapped to list responses and
 * their timestamps reformatted. Any exception becomes a server-error result instead of
 * propagating.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Requests.AdminRequests.KnowledgeAssessmentCreate;
using elralin.Application.Responses.AdminResponses.KnowledgeAssessmentResponse;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.CategoryAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Extensions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;
using elralin.Shared.Responses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace elralin.Application.Services.AdminServices.KnowledgeAssesmentServices
{
    public partial class AdminKnowledgeAssessmentService : IAdminKnowledgeAssessmentService, IAppService
    {
        public async Task<ApiResult<PagedResult<KnowledgeAssessmentListResponse>>> GetAllAsync(GetKnowledgeAssessmentsRequest request)
        {
            try
            {
                // These three values are read up front but used only at the end, to convert the
                // search date and to format CreatedAt and UpdatedAt.
                var userTimezone = _jwtToken.ExtractTimezone();
                var userDateFormat = _jwtToken.ExtractDateFormat();
                var userTimeFormat = _jwtToken.ExtractTimeFormat();
                var userInfo = _currentUser.GetCurrentUser();
                // The loaded user serves only as an existence check; a missing row ends the call
                // before any assessment is queried.
                var user = await _context.Users
                    .Where(query => query.Id == userInfo.Id)
                    .FirstOrDefaultAsync();

                if (user == null)
                {
                    return ApiResult<PagedResult<KnowledgeAssessmentListResponse>>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }


                // Ownership is matched against this returned id rather than userInfo.Id.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                // Nothing runs against the database here; each later Where adds to this query,
                // which executes once in ToPagedResultAsync.
                var assessments = _context.Assessments
                    .Include(q => q.LearningPaths)
                    .Include(q => q.LinkedTrainings)
                    .Include(q => q.KnowledgeAssessmentCategories)
                    .ThenInclude(kac => kac.Category)
                    .Include(q => q.AssessmentQuestions)
                    .ThenInclude(q => q.QuestionAnswers)
                    .Include(q => q.UserAssessments)
                    .ThenInclude(q => q.User)
                    .Include(q => q.DepartmentAssessments)
                    .ThenInclude(q => q.Department)
                    .Include(q => q.TeamAssessments)
                    .ThenInclude(q => q.Team)
                    .Include(q => q.LocationAssessments)
                    .ThenInclude(q => q.Location)
                    .Where(q => q.UserId == parentId && q.AssessmentType == AssessmentTypeEnum.OnlyAssessment);

                // An unparseable search text leaves the default DateTime here, so the conversion
                // below is skipped and the CreatedAt filter then covers only the first day of
                // DateTime's range.
                DateTime dateSearchTerm = request.QueryType == KnowledgeAssessmentsQueryType.CreatedAt
                    ? (DateTime.TryParse(request.SearchQuery, out var searchDate) ? searchDate : default(DateTime)).Date
                    : default(DateTime);
                // The listing shows CreatedAt in the user's timezone, so a parsed date names that
                // local day; it is moved to the UTC instant at which that day starts.
                if (dateSearchTerm != default(DateTime))
                {
                    // Example: for a user at UTC+2 the offset is 2 hours, so local midnight of the
                    // searched day becomes 22:00 UTC of the previous day, and the filter below
                    // spans 22:00 to 22:00 UTC.
                    var probe = DateTime.SpecifyKind(dateSearchTerm.AddHours(12), DateTimeKind.Utc);
                    var offset = _timezoneHelper.ConvertToLocalTime(probe, userTimezone) - probe;
                    dateSearchTerm = DateTime.SpecifyKind(dateSearchTerm - offset, DateTimeKind.Utc);
                }

                // An empty search text or the All query type skips text and date filtering
                // entirely.
                if (!string.IsNullOrEmpty(request.SearchQuery) && request.QueryType != KnowledgeAssessmentsQueryType.All)
                {
                    switch (request.QueryType)
                    {
                        case KnowledgeAssessmentsQueryType.AssessmentName:
                            assessments = assessments.Where(r => r.Title.Contains(request.SearchQuery));
                            break;
                        case KnowledgeAssessmentsQueryType.CreatedBy:
                            // Only the creator's first name is searched; a last name in the query
                            // will not match.
                            assessments = assessments.Where(r => r.CreatedBy.FirstName.Contains(request.SearchQuery));
                            break;
                        case KnowledgeAssessmentsQueryType.CreatedAt:
                            // Matches the whole day in the user's timezone, the day shown to the user.
                            assessments = assessments.Where(r => r.CreatedAt >= dateSearchTerm && r.CreatedAt < dateSearchTerm.AddDays(1));
                            break;
                    }
                }

                if (request.IsCategoryFilterEnabled)
                {
                    // A null list and an empty list are both treated as no selected categories.
                    var hasCategories = request.CategoryIds != null && request.CategoryIds.Any();
                    // With both options set, assessments with no live category links are kept
                    // alongside those linked to a selected category; links marked deleted count as
                    // absent.
                    if (request.UnCategorized && hasCategories)
                    {
                        assessments = assessments.Where(a =>
                            a.KnowledgeAssessmentCategories == null ||
                            !a.KnowledgeAssessmentCategories.Any(kac => !kac.IsDeleted) ||
                            (a.KnowledgeAssessmentCategories != null &&
                                a.KnowledgeAssessmentCategories.Any(kac => !kac.IsDeleted && request.CategoryIds.Contains(kac.CategoryId))));
                    }

                    else if (request.UnCategorized)
                    {
                        // Only assessments whose category links are all deleted or missing remain.
                        assessments = assessments.Where(a =>
                            a.KnowledgeAssessmentCategories == null ||
                            !a.KnowledgeAssessmentCategories.Any(kac => !kac.IsDeleted));
                    }

                    else if (hasCategories)
                    {
                        // Keeps assessments with at least one live link to a selected category.
                        assessments = assessments.Where(a =>
                            a.KnowledgeAssessmentCategories != null &&
                            a.KnowledgeAssessmentCategories.Any(kac =>
                                !kac.IsDeleted && request.CategoryIds.Contains(kac.CategoryId)));
                    }
                    else
                    {
                        // Filtering is on but nothing was chosen, so any assessment with at least
                        // one live category link is kept.
                        assessments = assessments.Where(a =>
                            a.KnowledgeAssessmentCategories != null &&
                            a.KnowledgeAssessmentCategories.Any(kac => !kac.IsDeleted));
                    }
                }
               
                // Sorting newest first before paging gives every page a slice of the same order.
                var paginatedAssessments = await assessments.OrderByDescending(q => q.CreatedAt)
                    .ToPagedResultAsync(request.PageNumber, request.PageSize);
                
                // An empty page, including a page number past the last one, is reported as not
                // found rather than as an empty success.
                if (paginatedAssessments.Items.Count == 0)
                {
                    return ApiResult<PagedResult<KnowledgeAssessmentListResponse>>.ResponseNotFound("No assessments found on the server!");
                }

                var reponse = _mapper.Map<List<KnowledgeAssessmentListResponse>>(paginatedAssessments.Items);
                
                reponse.ForEach(x =>
                {
                    if (x.CreatedAt != null)
                    {
                        // The mapped CreatedAt arrives as a string and is parsed back to a
                        // DateTime before conversion, so its text must be readable by
                        // DateTime.Parse.
                        var createAt = _timezoneHelper.ConvertToLocalTime(DateTime.Parse(x.CreatedAt), userTimezone);
                        // The combined field joins the user's date and time formats with a single
                        // space; the separate date and time fields reuse each format alone.
                        x.CreatedAt = createAt.ToString(userDateFormat + " " + userTimeFormat);
                        x.CreatedAtDate = createAt.ToString(userDateFormat);
                        x.CreatedAtTime = createAt.ToString(userTimeFormat);
                    }
                    
                    if (x.UpdatedAt != null)
                    {
                        var updatedAt = _timezoneHelper.ConvertToLocalTime(DateTime.Parse(x.UpdatedAt), userTimezone);
                        x.UpdatedAt = updatedAt.ToString(userDateFormat + " " + userTimeFormat);
                        x.UpdatedAtDate = updatedAt.ToString(userDateFormat);
                        x.UpdatedAtTime = updatedAt.ToString(userTimeFormat);
                    }
                });
        
                return ApiResult<PagedResult<KnowledgeAssessmentListResponse>>.ResponseSuccess(new PagedResult<KnowledgeAssessmentListResponse>(reponse, paginatedAssessments.TotalCount, paginatedAssessments.PageNumber, paginatedAssessments.PageSize));
            }
            catch (Exception ex)
            {
                // The inner exception's message is preferred when present, since it is often the
                // more specific one.
                return ApiResult<PagedResult<KnowledgeAssessmentListResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
