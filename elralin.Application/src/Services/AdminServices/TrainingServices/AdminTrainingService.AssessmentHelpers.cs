/*
 * Validates, maps and deletes module assessments for the admin training service. An uploaded
 * assessment is checked question by question in index order. Only when every choice question
 * passes is it mapped into an update request and passed to CreateAssessments; the first failure is
 * returned as a bad-request result and nothing further runs. Two static mappers build the same
 * update shape from stored and uploaded assessments. The correct-answer helpers turn label lists
 * to and from a JSON string, and the delete helper removes an assessment's dependent rows before
 * the assessment itself through the shared _context.
 */
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;
using elralin.Shared.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    public partial class AdminTrainingService : IAdminTrainingService, IAppService
    {
        /// <summary>
        /// Wrapper method to create assessments from UploadModuleAssessment, mapping to UpdateModuleAssessment.
        /// </summary>
        private async Task<ApiResult?> CreateAssessmentsFromUploadModuleAssessmentAsync(
            UploadModuleAssessment assessment,
            Guid moduleId,
            Guid parentId,
            Guid currentUserId)
        {
            // Validate MultiOptions questions - must have exactly one correct answer
            if (assessment.Questions != null && assessment.Questions.Any())
            {
                // Questions are checked in Index order, so when several are invalid the returned
                // error names the lowest-indexed one.
                foreach (var question in assessment.Questions.OrderBy(q => q.Index).ToList())
                {
                    // Blank or whitespace labels are dropped and a null answer list becomes empty,
                    // so such an answer neither counts toward the two-option minimum nor matches
                    // an accepted label. For answers labelled "A", " ", "B" the list is A, B.
                    var answerLabels = question.Answers?.Select(a => a.Label).Where(l => !string.IsNullOrWhiteSpace(l)).ToList()
                                     ?? new List<string>();

                    // Validate MultiOptions - must have exactly one correct answer (single select)
                    if (question.QuestionType == QuestionTypeEnum.MultiOptions)
                    {
                        var (isValid, errorMessage) = ValidateMultiOptionsQuestion(question.AcceptedAnswerLabels, answerLabels, question.Title);
                        if (!isValid)
                        {
                            // Returning here ends the loop and skips mapping and creation, so a
                            // rejected upload writes nothing.
                            return ApiResult.ResponseBadRequest(errorMessage);
                        }
                    }

                    // Validate MultiCorrectOptions - must have at least one correct answer (multi-select)
                    if (question.QuestionType == QuestionTypeEnum.MultiOptions)
                    {
                        var (isValid, errorMessage) = ValidateMultiCorrectOptionsQuestion(question.AcceptedAnswerLabels, answerLabels, question.Title);
                        if (!isValid)
                        {
                            return ApiResult.ResponseBadRequest(errorMessage);
                        }
                    }
                }
            }

            var updateAssessment = MapUploadModuleAssessmentToUpdate(assessment);

            // Reached only when no question failed; the null return tells the caller the upload
            // succeeded, since errors come back as a result object.
            await CreateAssessments(updateAssessment, moduleId, parentId, currentUserId);
            return null;
        }

        /// <summary>
        /// Maps a ModuleAssessment to UpdateModuleAssessment.
        /// </summary>
        private static UpdateModuleAssessment MapModuleAssessmentToUpdate(ModuleAssessment assessment)
        {
            // Null optional settings fall back to an empty retake delay and zero for attempt count
            // and passing percentage. Questions and their answers are re-sorted by Index, and a
            // null question or answer list stays null rather than becoming empty.
            return new UpdateModuleAssessment
            {
                Title = assessment.Title,
                IsRetakeEnabled = assessment.IsRetakeEnabled,
                RetakeDelay = assessment.RetakeDelay ?? "",
                MaxAttemptCount = assessment.MaxAttemptCount ?? 0,
                PassingPercentage = assessment.PassingPercentage ?? 0,
                IsShuffle = assessment.IsShuffle,
                Questions = assessment.Questions?.OrderBy(q => q.Index).Select(q => new UpdateAssessmentQuestionRequest
                {
                    Title = q.Title,
                    AcceptedAnswerLabels = q.AcceptedAnswerLabels,
                    Score = q.Score,
                    Index = q.Index,
                    QuestionType = q.QuestionType,
                    Answers = q.Answers?.OrderBy(ans => ans.Index).Select(ans => new UpdateAssessmentQuestionAnswerRequest
                    {
                        Title = ans.Title,
                        Label = ans.Label,
                        Index = ans.Index
                    }).ToList()
                }).ToList()
            };
        }

        /// <summary>
        /// Maps an UploadModuleAssessment to UpdateModuleAssessment.
        /// </summary>
        private static UpdateModuleAssessment MapUploadModuleAssessmentToUpdate(UploadModuleAssessment assessment)
        {
            // Same shape and defaults as MapModuleAssessmentToUpdate, so stored and uploaded
            // assessments reach the update path identically; a change to one mapper usually needs
            // the same change in the other.
            return new UpdateModuleAssessment
            {
                Title = assessment.Title,
                IsRetakeEnabled = assessment.IsRetakeEnabled,
                RetakeDelay = assessment.RetakeDelay ?? "",
                MaxAttemptCount = assessment.MaxAttemptCount ?? 0,
                PassingPercentage = assessment.PassingPercentage ?? 0,
                IsShuffle = assessment.IsShuffle,
                Questions = assessment.Questions?.OrderBy(q => q.Index).Select(q => new UpdateAssessmentQuestionRequest
                {
                    Title = q.Title,
                    AcceptedAnswerLabels = q.AcceptedAnswerLabels,
                    Score = q.Score,
                    Index = q.Index,
                    QuestionType = q.QuestionType,
                    Answers = q.Answers?.OrderBy(ans => ans.Index).Select(ans => new UpdateAssessmentQuestionAnswerRequest
                    {
                        Title = ans.Title,
                        Label = ans.Label,
                        Index = ans.Index
                    }).ToList()
                }).ToList()
            };
        }

        /// <summary>
        /// Validates MultiOptions question - must have exactly one correct answer.
        /// </summary>
        private static (bool isValid, string? errorMessage) ValidateMultiOptionsQuestion(
            ICollection<string> acceptedAnswerLabels, 
            ICollection<string> answerLabels, 
            string title)
        {
            // A null or empty accepted list gets the same message as a count above one, so the two
            // cases cannot be told apart by the text.
            if (acceptedAnswerLabels == null || !acceptedAnswerLabels.Any())
            {
                return (false, $"Multi-options question '{title}' must have exactly one correct answer selected.");
            }

            if (acceptedAnswerLabels.Count != 1)
            {
                return (false, $"Multi-options question '{title}' must have exactly one correct answer selected.");
            }

            // The caller has already removed blank labels, so options A and " " count as one and
            // fail here.
            if (answerLabels.Count < 2)
            {
                return (false, $"Multi-options question '{title}' must have at least 2 answer options.");
            }

            // Validate that accepted answer label exists in answers
            var invalidAcceptedLabels = acceptedAnswerLabels
                .Where(label => !answerLabels.Contains(label, StringComparer.OrdinalIgnoreCase))
                .ToList();

            // Matching is case-insensitive: accepted "b" against options A, B passes, while "C"
            // fails and is named in the message. The count check above means at most one label can
            // reach this point.
            if (invalidAcceptedLabels.Any())
            {
                return (false, $"Multi-options question '{title}' has invalid correct answer labels: {string.Join(", ", invalidAcceptedLabels)}. These labels do not exist in the answer options.");
            }

            return (true, null);
        }

        /// <summary>
        /// Validates MultiCorrectOptions question - must have at least one correct answer (multi-select).
        /// </summary>
        private static (bool isValid, string? errorMessage) ValidateMultiCorrectOptionsQuestion(
            ICollection<string> acceptedAnswerLabels, 
            ICollection<string> answerLabels, 
            string title)
        {
            // Differs from the single-answer check only in allowing any number of accepted labels.
            // For example, accepted A, C against options A, B, C passes, and every unmatched label
            // is joined into the message.
            if (acceptedAnswerLabels == null || !acceptedAnswerLabels.Any())
            {
                return (false, $"Multi-select multi-options question '{title}' must have at least one correct answer selected.");
            }

            if (answerLabels.Count < 2)
            {
                return (false, $"Multi-select multi-options question '{title}' must have at least 2 answer options.");
            }

            // Validate that all accepted answer labels exist in answers
            var invalidAcceptedLabels = acceptedAnswerLabels
                .Where(label => !answerLabels.Contains(label, StringComparer.OrdinalIgnoreCase))
                .ToList();

            if (invalidAcceptedLabels.Any())
            {
                return (false, $"Multi-select multi-options question '{title}' has invalid correct answer labels: {string.Join(", ", invalidAcceptedLabels)}. These labels do not exist in the answer options.");
            }

            return (true, null);
        }

        /// <summary>
        /// Serializes correct answer labels to JSON string for storage.
        /// For MultiOptions questions, this will be a single-element array.
        /// For MultiCorrectOptions questions, this will be a multi-element array.
        /// </summary>
        private string SerializeCorrectAnswers(ICollection<string> acceptedAnswerLabels)
        {
            // A null or empty list is stored as an empty string rather than "[]", and
            // DeserializeCorrectAnswers reads that back as an empty list.
            if (acceptedAnswerLabels == null || !acceptedAnswerLabels.Any())
            {
                return string.Empty;
            }

            // Labels keep their given order, so A and C become the JSON array ["A","C"].
            return System.Text.Json.JsonSerializer.Serialize(acceptedAnswerLabels);
        }

        /// <summary>
        /// Deserializes correct answer labels from JSON string.
        /// Handles both single-element arrays (MultiOptions) and multi-element arrays (MultiCorrectOptions).
        /// </summary>
        private ICollection<string> DeserializeCorrectAnswers(string correctAnswer)
        {
            if (string.IsNullOrWhiteSpace(correctAnswer))
            {
                return new List<string>();
            }

            // Text that is not a JSON string array, such as a bare B, makes Deserialize throw and
            // is returned as a one-element list holding the whole text, so values kept in a plain
            // form still read back.
            try
            {
                // System.Text.Json fills a list for the interface type, so ["B"] yields the single
                // label B.
                var deserialized = System.Text.Json.JsonSerializer.Deserialize<ICollection<string>>(correctAnswer);
                // A literal JSON null deserializes to null and falls through to the empty list
                // below.
                if (deserialized != null)
                {
                    return deserialized;
                }
            }
            catch
            {
                // If deserialization fails, treat as single value
                return new List<string> { correctAnswer };
            }

            return new List<string>();
        }

        /// <summary>
        /// Deletes in dependency order: attempts and retake rows first, then assigned assessments,
        /// then the assessments, so no row goes while another stage still refers to it. Each stage
        /// is committed by its own SaveChangesAsync call, so a failure midway leaves the earlier
        /// stages already deleted.
        /// </summary>
        private async Task DeleteAssessmentsSafelyAsync(List<Assessment> assessmentsToDelete)
        {
            // An empty list returns at once without touching the database.
            if (!assessmentsToDelete.Any())
                return;

            // Get assessment IDs
            var assessmentIds = assessmentsToDelete.Select(a => a.Id).ToList();

            // Find related AssignedAssessments
            var assignedAssessments = await _context.AssignedAssessments
                .Where(aa => assessmentIds.Contains(aa.AssessmentId))
                .ToListAsync();

            // With no assigned rows, the attempt and retake lookups are skipped and only the
            // assessments are removed.
            if (assignedAssessments.Any())
            {
                var assignedAssessmentIds = assignedAssessments.Select(aa => aa.Id).ToList();

                // Find and delete related AssignedAssessmentAttempts first
                var assignedAssessmentAttempts = await _context.AssignedAssessmentAttempts
                    .Where(aaa => aaa.AssignedAssessmentId.HasValue && assignedAssessmentIds.Contains(aaa.AssignedAssessmentId.Value))
                    .ToListAsync();

                // Attempts whose AssignedAssessmentId is null are never matched and stay in place;
                // the save runs only when matching attempts were found.
                if (assignedAssessmentAttempts.Any())
                {
                    _context.AssignedAssessmentAttempts.RemoveRange(assignedAssessmentAttempts);
                    await _context.SaveChangesAsync();
                }

                // Find and delete related RetakeTrainingAssessments
                var retakeTrainingAssessments = await _context.RetakeTrainingAssesments
                    .Where(rta => rta.AssessmentId.HasValue && assignedAssessmentIds.Contains(rta.AssessmentId.Value))
                    .ToListAsync();

                // Retake rows are removed and saved before the assigned assessments they are
                // matched against.
                if (retakeTrainingAssessments.Any())
                {
                    _context.RetakeTrainingAssesments.RemoveRange(retakeTrainingAssessments);
                    await _context.SaveChangesAsync();
                }

                // Now remove the AssignedAssessments
                _context.AssignedAssessments.RemoveRange(assignedAssessments);
                // Committed before the assessments are removed, so the assigned rows are already
                // gone by the final stage.
                await _context.SaveChangesAsync();
            }

            // Finally delete the Assessments
            _context.Assessments.RemoveRange(assessmentsToDelete);
            // The last save removes the assessments themselves once all dependent stages have
            // completed.
            await _context.SaveChangesAsync();
        }
    }
}
