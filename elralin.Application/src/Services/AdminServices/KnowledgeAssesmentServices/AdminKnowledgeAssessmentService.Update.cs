/*
 * Updates one knowledge assessment owned by the caller's parent account. It first copies the
 * assessment's current state into history tables, then rewrites the fields, settings, questions,
 * answers, assignees and category links. UpdateAsync works through _context, _currentUser and
 * _extractParent. The order matters: request validation, the user lookup, the ownership lookup and
 * the category check all run before anything is written. After that the snapshot rows are saved,
 * then the edits, with several SaveChangesAsync calls along the way. Any exception becomes a
 * server-error result.
 */
using FluentValidation.Results;
using Google.Cloud.Storage.V1;
using MediatR;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Requests.AdminRequests.KnowledgeAssessmentCreate;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.CategoryAggregate;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.TrainingHistoryAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Security;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using QRCoder;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;
using elralin.Shared.Responses;

namespace elralin.Application.Services.AdminServices.KnowledgeAssesmentServices
{
    public partial class AdminKnowledgeAssessmentService : IAdminKnowledgeAssessmentService, IAppService
    {

        /// <summary>
        /// Returns an ApiResult instead of throwing: 400 for failed request validation or bad
        /// category IDs, 401 when the current user has no row in Users, 404 when no matching
        /// assessment exists for the owner, a server error for any exception, and success
        /// otherwise. The id argument selects the assessment and the request supplies the new
        /// values.
        /// </summary>
        public async Task<ApiResult> UpdateAsync(Guid id, UpdateKnowledgeAssessmentRequest request)
        {
            try
            {
                // ValidateAsync fills request.IsValid and request.ValidationResult, so it has to
                // run before either is read. Its errors are wrapped in an ErrorList for the 400
                // response.
                await request.ValidateAsync();
                if (!request.IsValid)
                {
                    var errorList = new ErrorList(request.ValidationResult.Errors);
                    return ApiResult.ResponseBadRequest(errorList);
                }

                var userInfo = _currentUser.GetCurrentUser();

                //is user available on db
                var isUserAvailableOnDb = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
                // The id from the session is checked against the database, so a session whose user
                // has no row gets 401 instead of going on.
                if (isUserAvailableOnDb is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // Assessments and categories are matched on UserId equal to this parent id, not
                // the caller's own id. Ownership checks below use parentId, while audit fields
                // such as CreatedById use userInfo.Id.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);


                // fetch assessment
                var assessment = await _context.Assessments
                    .Include(q => q.UserAssessments)
                         .ThenInclude(q => q.User)
                    .Include(q => q.DepartmentAssessments)
                         .ThenInclude(q => q.Department)
                    .Include(q => q.TeamAssessments)
                         .ThenInclude(q => q.Team)
                    .Include(q => q.AssessmentQuestions)
                         .ThenInclude(q => q.QuestionAnswers)
                    .Include(q => q.KnowledgeAssessmentCategories)
                     .ThenInclude(kac => kac.Category) // 👈 Load related Category
                .Include(q => q.LinkedTrainings)
                .Include(q => q.LearningPaths)
                .Where(q => q.UserId == parentId && q.Id == id && q.AssessmentType == AssessmentTypeEnum.OnlyAssessment)
                .FirstOrDefaultAsync();

                // The query also required AssessmentType OnlyAssessment, so an assessment of
                // another type with this id, or one with a different owner, also ends up here as
                // 404. The includes loaded the assignment links, questions with answers,
                // categories, linked trainings and learning paths.
                if (assessment is null)
                {
                    return ApiResult.ResponseNotFound("No assessment found on the server!");
                }

                // Validate requested category IDs before any changes are saved
                if (request.CategoryIds != null && request.CategoryIds.Any())
                {
                    var requestedValidCategoryCount = await _context.Categories
                        .Where(c => request.CategoryIds.Contains(c.Id) && !c.IsDeleted && c.UserId == parentId)
                        .CountAsync();

                    // The query counts distinct matching rows, while CategoryIds.Count includes
                    // repeats, so duplicates fail too. For [A, A] with A valid, the query counts 1
                    // instead of 2 and the request is rejected. Deleted categories and ones owned
                    // by another parent also lower the count. This runs before any save, so a
                    // rejected request writes nothing.
                    if (requestedValidCategoryCount != request.CategoryIds.Count)
                    {
                        return ApiResult.ResponseBadRequest("One or more category IDs are invalid.");
                    }
                }

                // Create Assessment history 
                var assessmentHistory = new AssessmentHistory
                {
                    SourceAssessmentId = assessment.Id,
                    Version = assessment.Version,
                    Title = assessment.Title,
                    Description = assessment.Description,
                    VisibilityStatus = assessment.VisibilityStatus,
                    AssessmentCreationType = assessment.AssessmentCreationType,
                    AssessmentType = assessment.AssessmentType,
                    AssigneeType = assessment.AssigneeType,
                    UserId = assessment.UserId,
                };

                // The snapshot copies the assessment's fields as they are before the edits below,
                // including the old Version.
                _context.AssessmentHistories.Add(assessmentHistory);
                // The snapshot is saved at once, ahead of the audit log and the per-assignee
                // history rows, which all carry its Id.
                await _context.SaveChangesAsync();

                // Each update is logged as a NonMaterial revision with an empty summary and no
                // re-assessment required. CreatedById is the acting user and UserId the parent
                // owner.
                var trainingRevisionAudit = new TrainingAuditLog
                {
                    AssessmentId = assessment.Id,
                    AssessmentHistoryId = assessmentHistory.Id,
                    Version = assessment.Version,
                    RevisionType = TrainingRevisionType.NonMaterial,
                    RevisionSummary = "",
                    RequiresReAssessment = false,
                    CreatedById = userInfo.Id,
                    UserId = parentId,
                    CreatedAt = DateTime.UtcNow,
                };
                _context.TrainingAuditLogs.Add(trainingRevisionAudit);

                // The history row and the audit log point at each other: the log holds the history
                // Id, and here the history gets the log Id. Both are written by the save that
                // follows.
                assessmentHistory.TrainingAuditLogId = trainingRevisionAudit.Id;
                _context.AssessmentHistories.Update(assessmentHistory);

                await _context.SaveChangesAsync();

                // 2) User Assessment History
                if (assessment.UserAssessments.Any())
                {
                    // Writes one history row per current user link, recording the link Id and the
                    // user; the team and department blocks below do the same for their links.
                    // These collections come from the includes, so they reflect the links before
                    // the assignee replacement further down.
                    foreach (var ua in assessment.UserAssessments)
                    {
                        var userAssessmentHistory = new UserAssessmentHistory
                        {
                            AssessmentHistoryId = assessmentHistory.Id,
                            SourceUserAssessmentId = ua.Id,
                            UserId = ua.UserId
                        };

                        _context.UserAssessmentHistories.Add(userAssessmentHistory);
                    }
                    await _context.SaveChangesAsync();
                }

                // 3) Team Assessment History
                if (assessment.TeamAssessments.Any())
                {
                    foreach (var ta in assessment.TeamAssessments)
                    {
                        var teamAssessmentHistory = new TeamAssessmentHistory
                        {
                            AssessmentHistoryId = assessmentHistory.Id,
                            SourceTeamAssessmentId = ta.Id,
                            TeamId = ta.TeamId
                        };

                        _context.TeamAssessmentHistories.Add(teamAssessmentHistory);
                    }

                    await _context.SaveChangesAsync();
                }

                // 4) Department Assessment History
                if (assessment.DepartmentAssessments.Any())
                {
                    foreach (var da in assessment.DepartmentAssessments)
                    {
                        var departmentAssessmentHistory = new DepartmentAssessmentHistory
                        {
                            AssessmentHistoryId = assessmentHistory.Id,
                            SourceDepartmentAssessmentId = da.Id,
                            DepartmentId = da.DepartmentId
                        };

                        _context.DepartmentAssessmentHistories.Add(departmentAssessmentHistory);
                    }

                    await _context.SaveChangesAsync();
                }


                // 5) Assigned Assessment and it's attempts history
                var assignedAssessments = await _context.AssignedAssessments
                                                    .Where(q => q.AssessmentId == assessment.Id)
                                                    .Include(x => x.AssignedAssessmentAttempts)
                                                    .ThenInclude(x => x.AssessmentResults)
                                                    .ToListAsync();
                // Each assigned assessment is copied with its dates, retake rules, attempt counts,
                // scores and statuses. Each of its attempts is copied with its score, number, time
                // and status. SourceAssignedAssessmentId and SourceAttemptId tie the copies back
                // to the source rows.
                if (assignedAssessments != null && assignedAssessments.Any())
                {
                    foreach (var assignedAssessment in assignedAssessments)
                    {
                        var assignedAssessmentHistory = new AssignedAssessmentHistory
                        {
                            SourceAssignedAssessmentId = assignedAssessment.Id,
                            AssessmentHistoryId = assessmentHistory.Id,
                            AssignedAt = assignedAssessment.AssignedAt,
                            StartedAt = assignedAssessment.StartedAt,
                            CompletedAt = assignedAssessment.CompletedAt,
                            UserId = assignedAssessment.UserId,
                            IsRetakeEnabled = assignedAssessment.IsRetakeEnabled,
                            RetakeDelay = assignedAssessment.RetakeDelay,
                            TimeTaken = assignedAssessment.TimeTaken,
                            PassingPercentage = assignedAssessment.PassingPercentage,
                            MaxAttemptCount = assignedAssessment.MaxAttemptCount,
                            CurrentAttemptCount = assignedAssessment.CurrentAttemptCount,
                            TotalScore = assignedAssessment.TotalScore,
                            ObtainedScore = assignedAssessment.ObtainedScore,
                            ProgressStatus = assignedAssessment.ProgressStatus,
                            AssessmentStatus = assignedAssessment.AssessmentStatus,
                        };
                        // The history row is tracked before its attempts, which take its Id as
                        // AssignedAssessmentHistoryId.
                        _context.AssignedAssessmentHistories.Add(assignedAssessmentHistory);
                        if (assignedAssessment.AssignedAssessmentAttempts != null && assignedAssessment.AssignedAssessmentAttempts.Any())
                        {
                            foreach (var attempt in assignedAssessment.AssignedAssessmentAttempts)
                            {
                                var attemptHistory = new AssignedAssessmentAttemptHistory
                                {
                                    Score = attempt.Score,
                                    Attempt = attempt.Attempt,
                                    TimeTaken = attempt.TimeTaken,
                                    Status = attempt.Status,
                                    SourceAttemptId = attempt.Id,
                                    AssignedAssessmentHistoryId = assignedAssessmentHistory.Id
                                };
                                _context.AssignedAssessmentAttemptHistories.Add(attemptHistory);
                            }
                            // A save runs for each assigned assessment that has attempts. The save
                            // after the loop writes history rows for any that had none. With an
                            // empty list nothing is added and no save runs.
                            await _context.SaveChangesAsync();
                        }
                    }
                    await _context.SaveChangesAsync();
                }

                // Update fields
                assessment.Title = request.Title;
                assessment.Description = request.Description;
                assessment.VisibilityStatus = request.VisibilityStatus;
                // Version is taken from the request as given; the old value survives only in the
                // history row. For example, an assessment at version 2 updated with Version 3 is
                // left at 3, with a history row holding 2.
                assessment.Version = request.Version;
                assessment.AssigneeType = request.AssigneeType;

                // This only marks the assessment modified. A later SaveChangesAsync writes it
                // together with the question and assignee edits.
                _context.Assessments.Update(assessment);

                // Fetch and update AssessmentSetting
                var assessmentSetting = await _context.AssessmentSettings
                    .Where(query => query.AssessmentId == assessment.Id)
                    .FirstOrDefaultAsync();

                // When the assessment has no settings row, the retake, attempt, score, passing and
                // shuffle values in the request are dropped and no row is created.
                if (assessmentSetting is not null)
                {
                    assessmentSetting.IsRetakeEnabled = request.IsRetakeEnabled;
                    assessmentSetting.MaxAttemptCount = request.MaxAttemptCount;
                    assessmentSetting.TotalScore = request.TotalScore;
                    assessmentSetting.PassingPercentage = request.PassingPercentage;
                    assessmentSetting.RetakeDelay = request.RetakeDelay;
                    assessmentSetting.ShuffleQuestionsAns = request.ShuffleQuestionsAns;
                    _context.AssessmentSettings.Update(assessmentSetting);
                }


                // Question Ids in the request decide what survives. Any stored question of this
                // assessment whose Id is absent is deleted together with its answers. For example,
                // stored Q1, Q2 and Q3 with a request holding Q1 and Q3 removes Q2 and Q2's
                // answers.
                var questionsToKeep = request.Questions.Select(x => x.Id).ToList();
                var questionsToDelete = await _context.AssessmentQuestions
                    .Where(q => !questionsToKeep.Contains(q.Id) && q.AssessmentId == assessment.Id)
                    .ToListAsync();

                if (questionsToDelete.Any())
                {
                    // Collect all IDs of questions to be deleted.
                    var questionIdsToDelete = questionsToDelete.Select(q => q.Id).ToList();

                    // Use AssessmentQuestionId for deletion
                    var answersToDelete = await _context.QuestionAnswers
                        .Where(q => questionIdsToDelete.Contains(q.AssessmentQuestionId))
                        .ToListAsync();

                    if (answersToDelete.Any())
                    {
                        // Answers are removed in the same batch as their questions, so both go in
                        // the same save.
                        _context.QuestionAnswers.RemoveRange(answersToDelete);
                    }

                    // Delete the questions
                    _context.AssessmentQuestions.RemoveRange(questionsToDelete);
                }

                // After deleting questions, delete answers no longer present in the request (filtering within existing questions)
                var answersToKeep = request.Questions.SelectMany(x => x.Answers).Select(x => x.Id).ToList();
                // Answers are removed only under questions that stay in the request and were
                // loaded for this assessment, so answers of other assessments are never touched.
                // If Q1 has answers A1 and A2 and the request sends Q1 with only A1, A2 is
                // removed.
                var assessmentQuestionIds = assessment.AssessmentQuestions.Select(x => x.Id).ToList();
                var answersToRemove = await _context.QuestionAnswers
                    .Where(q => !answersToKeep.Contains(q.Id) && questionsToKeep.Contains(q.AssessmentQuestionId) && assessmentQuestionIds.Contains(q.AssessmentQuestionId))
                    .ToListAsync();

                if (answersToRemove.Any())
                {
                    _context.QuestionAnswers.RemoveRange(answersToRemove);
                }

                // Update existing questions and answers
                foreach (var question in request.Questions)
                {
                    // Each requested question is looked up by Id within this assessment. A match
                    // is updated in place along with its answers. A miss, such as a new question
                    // whose Id matches nothing stored, is added as a new row.
                    var currentQuestion = await _context.AssessmentQuestions
                        .FirstOrDefaultAsync(q => q.Id == question.Id && q.AssessmentId == assessment.Id);

                    if (currentQuestion is not null)
                    {
                        // Update the question
                        currentQuestion.Title = question.Title;
                        // AcceptedAnswerLabel from the request is stored as CorrectAnswer; title,
                        // index, type and score are overwritten as well.
                        currentQuestion.CorrectAnswer = question.AcceptedAnswerLabel;
                        currentQuestion.Index = question.Index;
                        currentQuestion.QuestionType = question.QuestionType;
                        currentQuestion.Score = question.Score;

                        _context.AssessmentQuestions.Update(currentQuestion);

                        // Update or add answers
                        foreach (var answer in question.Answers)
                        {
                            // An answer is matched by its Id and by belonging to this question, so
                            // an answer Id from another question creates a new answer here and
                            // leaves that one unchanged.
                            var answerToUpdate = await _context.QuestionAnswers
                                .FirstOrDefaultAsync(q => q.Id == answer.Id && q.AssessmentQuestionId == currentQuestion.Id);

                            if (answerToUpdate is not null)
                            {
                                // Update existing answer
                                answerToUpdate.Title = answer.Title;
                                answerToUpdate.Label = answer.Label;
                                answerToUpdate.Index = answer.Index;
                                _context.QuestionAnswers.Update(answerToUpdate);
                            }
                            else
                            {
                                // Add new answer
                                var newAnswer = new QuestionAnswer()
                                {
                                    AssessmentQuestionId = currentQuestion.Id,
                                    Title = answer.Title,
                                    Label = answer.Label
                                };
                                // New answers under an existing question take only Title and Label
                                // from the request.
                                _context.QuestionAnswers.Add(newAnswer);
                            }
                        }
                    }
                    else
                    {
                        // Add new question
                        var newQuestion = new AssessmentQuestion()
                        {
                            AssessmentId = assessment.Id,
                            Title = question.Title,
                            CorrectAnswer = question.AcceptedAnswerLabel,
                            Index = question.Index,
                            QuestionType = question.QuestionType,
                            Score = question.Score
                        };

                        // New questions and their answers are only tracked here. The answers
                        // reference newQuestion.Id, and a later save writes them all.
                        _context.AssessmentQuestions.Add(newQuestion);

                        foreach (var answer in question.Answers)
                        {
                            var newAnswer = new QuestionAnswer()
                            {
                                AssessmentQuestionId = newQuestion.Id,
                                Title = answer.Title,
                                Label = answer.Label
                            };

                            _context.QuestionAnswers.Add(newAnswer);
                        }
                    }
                }

                // Process assignees (if the assessment is user, team, or department-based)
                if (request.Assignees.Count > 0)
                {
                    // A non-empty Assignees list replaces every user, department and team link of
                    // the assessment, whatever the earlier assignee type was. An empty list leaves
                    // the existing links as they are.
                    var userAssessments = await _context.UserAssessments
                    .Where(q => q.AssessmentId == assessment.Id)
                    .ToListAsync();
                    if (userAssessments.Count > 0)
                    {
                        _context.UserAssessments.RemoveRange(userAssessments);
                    }

                    var deptAssessments = await _context.DepartmentAssessments
                   .Where(q => q.AssessmentId == assessment.Id)
                   .ToListAsync();
                    if (deptAssessments.Count > 0)
                    {
                        _context.DepartmentAssessments.RemoveRange(deptAssessments);
                    }


                    var teamAssessments = await _context.TeamAssessments
                   .Where(q => q.AssessmentId == assessment.Id)
                   .ToListAsync();
                    if (teamAssessments.Count > 0)
                    {
                        _context.TeamAssessments.RemoveRange(teamAssessments);
                    }

                    // The removals of all three link kinds are written here, before the
                    // replacement links are tracked.
                    await _context.SaveChangesAsync();

                    // Each assignee Id is read as a user, department or team Id according to
                    // request.AssigneeType, the same value stored on the assessment above. A type
                    // that matches none of the three leaves the assessment with no links after the
                    // removals.
                    foreach (var assignee in request.Assignees)
                    {
                        if (request.AssigneeType == TrainingAssigneeTypeEnum.User)
                        {
                            var user = new UserAssessment()
                            {
                                AssessmentId = assessment.Id,
                                UserId = assignee.Id
                            };
                            _context.UserAssessments.Add(user);
                        }
                        else if (request.AssigneeType == TrainingAssigneeTypeEnum.Department)
                        {
                            var department = new DepartmentAssessment()
                            {
                                AssessmentId = assessment.Id,
                                DepartmentId = assignee.Id
                            };
                            _context.DepartmentAssessments.Add(department);
                        }
                        else if (request.AssigneeType == TrainingAssigneeTypeEnum.Team)
                        {
                            var team = new TeamAssessment()
                            {
                                AssessmentId = assessment.Id,
                                TeamId = assignee.Id
                            };
                            _context.TeamAssessments.Add(team);
                        }
                    }
                }

                // CategoryIds decides the category links: null keeps them as they are, an empty
                // list removes them all, and a non-empty list replaces them with exactly the
                // requested ones.
                if (request.CategoryIds != null)
                {
                    // 1 Fetch current links
                    var currentLinks = await _context.KnowledgeAssessmentCategories
                        .Where(kac => kac.AssessmentId == id)
                        .ToListAsync();

                    // 2  Remove existing links
                    if (currentLinks.Any())
                    {
                        _context.KnowledgeAssessmentCategories.RemoveRange(currentLinks);
                    }

                    // 3 Validate new category IDs
                    if (request.CategoryIds.Any())
                    {
                        // Repeats the ownership, deletion and duplicate check done before the
                        // snapshot. A mismatch returns 400 here without reaching the saves below.
                        var validCategoryCount = await _context.Categories
                            .Where(c => request.CategoryIds.Contains(c.Id) && !c.IsDeleted && c.UserId == parentId)
                            .CountAsync();

                        if (validCategoryCount != request.CategoryIds.Count)
                        {
                            return ApiResult.ResponseBadRequest("One or more category IDs are invalid.");
                        }

                        // 4 Create new links based on the request
                        var newLinks = request.CategoryIds.Select(categoryId => new KnowledgeAssessmentCategory
                        {
                            AssessmentId = id,
                            CategoryId = categoryId,
                            CreatedAt = DateTime.UtcNow // Set creation timestamp
                        }).ToList(); // Materialize the list

                        // 5 Add new links
                        await _context.KnowledgeAssessmentCategories.AddRangeAsync(newLinks);
                    }
                    // Save category link changes
                    await _context.SaveChangesAsync();
                }

                // Save all changes to the database
                await _context.SaveChangesAsync();

                // By this point the last SaveChangesAsync has written everything still tracked:
                // field, settings, question, answer, assignee and category changes. The message
                // echoes the requested title.
                return ApiResult.ResponseSuccess($"You have successfully updated the knowledge assessment named as '{request.Title}'");
            }
            catch (Exception ex)
            {
                // Uses the inner exception's message when there is one, since wrappers such as
                // Entity Framework's DbUpdateException carry the database error there. Otherwise
                // it uses the exception's own message.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
