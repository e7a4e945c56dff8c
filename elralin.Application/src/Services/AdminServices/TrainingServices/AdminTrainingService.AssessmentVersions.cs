/*
 * Builds an admin report of assessment results for one training, grouped by training version and
 * split into simple and advanced trainings. It reads two sets of data: the current assignments of
 * the training, and the archived assignment histories whose training snapshot points back to it
 * and required re-assessment. Each set is paged separately with the same page number and size.
 * Both sets go through the same per-trainee mapping: scores are summed, a pass or fail status is
 * derived from assessment statuses, and attempts are listed newest first. Current results form one
 * version group per kind, each history row is merged into the group with its version or starts a
 * new one, and groups are returned in descending version order.
 */
using elralin.Application.Services.UserServices.TrainingServices;
using FluentEmail.Core;
using MediatR;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces.CertificateInterfaces;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.TrainingHistoryAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Services.AdminServices.TrainingServices;

public partial class AdminTrainingService : IAdminTrainingService, IAppService
{
    /// <summary>
    /// Returns a single-item page whose item holds the advanced and simple version groups. The
    /// total count is the sum of the two underlying total counts, not the number of groups. Guards
    /// run in order (null request, session, user record, parent id, attestation support), and each
    /// returns its own error result before any training data is read. Any exception is caught,
    /// logged with the training id and type, and turned into a server-error result carrying the
    /// exception message.
    /// </summary>
    public async Task<ApiResult<PagedResult<TrainingAssessmentListWithVersionResponse>>> GetAssessmentsWithVersionAsync(
        GetAllTrainingAssessmentRequest request, Guid id, TrainingCategoryEnum type)
    {
        // A null request is rejected before the try block, so the paging values are read later
        // without further checks.
        if (request is null)
        {
            return ApiResult<PagedResult<TrainingAssessmentListWithVersionResponse>>.ResponseBadRequest(
                "Request cannot be null.");
        }

        try
        {
            // The current user comes from the request's security context; an empty id means there
            // is no signed-in user.
            var userInfo = _currentUser.GetCurrentUser();
            if (userInfo?.Id == Guid.Empty)
            {
                return ApiResult<PagedResult<TrainingAssessmentListWithVersionResponse>>.ResponseUnauthorized(
                    "No active user session found. Please log in to continue.");
            }

            // The user row is read without tracking only to confirm the account exists; none of
            // its fields are used afterward.
            var user = await _context.Users.AsNoTracking().FirstOrDefaultAsync(query => query.Id == userInfo.Id);

            if (user == null)
            {
                return ApiResult<PagedResult<TrainingAssessmentListWithVersionResponse>>.ResponseUnauthorized(
                    "User not found.");
            }

            // The parent id is only checked for being empty here; an empty value stops the request
            // with NotFound.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            if (parentId == Guid.Empty)
            {
                return ApiResult<PagedResult<TrainingAssessmentListWithVersionResponse>>.ResponseNotFound(
                    "Parent ID not found for the user.");
            }

            // The metadata for the requested category decides whether this report applies at all;
            // categories without attestation support get BadRequest, whatever the training id.
            var supportsAttestations = _metadataFactory.GetMetadata(type).SupportsAttestation;
            if (!supportsAttestations)
            {
                return ApiResult<PagedResult<TrainingAssessmentListWithVersionResponse>>.ResponseBadRequest(
                    "Policies and Procedures type assessments are only supported!");
            }

            // Current assignments of the training: rows with the given training id whose training
            // category has the same numeric value as the requested type, the two enums being
            // compared through int casts. Modules, their assessments with attempts and assessment
            // definitions, the module definition and the assignee are eagerly loaded, because the
            // mapping below reads all of them after the query has run.
            var query = _context.AssignedTrainings
                .AsNoTracking()
                .Where(x => x.TrainingId == id && (int)x.Training.Category == (int)type)
                .Include(x => x.Training)
                .Include(x => x.AssignedModules)
                .ThenInclude(x => x.AssignedAssessments)
                .ThenInclude(x => x.AssignedAssessmentAttempts)
                .Include(x => x.AssignedModules)
                .ThenInclude(x => x.AssignedAssessments)
                .ThenInclude(x => x.Assessment)
                .Include(x => x.AssignedModules)
                .ThenInclude(x => x.TrainingModule)
                .Include(x => x.AssignedTo);

            // The current assignments are paged on their own; the history query below is paged
            // again with the same page number and size, so one page can draw on up to twice
            // PageSize rows.
            var pagedAssignedTrainings = await query.ToPagedResultAsync(request.PageNumber, request.PageSize);

            // Archived assignments tied to this training through their training snapshot's
            // SourceTrainingId. Rows must have a history id, the same category, and an audit log
            // that marks the change as requiring re-assessment. Histories from changes that did
            // not require re-assessment never appear in the report.
            var faq = _context.AssignedTrainingHistories.AsNoTracking()
                .Include(x => x.Training)
                .Where(x => x.TrainingHistoryId != null && x.Training.SourceTrainingId == id &&
                            (int)x.Training.Category == (int)type &&
                            x.Training.TrainingAuditLog.RequiresReAssessment == true)
                .Include(x => x.Training)
                .ThenInclude(x => x.TrainingAuditLog);

            // The same navigation graph as the current query is loaded for the history rows, whose
            // attempts are history attempt records instead of live ones.
            var pagedAssignedTrainingHistories = await faq
                .Include(x => x.AssignedModules)
                .ThenInclude(x => x.AssignedAssessments)
                .ThenInclude(x => x.AssignedAssessmentAttempts)
                .Include(x => x.AssignedModules)
                .ThenInclude(x => x.AssignedAssessments)
                .ThenInclude(x => x.Assessment)
                .Include(x => x.AssignedModules)
                .ThenInclude(x => x.TrainingModule)
                .Include(x => x.AssignedTo)
                .ToPagedResultAsync(request.PageNumber, request.PageSize);

            // NotFound is returned only when both pages are empty; one empty set alone still
            // produces a report from the other.
            if ((pagedAssignedTrainings?.Items is null || !pagedAssignedTrainings.Items.Any()) &&
                (pagedAssignedTrainingHistories?.Items is null || !pagedAssignedTrainingHistories.Items.Any()))
            {
                return ApiResult<PagedResult<TrainingAssessmentListWithVersionResponse>>.ResponseNotFound(
                    "No assigned trainings found.");
            }

            // The response list only ever gets one element, added after both loops.
            var versionListResponseResponse = new List<TrainingAssessmentListWithVersionResponse>();

            // advanceList and simpleList collect per-trainee rows, while the WithVersion lists
            // hold the groups that are finally returned.
            var advanceList = new List<AdvanceTrainingAssessmentListResponse>();
            var simpleList = new List<SimpleTrainingAssessmentListResponse>();
            var advanceListWithVersion = new List<AdvanceTrainingAssessmentWithVersionListResponse>();
            var simpleListWithVersion = new List<SimpleTrainingAssessmentWithVersionListResponse>();

            // Sorting by CreatedAt happens in memory on the already-fetched page, so it orders
            // rows within this page only.
            foreach (var item in pagedAssignedTrainings.Items.OrderBy(x => x.CreatedAt))
            {
                // Assignments lacking an assignee or a module collection are skipped silently and
                // add nothing to the report.
                if (item?.AssignedTo is not null && item.AssignedModules is not null)
                {
                    var assignedTrainingModules = item.AssignedModules.ToList();
                    var isSimpleAssessment = item.Training?.TrainingType == TrainingTypeSimpleAdvncEnum.Simple;

                    // The assignment is skipped when no module has any assessment. For example,
                    // three modules that all have empty assessment lists give no row, while one
                    // module with a single assessment is enough to include the assignment.
                    if (!assignedTrainingModules.All(m =>
                            m.AssignedAssessments == null || !m.AssignedAssessments.Any()))
                    {
                        // Time taken is set only on modules with both timestamps. The entities
                        // were read without tracking and nothing is saved here, so the value lives
                        // only in memory for this request. Example: started 10:00 and completed
                        // 10:25 gives a 25-minute span passed to FormatTimeTaken.
                        foreach (var assignedTrainingModule in assignedTrainingModules.Where(x =>
                                     x.AssignedAssessments != null && x.StartedAt.HasValue && x.CompletedAt.HasValue))
                        {
                            assignedTrainingModule.TimeTaken =
                                TimeTakenExtension.FormatTimeTaken(assignedTrainingModule.CompletedAt.Value -
                                                                   assignedTrainingModule.StartedAt.Value);
                        }

                        // A training whose type is not Simple, including a missing Training, is
                        // mapped as advanced.
                        if (isSimpleAssessment)
                        {
                            // Simple rows have no per-module breakdown. Status is Pass only if
                            // every module has at least one assessment and all are Pass; otherwise
                            // it is Fail if any assessment failed, and otherwise Not Attempted.
                            // Example: modules [Pass, Pass] and [Pass] give Pass; [Pass] and []
                            // give Not Attempted; [Pass, Fail] gives Fail. Attempts come only from
                            // the first module's assessments, highest attempt number first.
                            // Statuses are compared by enum name text, so renaming those enum
                            // members changes the result.
                            simpleList.Add(new SimpleTrainingAssessmentListResponse
                            {
                                Version = item.Version,
                                TraineeName = $"{item.AssignedTo.FirstName} {item.AssignedTo.LastName}".Trim(),
                                TotalObtainedScore = item.AssignedModules.Sum(am =>
                                    am.AssignedAssessments?.Sum(aa => aa.ObtainedScore) ?? 0),
                                TotalScore =
                                    assignedTrainingModules.Sum(am =>
                                        am.AssignedAssessments?.Sum(aa => aa.TotalScore) ?? 0),
                                Status = item.AssignedModules.All(am =>
                                    am.AssignedAssessments != null && am.AssignedAssessments.Any() &&
                                    am.AssignedAssessments.All(aa => aa.AssessmentStatus.ToString() == "Pass"))
                                    ? "Pass"
                                    : item.AssignedModules.Any(am =>
                                        am.AssignedAssessments != null &&
                                        am.AssignedAssessments.Any(aa => aa.AssessmentStatus.ToString() == "Fail"))
                                        ? "Fail"
                                        : "Not Attempted",
                                Attempts = item.AssignedModules.FirstOrDefault()?.AssignedAssessments?
                                               .SelectMany(aa => aa.AssignedAssessmentAttempts ??
                                                                 new List<AssignedAssessmentAttempts>())
                                               .Select(attempt => new TrainingAssessmentAttemptsResponse
                                               {
                                                   AssessmentName = attempt.AssignedAssessment?.Assessment?.Title ??
                                                                    string.Empty,
                                                   TotalScore = attempt.AssignedAssessment?.TotalScore ?? 0,
                                                   ObtainedScore = attempt.Score,
                                                   Status = attempt.Status.ToString(),
                                                   TimeTaken = attempt.TimeTaken ?? string.Empty,
                                                   AttemptNo = attempt.Attempt
                                               })
                                               .OrderByDescending(q => q.AttemptNo).ToList() ??
                                           new List<TrainingAssessmentAttemptsResponse>()
                            });
                        }
                        else
                        {
                            // Advanced rows use the same totals and overall status as simple rows
                            // but add one entry per module that has assessments. A module's status
                            // follows a different rule from the overall one: Fail needs all its
                            // assessments to be Fail. So a module with [Pass, Fail] reports Not
                            // Attempted while the training as a whole reports Fail. Each module
                            // lists the attempts of all its assessments, highest attempt number
                            // first.
                            advanceList.Add(new AdvanceTrainingAssessmentListResponse
                            {
                                Version = item.Version,
                                TraineeName = $"{item.AssignedTo.FirstName} {item.AssignedTo.LastName}".Trim(),
                                TotalObtainedScore = item.AssignedModules.Sum(am =>
                                    am.AssignedAssessments?.Sum(aa => aa.ObtainedScore) ?? 0),
                                TotalScore =
                                    assignedTrainingModules.Sum(am =>
                                        am.AssignedAssessments?.Sum(aa => aa.TotalScore) ?? 0),
                                Status = item.AssignedModules.All(am =>
                                    am.AssignedAssessments != null && am.AssignedAssessments.Any() &&
                                    am.AssignedAssessments.All(aa => aa.AssessmentStatus.ToString() == "Pass"))
                                    ? "Pass"
                                    : item.AssignedModules.Any(am =>
                                        am.AssignedAssessments != null &&
                                        am.AssignedAssessments.Any(aa => aa.AssessmentStatus.ToString() == "Fail"))
                                        ? "Fail"
                                        : "Not Attempted",
                                Modules = assignedTrainingModules
                                    .Where(am => am.AssignedAssessments != null && am.AssignedAssessments.Any()).Select(
                                        am => new TrainingAssessmentModulesResponse
                                        {
                                            ModuleName = am.TrainingModule.Title ?? "",
                                            Status =
                                                am.AssignedAssessments != null && am.AssignedAssessments.Any() &&
                                                am.AssignedAssessments.All(aa =>
                                                    aa.AssessmentStatus.ToString() == "Pass")
                                                    ? "Pass"
                                                    : am.AssignedAssessments != null &&
                                                      am.AssignedAssessments.Any() &&
                                                      am.AssignedAssessments.All(aa =>
                                                          aa.AssessmentStatus.ToString() == "Fail")
                                                        ? "Fail"
                                                        : "Not Attempted",
                                            TotalScore = am.AssignedAssessments?.Sum(aa => aa.TotalScore) ?? 0,
                                            ObtainedScore = am.AssignedAssessments?.Sum(aa => aa.ObtainedScore) ?? 0,
                                            Attempts = am.AssignedAssessments?
                                                           .SelectMany(aa => aa.AssignedAssessmentAttempts ??
                                                                             new List<AssignedAssessmentAttempts>())
                                                           .Select(attempt => new TrainingAssessmentAttemptsResponse
                                                           {
                                                               AssessmentName = attempt.AssignedAssessment?.Assessment
                                                                   ?.Title ?? string.Empty,
                                                               TotalScore = attempt.AssignedAssessment?.TotalScore ??
                                                                            0,
                                                               ObtainedScore = attempt.Score,
                                                               Status = attempt.Status.ToString(),
                                                               TimeTaken = attempt.TimeTaken ?? string.Empty,
                                                               AttemptNo = attempt.Attempt
                                                           })
                                                           .OrderByDescending(q => q.AttemptNo).ToList() ??
                                                       new List<TrainingAssessmentAttemptsResponse>()
                                        }).ToList()
                            });
                        }
                    }
                }
            }

            // All current assignments go into a single advanced group labelled with the first
            // row's version, whatever versions the other rows carry.
            if (advanceList.Any())
            {
                advanceListWithVersion.Add(new AdvanceTrainingAssessmentWithVersionListResponse
                {
                    Version = advanceList.FirstOrDefault()?.Version, AdvanceAssessments = advanceList
                });
            }

            // The same single grouping applies to simple rows; history rows with a matching
            // version are appended to these groups later.
            if (simpleList.Any())
            {
                simpleListWithVersion.Add(new SimpleTrainingAssessmentWithVersionListResponse
                {
                    Version = simpleList.FirstOrDefault()?.Version, SimpleAssessments = simpleList
                });
            }

            // History rows are handled one at a time so each can be placed in the group matching
            // its own version.
            foreach (var item in pagedAssignedTrainingHistories.Items.OrderBy(x => x.CreatedAt))
            {
                // New lists are needed on each pass rather than Clear. The groups hold these list
                // objects as their contents, so clearing would empty groups already stored,
                // including the current-assignment groups built above.
                advanceList = new List<AdvanceTrainingAssessmentListResponse>();
                simpleList = new List<SimpleTrainingAssessmentListResponse>();

                // The same guards and skip rules apply as for current assignments.
                if (item?.AssignedTo is not null && item.AssignedModules is not null)
                {
                    var assignedTrainingModules = item.AssignedModules.ToList();
                    var isSimpleAssessment = item.Training?.TrainingType == TrainingTypeSimpleAdvncEnum.Simple;

                    if (!assignedTrainingModules.All(m =>
                            m.AssignedAssessments == null || !m.AssignedAssessments.Any()))
                    {
                        // As above, this duration is only set on the in-memory history module.
                        foreach (var assignedTrainingModule in assignedTrainingModules.Where(x =>
                                     x.AssignedAssessments != null && x.StartedAt.HasValue && x.CompletedAt.HasValue))
                        {
                            assignedTrainingModule.TimeTaken =
                                TimeTakenExtension.FormatTimeTaken(assignedTrainingModule.CompletedAt.Value -
                                                                   assignedTrainingModule.StartedAt.Value);
                        }

                        if (isSimpleAssessment)
                        {
                            // Built exactly like the simple current row, but from history attempt
                            // records.
                            simpleList.Add(new SimpleTrainingAssessmentListResponse
                            {
                                Version = item.Version,
                                TraineeName = $"{item.AssignedTo.FirstName} {item.AssignedTo.LastName}".Trim(),
                                TotalObtainedScore = item.AssignedModules.Sum(am =>
                                    am.AssignedAssessments?.Sum(aa => aa.ObtainedScore) ?? 0),
                                TotalScore =
                                    assignedTrainingModules.Sum(am =>
                                        am.AssignedAssessments?.Sum(aa => aa.TotalScore) ?? 0),
                                Status = item.AssignedModules.All(am =>
                                    am.AssignedAssessments != null && am.AssignedAssessments.Any() &&
                                    am.AssignedAssessments.All(aa => aa.AssessmentStatus.ToString() == "Pass"))
                                    ? "Pass"
                                    : item.AssignedModules.Any(am =>
                                        am.AssignedAssessments != null &&
                                        am.AssignedAssessments.Any(aa => aa.AssessmentStatus.ToString() == "Fail"))
                                        ? "Fail"
                                        : "Not Attempted",
                                Attempts = item.AssignedModules.FirstOrDefault()?.AssignedAssessments?
                                               .SelectMany(aa => aa.AssignedAssessmentAttempts ??
                                                                 new List<AssignedAssessmentAttemptHistory>())
                                               .Select(attempt => new TrainingAssessmentAttemptsResponse
                                               {
                                                   AssessmentName = attempt.AssignedAssessment?.Assessment?.Title ??
                                                                    string.Empty,
                                                   TotalScore = attempt.AssignedAssessment?.TotalScore ?? 0,
                                                   ObtainedScore = attempt.Score,
                                                   Status = attempt.Status.ToString(),
                                                   TimeTaken = attempt.TimeTaken ?? string.Empty,
                                                   AttemptNo = attempt.Attempt
                                               })
                                               .OrderByDescending(q => q.AttemptNo).ToList() ??
                                           new List<TrainingAssessmentAttemptsResponse>()
                            });
                        }
                        else
                        {
                            // Built like the advanced current row, except that every module is
                            // mapped here. Modules with no assessments are included and show Not
                            // Attempted, zero scores and an empty attempt list.
                            advanceList.Add(new AdvanceTrainingAssessmentListResponse
                            {
                                Version = item.Version,
                                TraineeName = $"{item.AssignedTo.FirstName} {item.AssignedTo.LastName}".Trim(),
                                TotalObtainedScore = item.AssignedModules.Sum(am =>
                                    am.AssignedAssessments?.Sum(aa => aa.ObtainedScore) ?? 0),
                                TotalScore =
                                    assignedTrainingModules.Sum(am =>
                                        am.AssignedAssessments?.Sum(aa => aa.TotalScore) ?? 0),
                                Status = item.AssignedModules.All(am =>
                                    am.AssignedAssessments != null && am.AssignedAssessments.Any() &&
                                    am.AssignedAssessments.All(aa => aa.AssessmentStatus.ToString() == "Pass"))
                                    ? "Pass"
                                    : item.AssignedModules.Any(am =>
                                        am.AssignedAssessments != null &&
                                        am.AssignedAssessments.Any(aa => aa.AssessmentStatus.ToString() == "Fail"))
                                        ? "Fail"
                                        : "Not Attempted",
                                Modules = item.AssignedModules
                                    .Select(
                                        am => new TrainingAssessmentModulesResponse
                                        {
                                            ModuleName = am.TrainingModule.Title ?? "",
                                            Status =
                                                am.AssignedAssessments != null && am.AssignedAssessments.Any() &&
                                                am.AssignedAssessments.All(aa =>
                                                    aa.AssessmentStatus.ToString() == "Pass")
                                                    ? "Pass"
                                                    : am.AssignedAssessments != null &&
                                                      am.AssignedAssessments.Any() &&
                                                      am.AssignedAssessments.All(aa =>
                                                          aa.AssessmentStatus.ToString() == "Fail")
                                                        ? "Fail"
                                                        : "Not Attempted",
                                            TotalScore = am.AssignedAssessments?.Sum(aa => aa.TotalScore) ?? 0,
                                            ObtainedScore = am.AssignedAssessments?.Sum(aa => aa.ObtainedScore) ?? 0,
                                            Attempts = am.AssignedAssessments?
                                                           .SelectMany(aa => aa.AssignedAssessmentAttempts ??
                                                                             new List<
                                                                                 AssignedAssessmentAttemptHistory>())
                                                           .Select(attempt => new TrainingAssessmentAttemptsResponse
                                                           {
                                                               AssessmentName = attempt.AssignedAssessment?.Assessment
                                                                   ?.Title ?? string.Empty,
                                                               TotalScore = attempt.AssignedAssessment?.TotalScore ??
                                                                            0,
                                                               ObtainedScore = attempt.Score,
                                                               Status = attempt.Status.ToString(),
                                                               TimeTaken = attempt.TimeTaken ?? string.Empty,
                                                               AttemptNo = attempt.Attempt
                                                           })
                                                           .OrderByDescending(q => q.AttemptNo)
                                                           .ToList() ?? new List<TrainingAssessmentAttemptsResponse>()
                                        }).ToList()
                            });
                        }
                    }

                    // The row joins the first group with an equal version if one exists, whether
                    // it came from the current assignments or an earlier history row; otherwise it
                    // starts a new group for that version.
                    if (advanceList.Any())
                    {
                        if (advanceListWithVersion.Any(x => x.Version == item.Version))
                        {
                            // FirstOrDefault finds a group here because the Any check above
                            // already found a match.
                            advanceListWithVersion.Where(x => x.Version == item.Version).FirstOrDefault()
                                ?.AdvanceAssessments.AddRange(advanceList);
                        }
                        else
                        {
                            advanceListWithVersion.Add(new AdvanceTrainingAssessmentWithVersionListResponse
                            {
                                Version = item.Version, AdvanceAssessments = advanceList
                            });
                        }
                    }

                    // Simple rows are merged the same way; since simpleList holds only this row, a
                    // new group's version equals item.Version.
                    if (simpleList.Any())
                    {
                        if (simpleListWithVersion.Any(x => x.Version == item.Version))
                        {
                            simpleListWithVersion.Where(x => x.Version == item.Version).FirstOrDefault()
                                ?.SimpleAssessments.AddRange(simpleList);
                        }
                        else
                        {
                            simpleListWithVersion.Add(new SimpleTrainingAssessmentWithVersionListResponse
                            {
                                Version = simpleList.FirstOrDefault()?.Version, SimpleAssessments = simpleList
                            });
                        }
                    }
                }
            }

            // Groups are ordered by Version descending, so the highest version appears first in
            // each list.
            versionListResponseResponse.Add(new TrainingAssessmentListWithVersionResponse
            {
                AdvanceAssessmentsWithVersion = advanceListWithVersion
                    .OrderByDescending(x => x.Version).ToList(),
                SimpleAssessmentWithVersion = simpleListWithVersion
                    .OrderByDescending(x => x.Version).ToList()
            });

            // The page number and size are echoed from the request, and the total count adds both
            // underlying totals. For example, 25 current and 7 history rows give 32 even though
            // one item is returned.
            return ApiResult<PagedResult<TrainingAssessmentListWithVersionResponse>>.ResponseSuccess(
                new PagedResult<TrainingAssessmentListWithVersionResponse>(
                    versionListResponseResponse,
                    pagedAssignedTrainings.TotalCount + pagedAssignedTrainingHistories.TotalCount,
                    request.PageNumber,
                    request.PageSize));
        }
        catch (Exception ex)
        {
            // The exception is logged with the training id and type before its message is returned
            // to the caller.
            _logger.LogError(ex,
                "GetAssessmentsWithVersionAsync failed for Training {TrainingId}, Type {Type}: {Message}",
                id, type, ex.Message);
            return ApiResult<PagedResult<TrainingAssessmentListWithVersionResponse>>.ResponseServerError(
                $"An error occurred: {ex.Message}");
        }
    }
}
