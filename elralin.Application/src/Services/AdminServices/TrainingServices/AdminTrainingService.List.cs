/*
 * Lists one page of trainings of a given category for the caller's parent account, for an admin
 * listing screen. Trainings are filtered by a search mode, optionally by category, ordered newest
 * first and paged. Each row is then mapped and enriched with local-time date strings and a
 * combined "assigned to" label. It relies on shared injected services: the token reader for
 * timezone and formats, the current-user and parent lookup, the database context, the timezone
 * helper, the mapper and the logger. Every outcome, including failures, is returned as an
 * ApiResult rather than thrown.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    public partial class AdminTrainingService : IAdminTrainingService, IAppService
    {
        /// <summary>
        /// Builds one EF query step by step. The owner and category scope come first, then the
        /// search-mode filter, then the optional category filter, then ordering and paging. Only
        /// the returned page is post-processed in memory.
        /// </summary>
        public async Task<ApiResult<PagedResult<TrainingListResponse>>> GetAllAsync(GetAllTrainingRequest request, TrainingCategoryEnum type)
        {
            try
            {
                // This stays at its default value unless the CreatedAt mode parses a date. The
                // CreatedAt filter lambda captures this variable, so it must be final before the
                // query runs.
                DateTime dateSearchTerm = new();
                // The timezone is used twice: to turn a searched local day into a UTC range, and
                // to render CreatedAt for display. The date and time formats are used only for
                // display.
                string timezone = _jwtToken.ExtractTimezone()!;
                string dateFormat = _jwtToken.ExtractDateFormat()!;
                string timeFormat = _jwtToken.ExtractTimeFormat()!;

                var userInfo = _currentUser.GetCurrentUser();
                // The user row is loaded only to confirm it exists. A missing row ends the call
                // with an unauthorized result before any training query is built.
                var user = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
                // Trainings are scoped by this parent id, not by the caller's own id, so every
                // user under the same parent sees the same list.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                // Loads all navigations the mapper and the assign-to loop read, in a single SQL
                // query. The category is compared by underlying integer value.
                IQueryable<Training> query = _context.Trainings
                     .AsSingleQuery()
                     .Include(q => q.Modules)
                     .Include(q => q.TeamTrainings).ThenInclude(q => q.Team)
                     .Include(q => q.UserTrainings).ThenInclude(q => q.User!)
                     .Include(q => q.DepartmentTrainings).ThenInclude(q => q.Department)
                     .Include(q => q.LocationTrainings).ThenInclude(q => q.Location)
                     .Include(q => q.CreatedBy)
                     .Include(q => q.Assessment)
                     .Include(q => q.TrainingCategories!)
                     .ThenInclude(q => q.Category!)
                     .ThenInclude(q => q.CreatedBy)
                     .Where(q => q.UserId == parentId && (int)q.Category == (int)type)
                     .AsQueryable();
                // If the text is not a valid date, the term stays at DateTime.MinValue and skips
                // the shift below. The filter then only admits rows from the first day of
                // DateTime.MinValue.
                if (request.QueryType == GetAllTrainingRequestQueryType.CreatedAt)
                {
                    dateSearchTerm = DateTime.TryParse(request.SearchQuery, out var parsedDate)
                     ? parsedDate
                     : default;
                    dateSearchTerm = dateSearchTerm.Date;
                    // The listing shows CreatedAt in the user's timezone, so a parsed date names
                    // that local day; it is moved to the UTC instant at which that day starts.
                    if (dateSearchTerm != default)
                    {
                        // Sampling the offset at midday reads the offset in force on that day.
                        // Example: for UTC+5:30, noon UTC on day D reads as 17:30 local, so the
                        // offset is +5:30. The day then starts at D-1 18:30 UTC.
                        var probe = DateTime.SpecifyKind(dateSearchTerm.AddHours(12), DateTimeKind.Utc);
                        var offset = _timezoneHelper.ConvertToLocalTime(probe, timezone) - probe;
                        dateSearchTerm = DateTime.SpecifyKind(dateSearchTerm - offset, DateTimeKind.Utc);
                    }
                }
                // Unlike the other modes, this one filters even with an empty search. Empty
                // returns every training that has a linked assessment. Otherwise it keeps
                // trainings whose assessment title or description contains the trimmed text.
                if (request.QueryType == GetAllTrainingRequestQueryType.LinkedAssessment)
                {
                    if (string.IsNullOrEmpty(request.SearchQuery))
                    {
                        query = query.Where(r => r.AssessmentId != null);
                    }
                    else
                    {
                        query = query.Where(r =>
                    r.AssessmentId != null && _context.Assessments.Any(a =>
                        a.Id == r.AssessmentId &&
                        (EF.Functions.Like(a.Title, string.Format("%{0}%", request.SearchQuery.Trim())) ||
                         EF.Functions.Like(a.Description, string.Format("%{0}%", request.SearchQuery.Trim())))));
                    }
                }
                else if (!string.IsNullOrEmpty(request.SearchQuery))
                {
                    // These modes run only with a non-empty search. A query type with no case here
                    // leaves the query unfiltered.
                    switch (request.QueryType)
                    {
                        case GetAllTrainingRequestQueryType.Title:
                            // Matches the raw, untrimmed search text as a substring of the title.
                            query = query.Where(r => r.Title.Contains(request.SearchQuery));
                            break;

                        case GetAllTrainingRequestQueryType.InitiatedType:
                            // Passes the trimmed text, the property selector and the enum type to
                            // a shared extension that builds the enum match.
                            query = query.ApplyEnumFilter<Training, TrainingInitiatedTypeEnum>(
                                request.SearchQuery.Trim(),
                                r => r.InitiatedType,
                                typeof(TrainingInitiatedTypeEnum)
                            );
                            break;

                        case GetAllTrainingRequestQueryType.CreatedByName:
                            // Joining first and last name with one space lets a search such as
                            // "Ann Le" match across both parts.
                            query = query
                            .Where(r => r.CreatedBy != null &&
                            (r.CreatedBy.FirstName + " " + r.CreatedBy.LastName).Contains(request.SearchQuery));
                            break;

                        case GetAllTrainingRequestQueryType.CreatedAt:
                            // Half-open range in UTC covering exactly the 24 hours of the searched
                            // local day.
                            query = query.Where(r => r.CreatedAt >= dateSearchTerm && r.CreatedAt < dateSearchTerm.AddDays(1));
                            break;

                        case GetAllTrainingRequestQueryType.TotalModulesCount:
                            // Compares the module count as text. "3" matches exactly three
                            // modules, but "03" or " 3" match nothing. Because of the Any() guard,
                            // "0" never matches.
                            query = query
               .Where(r => r.Modules.Any() &&
                           r.Modules.Count.ToString() == request.SearchQuery);
                            break;

                        case GetAllTrainingRequestQueryType.Status:
                            // Substring match against the stored status text.
                            query = query.Where(r => r.StatusString.Contains(request.SearchQuery));
                            break;


                        case GetAllTrainingRequestQueryType.AssignedTo:

                            // Keeps a training if any non-deleted assignment matches the trimmed
                            // text. A match can come from a user's full name, or a team,
                            // department or location name.
                            query = query
                                    .Where(r =>
                                    (r.UserTrainings != null && r.UserTrainings.Any(ut =>
                                        !ut.IsDeleted &&
                                        EF.Functions.Like(ut.User.FirstName + " " + ut.User.LastName, string.Format("%{0}%", request.SearchQuery.Trim()))))
                                    ||
                                    (r.TeamTrainings != null && r.TeamTrainings.Any(tt =>
                                        !tt.IsDeleted &&
                                        EF.Functions.Like(tt.Team.Name, string.Format("%{0}%", request.SearchQuery.Trim()))))
                                    ||
                                    (r.DepartmentTrainings != null && r.DepartmentTrainings.Any(dt =>
                                        !dt.IsDeleted &&
                                        EF.Functions.Like(dt.Department.Name, string.Format("%{0}%", request.SearchQuery.Trim()))))
                                    ||
                                    (r.LocationTrainings != null && r.LocationTrainings.Any(lt =>
                                        !lt.IsDeleted &&
                                        EF.Functions.Like(lt.Location.Name, string.Format("%{0}%", request.SearchQuery.Trim()))))
                                );

                            break;
                    }
                }

                // The category filter applies only when enabled. Soft-deleted category links never
                // count as a category in any branch.
                if (request.IsCategoryFilterEnabled)
                {
                    // A null or empty id list counts as no id filter.
                    bool hasCategoryFilter = request.CategoryIds != null && request.CategoryIds.Any();

                    // Union case: trainings with no live category link, or with a live link to one
                    // of the requested ids.
                    if (request.UnCategorized && hasCategoryFilter)
                    {
                        query = query.Where(t =>
                        (t.TrainingCategories == null || !t.TrainingCategories.Any(tc => !tc.IsDeleted)) ||
                        (t.TrainingCategories != null && t.TrainingCategories.Any(tc => !tc.IsDeleted &&
                            request.CategoryIds!.Contains(tc.CategoryId))));
                    }
                    else if (request.UnCategorized)
                    {
                        // Only trainings that have no live category link.
                        query = query.Where(t => t.TrainingCategories == null || !t.TrainingCategories.Any(tc => !tc.IsDeleted));
                    }
                    else if (hasCategoryFilter)
                    {
                        // Only trainings linked to at least one requested id.
                        query = query.Where(t => t.TrainingCategories != null &&
                            t.TrainingCategories.Any(tc => !tc.IsDeleted && request.CategoryIds!.Contains(tc.CategoryId)));
                    }
                    else
                    {
                        // Enabled with no ids and uncategorized off: keeps every training that has
                        // at least one live category, excluding uncategorized ones.
                        query = query.Where(t => t.TrainingCategories != null && t.TrainingCategories.Any(tc => !tc.IsDeleted));
                    }
                }



                // Ordering before paging keeps page boundaries consistent by newest CreatedAt.
                var trainings = await query.OrderByDescending(q => q.CreatedAt)
                .ToPagedResultAsync(request.PageNumber, request.PageSize);

                // An empty page, for any reason, is reported as not-found rather than as an empty
                // success.
                if (trainings.Items.Count == 0)
                {
                    return ApiResult.ResponseNotFound("No trainings found on the server!");
                }
                // The loop pairs response[i] with Items[i], so it depends on the mapped list
                // keeping the order and count of the entities.
                var response = _mapper.Map<List<TrainingListResponse>>(trainings.Items);
                for (int i = 0; i < response.Count; i++)
                {
                    var r = response[i];
                    var t = trainings.Items[i];
                    // The mapper's CreatedAt string is parsed back, converted to the user's
                    // timezone, and then overwritten. It becomes a combined date-time string plus
                    // separate date and time strings.
                    var createdAtDate = _timezoneHelper.ConvertToLocalTime(DateTime.Parse(r.CreatedAt), timezone);
                    r.CreatedAt = createdAtDate.ToString($"{dateFormat} {timeFormat}");
                    r.CreatedAtDate = createdAtDate.ToString(dateFormat);
                    r.CreatedAtTime = createdAtDate.ToString(timeFormat);
                    // Names are gathered in order users, teams, departments, locations. Duplicates
                    // are removed only within each group, so a team and a user with the same name
                    // both appear.
                    var assignToNames = new List<string>();
                    // UserTrainings
                    if (t.UserTrainings != null)
                    {
                        if (t.UserTrainings.Any(ut => !ut.IsDeleted))
                        {
                            // Names are trimmed, so a user with no last name yields just the first
                            // name. Names that are entirely blank are dropped.
                            var userNames = t.UserTrainings
                                .Where(ut => !ut.IsDeleted && ut.User != null)
                                .Select(ut => $"{ut.User.FirstName} {ut.User.LastName}".Trim())
                                .Where(n => !string.IsNullOrEmpty(n))
                                .Distinct()
                                .ToList();
                            if (userNames.Any())
                            {
                                assignToNames.AddRange(userNames);
                            }
                        }
                    }
                    // TeamTrainings
                    if (t.TeamTrainings != null)
                    {
                        if (t.TeamTrainings.Any(tt => !tt.IsDeleted && tt.Team != null))
                        {
                            // Team names come only from non-deleted links with a loaded team.
                            // Empty names are skipped.
                            var teamNames = t.TeamTrainings
                                .Where(tt => !tt.IsDeleted && tt.Team != null)
                                .Select(tt => tt.Team!.Name)
                                .Where(n => !string.IsNullOrEmpty(n))
                                .Distinct()
                                .ToList();
                            if (teamNames.Any())
                            {
                                assignToNames.AddRange(teamNames);
                            }
                        }
                    }
                    // DepartmentTrainings
                    if (t.DepartmentTrainings != null)
                    {
                        if (t.DepartmentTrainings.Any(dt => !dt.IsDeleted && dt.Department != null))
                        {
                            // Same rule for departments: live links only, with blank names
                            // skipped.
                            var departmentNames = t.DepartmentTrainings
                                    .Where(dt => !dt.IsDeleted && dt.Department != null)
                                    .Select(dt => dt.Department!.Name)
                                    .Where(n => !string.IsNullOrEmpty(n))
                                    .Distinct()
                                    .ToList();
                            if (departmentNames.Any())
                            {
                                assignToNames.AddRange(departmentNames);
                            }
                        }
                    }
                    // LocationTrainings
                    if (t.LocationTrainings != null)
                    {
                        if (t.LocationTrainings.Any(lt => !lt.IsDeleted && lt.Location != null))
                        {
                            // Same rule for locations: live links only, with blank names skipped.
                            var locationNames = t.LocationTrainings
                                    .Where(lt => !lt.IsDeleted && lt.Location != null)
                                    .Select(lt => lt.Location!.Name)
                                    .Where(n => !string.IsNullOrEmpty(n))
                                    .Distinct()
                                    .ToList();
                            if (locationNames.Any())
                            {
                                assignToNames.AddRange(locationNames);
                            }
                        }
                    }
                    // Null when nothing is assigned, instead of an empty string.
                    r.AssignToDisplay = assignToNames.Count > 0 ? string.Join(", ", assignToNames) : null;
                }
                // The enriched rows are wrapped with the paging totals from the database query.
                return ApiResult.ResponseSuccess(new PagedResult<TrainingListResponse>(response, trainings.TotalCount, trainings.PageNumber, trainings.PageSize));
            }
            catch (Exception ex)
            {
                // Any exception is logged with the requested category type. It is returned as a
                // server error carrying the inner exception's message when one exists, otherwise
                // the outer exception's message.
                _logger.LogError(ex, "GetAllAsync failed for Type {Type}: {Message}", type, ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
