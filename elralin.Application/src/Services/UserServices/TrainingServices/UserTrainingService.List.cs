/*
 * Builds one page of the trainings assigned to the signed-in user in a given category, shaped for
 * display in that user's timezone and date and time formats. GetAllAsync first works out the
 * user's reach. That reach is the parent account's teams the user belongs to, then departments
 * tied to those teams or to the user, then locations tied to those departments or to the user,
 * plus trainings from the user's learning paths. It then narrows one AssignedTrainings query by
 * status, search text, category and that reach, pages it by assignment time, and maps the page
 * while resolving certificate links. Any exception is logged and returned as a server-error
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using AutoMapper;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Requests.UserRequests.UserTrainings;
using elralin.Application.Responses.UserResponses.UserTrainings;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Infrastructure.Data;
using elralin.Infrastructure.Security;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Services.UserServices.TrainingServices;

public partial class UserTrainingService : IUserTrainingService, IAppService
{
    /// <summary>
    /// Returns Unauthorized when the token's user has no row and NotFound when the page is empty.
    /// Otherwise it returns a paged result whose total count and paging come from the database
    /// query, not from the mapped list.
    /// </summary>
    public async Task<ApiResult<PagedResult<UserTrainingListResponse>>> GetAllAsync(GetAllUserTrainingRequest request, TrainingCategoryEnum type)
    {
        try
        {
            // Timezone and formats come from the token. They reformat AssignedAt after the query,
            // and the timezone also turns a searched date into UTC bounds.
            var userTimezone = _jwtToken.ExtractTimezone();
            var userDateFormat = _jwtToken.ExtractDateFormat();
            var userTimeFormat = _jwtToken.ExtractTimeFormat();
            var userInfo = _currentUser.GetCurrentUser();
            var isUserExist = await _context.Users
                .Where(query => query.Id == userInfo.Id)
                .FirstOrDefaultAsync();

            if (isUserExist == null)
            {
                return ApiResult
                    .ResponseUnauthorized(
                        "There is no active user session found. Please log in to continue.");
            }

            // The team, department and location lookups below keep only rows whose UserId is this
            // parent id, not the user's own id.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            
            // Ids of the parent's live teams that have the user as a member; the department query
            // needs them, so these three lookups must run in this order.
            var teams = await _context.Teams
                .Include(q => q.TeamUsers.Where(tu => tu.UserId == userInfo.Id))
                .Where(q => q.UserId == parentId && q.IsDeleted == false && q.TeamUsers.Any(tu => tu.UserId == userInfo.Id))
                .Select(q => q.Id)
                .ToListAsync();
            
            // A department qualifies if it is linked to one of those teams or directly to the
            // user.
            var departments = await _context.Departments
                .Include(q => q.DepartmentTeams.Where(dt => teams.Contains(dt.TeamId)))
                .Include(q => q.UserDepartments.Where(ud => ud.UserId == userInfo.Id))
                .Where(q => q.UserId == parentId && q.IsDeleted == false &&
                            (q.DepartmentTeams.Any(dt => teams.Contains(dt.TeamId)) || q.UserDepartments.Any(ud => ud.UserId == userInfo.Id)))
                .Select(q => q.Id)
                .ToListAsync();
            
            // A location qualifies if it is linked to one of those departments or directly to the
            // user.
            var locations = await _context.Locations
                .Include(q => q.DepartmentLocations.Where(ld => departments.Contains(ld.DepartmentId)))
                .Include(q => q.UserLocations.Where(ul => ul.UserId == userInfo.Id))
                .Where(q => q.UserId == parentId && q.IsDeleted == false &&
                            (q.DepartmentLocations.Any(ld => departments.Contains(ld.DepartmentId)) || q.UserLocations.Any(ul => ul.UserId == userInfo.Id)))
                .Select(q => q.Id)
                .ToListAsync();
            
            // Distinct keeps each learning path once even if the user has several rows for it.
            var learningPathIds = await _context.UserLearnings
                .Where(x => x.UserId == userInfo.Id)
                .Select(x => x.LearningPathId)
                .Distinct()
                .ToListAsync();

            // These trainings pass both the status check and the reach filter by id alone, so they
            // are listed even when unpublished or not linked to the user's groups.
            var learningPathTrainingIds = await _context.LearningSequences
                .Include(x => x.Training)
                .Where(ls => learningPathIds.Contains(ls.LearningPathId))
                .Where(x => x.Training.Category == type)
                .Select(ls => ls.TrainingId)
                .Distinct()
                .ToListAsync();
        
            // Only builds the query; every later Where joins the same SQL, which runs once at the
            // paging call. The includes load each row's training, links, categories, creator and
            // certificate for the mapping step.
            var assignedTrainings = _context.AssignedTrainings
                .Include(q => q.Training).ThenInclude(q => q.UserTrainings)
                .Include(q => q.Training).ThenInclude(q => q.TeamTrainings)
                .Include(q => q.Training).ThenInclude(q => q.DepartmentTrainings)
                .Include(q => q.Training).ThenInclude(q => q.LocationTrainings)
                .Include(q => q.Training).ThenInclude(q => q.CreatedBy)
                .Include(q => q.Training).ThenInclude(q => q.TrainingCategories).ThenInclude(tc => tc.Category)
                .Include(q => q.AssignedTrainingCertificate)
                .Where(q => q.AssignedToId == userInfo.Id && q.IsDeleted == false && 
                            ((q.Training.Category == type && q.Training.Status == TrainingStatusEnum.Published) || 
                             learningPathTrainingIds.Contains(q.TrainingId)));
            
            // Any TrainingType without a case here leaves the status unfiltered. Completed and
            // Expired split the same completed rows by IsExpired.
            switch (request.TrainingType)
            {
                case TrainingQueryTypeEnum.Scheduled:
                    // Scheduled only checks that the training has a ScheduledAt value, whatever
                    // its progress.
                    assignedTrainings = assignedTrainings.Where(q => q.Training.ScheduledAt.HasValue);
                    break;
                case TrainingQueryTypeEnum.Pending:
                    assignedTrainings = assignedTrainings.Where(q => q.ProgressStatus == TrainingProgressStatus.NotStarted);
                    break;
                case TrainingQueryTypeEnum.InProgress:
                    assignedTrainings = assignedTrainings.Where(q => q.ProgressStatus == TrainingProgressStatus.InProgress);
                    break;
                case TrainingQueryTypeEnum.Completed:
                    assignedTrainings =
                        assignedTrainings.Where(q =>
                            q.ProgressStatus == TrainingProgressStatus.Completed && !q.IsExpired);
                    break;
                case TrainingQueryTypeEnum.Expired:
                    assignedTrainings =
                        assignedTrainings.Where(q => q.ProgressStatus == TrainingProgressStatus.Completed && q.IsExpired);
                    break;
                default:
                    break;
            }
        
            // Only an AssignedAt search whose text parses as a date gets a value, with its time
            // part dropped; otherwise it stays default, which the next check treats as no date.
            var dateSearchTerm = request.QueryType == GetAllUserTrainingRequestQueryType.AssignedAt
                ? DateTime.TryParse(request.SearchQuery, out var parsedDate) ? parsedDate.Date : default
                : default;
            // The listing shows AssignedAt in the user's timezone, so a parsed date names that
            // local day; it is moved to the UTC instant at which that day starts.
            if (dateSearchTerm != default)
            {
                // For example, a search of 2024-03-05 with a timezone two hours ahead gives probe
                // 12:00 and local 14:00. The offset is then +2h, and the start becomes 2024-03-04
                // 22:00 UTC.
                var probe = DateTime.SpecifyKind(dateSearchTerm.AddHours(12), DateTimeKind.Utc);
                var offset = _timezoneHelper.ConvertToLocalTime(probe, userTimezone) - probe;
                dateSearchTerm = DateTime.SpecifyKind(dateSearchTerm - offset, DateTimeKind.Utc);
            }
            
            // QueryType All ignores the search text entirely, as does an empty text.
            if (!string.IsNullOrEmpty(request.SearchQuery) && request.QueryType != GetAllUserTrainingRequestQueryType.All)
            {
                switch (request.QueryType)
                {
                    case GetAllUserTrainingRequestQueryType.TrainingName:
                        assignedTrainings = assignedTrainings.Where(r =>
                            r.Training.Title.Contains(request.SearchQuery));
                        break;
                    case GetAllUserTrainingRequestQueryType.AssignedBy:
                        // Matches the first name of the training's creator, not of whoever made
                        // the assignment.
                        assignedTrainings = assignedTrainings.Where(r =>
                            r.Training.CreatedBy.FirstName.Contains(request.SearchQuery));
                        break;
                    case GetAllUserTrainingRequestQueryType.AssignedAt:
                        // The whole local day is matched, so a search of 2024-03-05 matches any
                        // assignment made that day in the user's timezone whatever its time.
                        assignedTrainings = assignedTrainings.Where(r =>
                            r.AssignedAt.HasValue && r.AssignedAt.Value >= dateSearchTerm && r.AssignedAt.Value < dateSearchTerm.AddDays(1));
                        break;
                    case GetAllUserTrainingRequestQueryType.Status:
                        // Compares against the stored progress text; the Expired label is only set
                        // on the mapped output after the query.
                        assignedTrainings = assignedTrainings.Where(r =>
                            r.ProgressStatusString.Contains(request.SearchQuery));
                        break;
                    default:
                        break;
                }
            }
            
            // With the flag off, categorized and uncategorized trainings both pass. A category
            // link counts only when it is not soft-deleted.
            if (request.IsCategoryFilterEnabled)
            {
                var hasCategoryIds = request.CategoryIds != null && request.CategoryIds.Any();
                
                // Keeps trainings with no live category plus those linked to a requested id. For
                // ids {3}, a training in category 3 and one with no category pass, but one only in
                // category 5 does not.
                if (request.UnCategorized && hasCategoryIds)
                {

                    assignedTrainings = assignedTrainings.Where(q => 
                        q.Training.TrainingCategories == null || 
                        !q.Training.TrainingCategories.Any(tc => !tc.IsDeleted) ||
                        (q.Training.TrainingCategories != null && q.Training.TrainingCategories.Any(tc => !tc.IsDeleted && request.CategoryIds!.Contains(tc.CategoryId))));
                }
                else if (request.UnCategorized)
                {

                    assignedTrainings = assignedTrainings.Where(q => 
                        q.Training.TrainingCategories == null || !q.Training.TrainingCategories.Any(tc => !tc.IsDeleted));
                }
                else if (hasCategoryIds)
                {

                    assignedTrainings = assignedTrainings.Where(q => 
                        q.Training.TrainingCategories != null && q.Training.TrainingCategories.Any(tc => !tc.IsDeleted && request.CategoryIds!.Contains(tc.CategoryId)));
                }
                else
                {

                    // With the filter on but neither flag nor ids given, every training with at
                    // least one live category is kept.
                    assignedTrainings = assignedTrainings.Where(q => 
                        q.Training.TrainingCategories != null && q.Training.TrainingCategories.Any(tc => !tc.IsDeleted));
                }
            }
            
            // Being assigned to the user is not enough. The training must also be linked to the
            // user, one of the user's teams, departments or locations, or come from a learning
            // path.
            assignedTrainings = assignedTrainings.Where(q =>
                    (q.Training.UserTrainings != null && q.Training.UserTrainings.Any(ut => ut.UserId == userInfo.Id)) ||
                    (q.Training.TeamTrainings != null && q.Training.TeamTrainings.Any(tt => teams.Contains(tt.TeamId))) ||
                    (q.Training.DepartmentTrainings != null && q.Training.DepartmentTrainings.Any(dt => departments.Contains(dt.DepartmentId))) ||
                    (q.Training.LocationTrainings != null && q.Training.LocationTrainings.Any(lt => locations.Contains(lt.LocationId))) ||
                    learningPathTrainingIds.Contains(q.TrainingId)
            );

            // The query runs here, sorted by assignment time before paging so pages follow that
            // order.
            var trainings = await assignedTrainings.OrderBy(q => q.AssignedAt)
                .ToPagedResultAsync(request.PageNumber, request.PageSize);
            
            // An empty page is reported as NotFound rather than as an empty success.
            if (trainings.Items.Count == 0)
            {
                return ApiResult.ResponseNotFound("No trainings found on the server!");
            }

            // The loop pairs each mapped item with the entity at the same index, so it relies on
            // the mapped list keeping the order and count of trainings.Items.
            var mappedItems = _mapper.Map<List<UserTrainingListResponse>>(trainings.Items);
            for (var i = 0; i < mappedItems.Count; i++)
            {
                var x = mappedItems[i];
                var item = trainings.Items[i];
                
                if (!string.IsNullOrEmpty(x.AssignedAt))
                {
                    // The mapped string is parsed back and shifted to the user's timezone. It is
                    // then written as combined, date-only and time-only text in the token's
                    // formats.
                    var time = _timezoneHelper.ConvertToLocalTime(DateTime.Parse(x.AssignedAt), userTimezone);
                    x.AssignedAt = time.ToString(userDateFormat + " " + userTimeFormat);
                    x.AssignedAtDate = time.ToString(userDateFormat);
                    x.AssignedAtTime = time.ToString(userTimeFormat);
                }
                // Expired overrides the stored progress text whatever that status is.
                x.Status = item.IsExpired ? "Expired" : item.ProgressStatusString;
                if (item.AssignedTrainingCertificate != null)
                {
                    string? signedUrl = null;
                    
                    if (!string.IsNullOrEmpty(item.AssignedTrainingCertificate.CertificateStoragePath))
                    {
                        signedUrl = await _certificateService.GetSignedUrlForStoredCertificatePathAsync(item.AssignedTrainingCertificate.CertificateStoragePath);
                    }

                    // Runs when there is no stored path or its signing returned null. A new link
                    // is requested by certificate id, and a null anywhere in that result leaves
                    // signedUrl null.
                    if (signedUrl == null)
                    {
                        var newCertResult = await _certificateService.GetNewUserCertificateLink(item.AssignedTrainingCertificate.Id);
                        signedUrl = newCertResult?.Value?.CertificateLink;
                    }
                    
                    // When both attempts give nothing the item keeps no URL. Otherwise the link is
                    // percent-unescaped before it is returned.
                    if (!string.IsNullOrEmpty(signedUrl))
                    {
                        x.CertificateUrl = Uri.UnescapeDataString(signedUrl);
                    }
                }
            }

            return ApiResult.ResponseSuccess(
                new PagedResult<UserTrainingListResponse>(mappedItems, trainings.TotalCount, trainings.PageNumber, trainings.PageSize));
        }
        catch (Exception e)
        {
            // An exception, even from one certificate call, discards the whole page. The client
            // gets the inner exception's message when there is one.
            _logger.LogError(e, "Error in UserTrainingService: {Message}", e.Message);
            return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
        }
    }
}
