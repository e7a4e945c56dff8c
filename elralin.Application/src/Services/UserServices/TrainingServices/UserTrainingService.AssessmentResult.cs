/*
 * Scores a submitted assessment for the current user, either against the user's assigned module
 * assessment or against the training-level assessment tracked on the assignment row, and records
 * attempt counts, scores, pass or fail status and completion times. The entry method checks the
 * user, the training, the assignment and the request's AssessmentType, then hands off to one of
 * two scoring helpers. Both helpers share a PostTrainingResponse instance that they fill in place,
 * plus a single timestamp. They return null to mean "send the filled response" and return a ready
 * result otherwise. Both scoring paths call CalculateObtainedMarksForQuestionsAsync, which reads
 * each question's stored options and awards either the full score or nothing. Exceptions from any
 * step are logged and returned as a server error.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Requests.UserRequests.UserTrainings;
using elralin.Application.Responses.UserResponses.UserTrainings;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;

namespace elralin.Application.Services.UserServices.TrainingServices
{
    public partial class UserTrainingService : IUserTrainingService, IAppService
    {
        /// <summary>
        /// The type argument is not read. The assignment is loaded with its modules and their
        /// assessments, but only the training path receives it; the module path gets just the user
        /// id and finds its assessment by id.
        /// </summary>
        public async Task<ApiResult<PostTrainingResponse>> PostTraingAssesssmentResult(TrainingCategoryEnum type, PostTrainingAssessmentResult request)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (user is null)
                {
                    return ApiResult<PostTrainingResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // The training is matched on id alone, with no parent filter, so the assignment
                // lookup below is the step that ties it to the caller.
                var training = await _context.Trainings.Where(q => q.Id == request.TrainingId).FirstOrDefaultAsync();
                if (training is null)
                {
                    return ApiResult<PostTrainingResponse>.ResponseNotFound("No such training found on the server!");
                }

                var assignedTraining = await _context.AssignedTrainings
                    .Where(q => q.TrainingId == training.Id && q.AssignedToId == user.Id)
                    .Include(q => q.AssignedModules)
                    .ThenInclude(q => q.AssignedAssessments)
                    .FirstOrDefaultAsync();
                
                if (assignedTraining is null)
                {
                    return ApiResult<PostTrainingResponse>.ResponseNotFound("No such assigned training found on the server!");
                }

                // The comparison is ordinal and case-sensitive, so "Module" or "TRAINING" is
                // answered with Conflict before any scoring or write happens.
                if (request.AssessmentType != "module" && request.AssessmentType != "training")
                {
                    return ApiResult<PostTrainingResponse>.ResponseConflict("Invalid request type! Please provided a valid request type to process the request.");
                }

                var assessmentResponse = new PostTrainingResponse();
                // One UTC timestamp is passed to the helper, so the completion time and the time
                // taken are both measured against the same instant.
                var currentDateTime = DateTime.UtcNow;

                if (request.AssessmentType == "module")
                {
                    // A non-null result is returned as is. That includes the attempt-limit reply,
                    // which is a Success result carrying a Completed status and zeros, so a caller
                    // must read AssessmentStatus to see that nothing was scored.
                    var moduleResult = await ScoreModuleAssessmentAsync(userInfo.Id, request, assessmentResponse, currentDateTime);
                    if (moduleResult != null)
                    {
                        return moduleResult;
                    }
                }
                else if (request.AssessmentType == "training")
                {
                    var trainingResult = await ScoreTrainingAssessmentAsync(request, assignedTraining, assessmentResponse, currentDateTime);
                    if (trainingResult != null)
                    {
                        return trainingResult;
                    }
                }

                return ApiResult<PostTrainingResponse>.ResponseSuccess(assessmentResponse);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in UserTrainingService: {Message}", ex.Message);
                // Errors thrown inside the helpers land here too, such as a non-numeric TimeTaken
                // on the module path; the inner exception text is preferred when present.
                return ApiResult<PostTrainingResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Scores a module assessment and updates the assigned assessment attempt.
        /// Returns null on success, or an ApiResult error response.
        /// </summary>
        private async Task<ApiResult<PostTrainingResponse>?> ScoreModuleAssessmentAsync(Guid userId, PostTrainingAssessmentResult request, PostTrainingResponse assessmentResponse, DateTime currentDateTime)
        {
            // The assigned assessment is found by its own id and the user id only; it is not
            // checked against the assignment that the caller loaded.
            var currentAssessment = await _context.AssignedAssessments
                .Where(q => q.Id == request.AssessmentId && q.UserId == userId)
                .FirstOrDefaultAsync();

            if (currentAssessment is null)
            {
                return ApiResult<PostTrainingResponse>.ResponseNotFound("No such assessment found against the provided assessment id.");
            }

            // Check if attempt limit is reached (a single attempt when retake is disabled)
            if ((!currentAssessment.IsRetakeEnabled && currentAssessment.CurrentAttemptCount >= 1)
                || (currentAssessment.IsRetakeEnabled && currentAssessment.CurrentAttemptCount >= currentAssessment.MaxAttemptCount))
            {
                // This branch is reached when retakes are off and one attempt exists, or when
                // retakes are on and the count has reached MaxAttemptCount. For example, with
                // MaxAttemptCount 3 and three attempts made, this reply is sent and nothing is
                // incremented or saved.
                assessmentResponse.AssessmentStatus = PostAssessmentResultTypeEnum.Completed;
                assessmentResponse.ObtainedPercentage = "0.00";
                assessmentResponse.RemainingRetake = 0;
                assessmentResponse.ObtainedScore = 0;
                assessmentResponse.TotalScore = 0;
                assessmentResponse.MaxAttemptCount = currentAssessment.MaxAttemptCount;
                assessmentResponse.RetakeDelay = currentAssessment.RetakeDelay;
                return ApiResult<PostTrainingResponse>.ResponseSuccess(assessmentResponse);
            }

            // Increment attempt count and calculate score
            currentAssessment.CurrentAttemptCount++;
            // The count is raised before scoring, so the attempt row below records 1 for a first
            // try.
            var moduleTotalScore = currentAssessment.TotalScore;
            var obtainedMarks = await CalculateObtainedMarksForQuestionsAsync(currentAssessment.AssessmentId, request.Questions);
            // obtainedMarks is a double, so the division is floating point. For example, 7 of 10
            // gives 70, shown as "70.00", and a PassingPercentage of 70 passes because the test is
            // >=.
            var percentage = (obtainedMarks / moduleTotalScore) * 100;

            // Populate response
            assessmentResponse.AssessmentStatus = percentage >= currentAssessment.PassingPercentage ? PostAssessmentResultTypeEnum.Pass : PostAssessmentResultTypeEnum.Fail;
            assessmentResponse.ObtainedPercentage = percentage.ToString("F2");
            // The cast truncates any fractional mark toward zero.
            assessmentResponse.ObtainedScore = (int)obtainedMarks;
            // The value is clamped at zero. With MaxAttemptCount 3, the first attempt leaves 2,
            // and a count past the maximum gives 0 rather than a negative number.
            assessmentResponse.RemainingRetake = Math.Max(0, currentAssessment.MaxAttemptCount - currentAssessment.CurrentAttemptCount);
            assessmentResponse.TotalScore = moduleTotalScore;
            assessmentResponse.MaxAttemptCount = currentAssessment.MaxAttemptCount;
            assessmentResponse.RetakeDelay = currentAssessment.RetakeDelay;

            // Update assigned assessment
            currentAssessment.ObtainedScore = (int)obtainedMarks;
            // The status is overwritten on every scored attempt. A fail after an earlier pass sets
            // Fail, while the ProgressStatus and CompletedAt written by that pass remain.
            currentAssessment.AssessmentStatus = percentage >= currentAssessment.PassingPercentage ? AssessmentStatusEnum.Pass : AssessmentStatusEnum.Fail;
            
            // Calculate time taken
            var timeTaken = currentAssessment.StartedAt.HasValue ? (currentDateTime - currentAssessment.StartedAt.Value) : TimeSpan.Zero;

            // Only a pass records completion. The time taken here is measured on the server from
            // StartedAt, or is zero when StartedAt is unset.
            if (percentage >= currentAssessment.PassingPercentage)
            {
                currentAssessment.ProgressStatus = TrainingProgressStatus.Completed;
                currentAssessment.CompletedAt = currentDateTime;
                currentAssessment.TimeTaken = timeTaken.FormatTimeTaken();
            }

            // Add score to attempts
            var earnedScore = new AssignedAssessmentAttempts
            {
                Score = (int)obtainedMarks,
                Attempt = currentAssessment.CurrentAttemptCount,
                TimeTaken = request.TimeTaken != null && request.TimeTaken.Length > 0 ? TimeSpan.FromSeconds(double.Parse(request.TimeTaken)).FormatTimeTaken() : "",
                Status = percentage >= currentAssessment.PassingPercentage ? AssessmentStatusEnum.Pass : AssessmentStatusEnum.Fail,
                AssignedAssessmentId = currentAssessment.Id
            };
            // The attempt row keeps the client-reported TimeTaken, read as seconds with
            // double.Parse, so it can differ from the server-measured value above; a non-numeric
            // string throws and ends in the outer catch. One SaveChangesAsync writes this row
            // together with the changed assessment fields.
            _context.AssignedAssessmentAttempts.Add(earnedScore);
            await _context.SaveChangesAsync();

            return null; // Success
        }

        /// <summary>
        /// Scores a training assessment and updates the assigned training.
        /// Returns null on success, or an ApiResult error response.
        /// </summary>
        private async Task<ApiResult<PostTrainingResponse>?> ScoreTrainingAssessmentAsync(PostTrainingAssessmentResult request, AssignedTraining assignedTraining, PostTrainingResponse assessmentResponse, DateTime currentDateTime)
        {
            // The attempt limit comes from the assessment's setting. The attempt count, total
            // score, passing percentage and retake figures used for scoring all come from the
            // assignment row.
            var currentAssessment = await _context.Assessments
                .Where(q => q.Id == request.AssessmentId)
                .Include(q => q.AssessmentSetting)
                .FirstOrDefaultAsync();

            if (currentAssessment is null)
            {
                return ApiResult<PostTrainingResponse>.ResponseNotFound("No such assessment found against the provided assessment id.");
            }

            // Check if attempt limit is reached (a single attempt when retake is disabled or not configured)
            if (((currentAssessment.AssessmentSetting is null || !currentAssessment.AssessmentSetting.IsRetakeEnabled)
                    && assignedTraining.CurrentAttemptCount >= 1)
                || (currentAssessment.AssessmentSetting is not null 
                    && currentAssessment.AssessmentSetting.IsRetakeEnabled
                    && assignedTraining.CurrentAttemptCount >= currentAssessment.AssessmentSetting.MaxAttemptCount))
            {
                // A missing setting counts as retakes being off, which allows one attempt. The
                // reply then falls back to the assignment's MaxAttemptCount and RetakeDelay.
                assessmentResponse.AssessmentStatus = PostAssessmentResultTypeEnum.Completed;
                assessmentResponse.ObtainedPercentage = "0.00";
                assessmentResponse.RemainingRetake = 0;
                assessmentResponse.ObtainedScore = 0;
                assessmentResponse.TotalScore = 0;
                assessmentResponse.MaxAttemptCount = currentAssessment.AssessmentSetting?.MaxAttemptCount ?? assignedTraining.MaxAttemptCount;
                assessmentResponse.RetakeDelay = currentAssessment.AssessmentSetting?.RetakeDelay ?? assignedTraining.RetakeDelay;
                return ApiResult<PostTrainingResponse>.ResponseSuccess(assessmentResponse);
            }

            // Increment attempt count and calculate score
            assignedTraining.CurrentAttemptCount++;
            var moduleTotalScore = assignedTraining.TotalScore;
            var obtainedMarks = await CalculateObtainedMarksForQuestionsAsync(currentAssessment.Id, request.Questions);
            var percentage = (obtainedMarks / moduleTotalScore) * 100;

            // Populate response
            assessmentResponse.AssessmentStatus = percentage >= assignedTraining.PassingPercentage ? PostAssessmentResultTypeEnum.Pass : PostAssessmentResultTypeEnum.Fail;
            assessmentResponse.ObtainedPercentage = percentage.ToString("F2");
            assessmentResponse.ObtainedScore = (int)obtainedMarks;
            // Unlike the module path, this value is not clamped. It is negative whenever
            // CurrentAttemptCount exceeds the assignment's MaxAttemptCount, for example when the
            // setting's limit is higher.
            assessmentResponse.RemainingRetake = assignedTraining.MaxAttemptCount - assignedTraining.CurrentAttemptCount;
            assessmentResponse.TotalScore = moduleTotalScore;
            assessmentResponse.MaxAttemptCount = assignedTraining.MaxAttemptCount;
            assessmentResponse.RetakeDelay = assignedTraining.RetakeDelay;

            // Update assigned training
            assignedTraining.ObtainedScore = (int)obtainedMarks;
            assignedTraining.AssignedAssessmentStatus = percentage >= assignedTraining.PassingPercentage ? AssessmentStatusEnum.Pass : AssessmentStatusEnum.Fail;
            // Completion fields are set only on a pass, and this path writes no attempt row. The
            // save covers the assignment that the caller loaded through the same context.
            if (percentage >= assignedTraining.PassingPercentage)
            {
                assignedTraining.AssignedAssessmentProgressStatus = TrainingProgressStatus.Completed;
                assignedTraining.AssignedAssessmentCompletedAt = currentDateTime;

                // Calculate time taken
                var timeTaken = assignedTraining.AssignedAssessmentStartedAt.HasValue ? (currentDateTime - assignedTraining.AssignedAssessmentStartedAt.Value) : TimeSpan.Zero;
                assignedTraining.AssignedAssessmentTimeTaken = timeTaken.FormatTimeTaken();
            }
            
            await _context.SaveChangesAsync();

            return null; // Success
        }

        /// <summary>
        /// Calculates the total obtained marks for all assessment questions based on user answers.
        /// Handles single, multiple, and various other question types.
        /// </summary>
        private async Task<double> CalculateObtainedMarksForQuestionsAsync(Guid assessmentId, ICollection<PostTrainingQuestion> questions)
        {
            // A null or empty submission scores 0 without touching the database.
            if (questions is null || !questions.Any())
            {
                return 0;
            }

            double obtainedMarks = 0;

            // A repeated question id is scored once, using its first entry. Each remaining
            // question costs one database query.
            foreach (var question in questions.DistinctBy(q => q.Id))
            {
                // Fetch the question along with its answers
                var assessmentQuestion = await _context.AssessmentQuestions
                    .Include(q => q.QuestionAnswers)
                    .Where(q => q.Id == question.Id && q.AssessmentId == assessmentId)
                    .FirstOrDefaultAsync();

                // A question id that does not belong to this assessment earns nothing and is
                // skipped silently. For a found question, a non-empty text Answer takes precedence
                // over any AnswerIds and adds 0.
                if (assessmentQuestion is null)
                {
                    continue;
                }

                // Check if user provided an answer
                if (!string.IsNullOrEmpty(question.Answer))
                {
                    // Text-based answers
                    obtainedMarks += 0; // Manual grading required
                }
                else if (question.AnswerIds is not null && question.AnswerIds.Any())
                {
                    // Option-based questions
                    var correctAnswers = DeserializeCorrectAnswers(assessmentQuestion.CorrectAnswer);

                    // Handle Single Choice (Type 2)
                    if (assessmentQuestion.QuestionType != QuestionTypeEnum.MultiOptions)
                    {
                        // Single-choice scoring needs exactly one parseable id; two ids, or one
                        // unparseable id, score 0. The chosen option must belong to this question,
                        // and the stored correct answers must hold exactly one label, which is
                        // matched to the option's label ignoring case.
                        if (question.AnswerIds.Count == 1 && Guid.TryParse(question.AnswerIds.First(), out var answerId))
                        {
                            var selectedAnswer = assessmentQuestion.QuestionAnswers?.FirstOrDefault(a => a.Id == answerId);

                            if (selectedAnswer is not null)
                            {
                                var correctLabels = correctAnswers.ToList();
                                if (correctLabels.Count == 1 && string.Equals(correctLabels.First(), selectedAnswer.Label, StringComparison.OrdinalIgnoreCase))
                                {
                                    obtainedMarks += assessmentQuestion.Score;
                                }
                            }
                        }
                    }
                    // Handle Multiple Choice (Type 3)
                    else if (assessmentQuestion.QuestionType == QuestionTypeEnum.MultiOptions)
                    {
                        // Ids that fail to parse or that name no option of this question are
                        // dropped. A null label is kept as an empty string.
                        var selectedAnswerLabels = new List<string>();
                        foreach (var answerIdText in question.AnswerIds)
                        {
                            if (Guid.TryParse(answerIdText, out var answerId))
                            {
                                var selectedAnswer = assessmentQuestion.QuestionAnswers?.FirstOrDefault(a => a.Id == answerId);
                                if (selectedAnswer is not null)
                                {
                                    selectedAnswerLabels.Add(selectedAnswer.Label ?? string.Empty);
                                }
                            }
                        }

                        // Check if all selected answers match the correct answers
                        var correctLabelsSet = correctAnswers.ToHashSet<string>(StringComparer.OrdinalIgnoreCase);
                        var selectedLabelsSet = selectedAnswerLabels.ToHashSet<string>(StringComparer.OrdinalIgnoreCase);

                        // Credit is all or nothing, comparing the labels as case-insensitive sets.
                        // With correct labels A and C, choosing A, C and C again scores full
                        // marks, while A alone or A, B and C scores 0.
                        if (correctLabelsSet.Count == selectedLabelsSet.Count && correctLabelsSet.SetEquals(selectedLabelsSet))
                        {
                            obtainedMarks += assessmentQuestion.Score;
                        }
                    }
                    // Other option-based types - treat as single choice against any correct answer
                    else
                    {
                        if (Guid.TryParse(question.AnswerIds.First(), out var answerId))
                        {
                            var currentAnswer = assessmentQuestion.QuestionAnswers?.FirstOrDefault(a => a.Id == answerId);

                            if (currentAnswer is not null)
                            {
                                var correctLabels = correctAnswers.ToList();
                                if (correctLabels.Count > 0 && correctLabels.Any(label => string.Equals(label, currentAnswer.Label, StringComparison.OrdinalIgnoreCase)))
                                {
                                    obtainedMarks += assessmentQuestion.Score;
                                }
                            }
                        }
                    }
                }
            }

            // The sum is a double; both callers cast it to int for the stored and reported scores.
            return obtainedMarks;
        }
    }
}
