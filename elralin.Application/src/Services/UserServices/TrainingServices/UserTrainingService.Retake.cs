/*
 * Lets the signed-in user restart a completed training that is flagged as expired, after first
 * archiving its current state. StartExpiredRetakeAsync loads the user's assigned training with its
 * certificate, modules, assessments and attempts, and rejects it unless the category, completion
 * and expiry checks pass. It then copies each level of that tree into the matching history table,
 * linking child rows to their parent history ids. Next it clears progress, timing, score and
 * attempt counters on the training, its modules and its assessments, blanks the certificate dates,
 * saves, and asks the dashboard repository to push an update. Any exception is logged and turned
 * into a server-error result.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Domain.Entities.TrainingHistoryAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using elralin.Shared.Enums.Training;

namespace elralin.Application.Services.UserServices.TrainingServices
{
    public partial class UserTrainingService : IUserTrainingService, IAppService
    {
        /// <summary>
        /// Returns a success result only when the whole archive-and-reset sequence completes.
        /// Otherwise it returns Unauthorized, NotFound, BadRequest or ServerError, checked in that
        /// order.
        /// </summary>
        public async Task<ApiResult> StartExpiredRetakeAsync(TrainingCategoryEnum type, Guid assignedTrainingId)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                // The user row is loaded only to confirm that the session's user still exists. A
                // missing row ends the call with Unauthorized before any training data is read.
                var user = await _context.Users.FirstOrDefaultAsync(q => q.Id == userInfo.Id);
                if (user == null)
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                // The full module, assessment and attempt tree is loaded in one query because both
                // the history copy and the reset below walk it. Filtering on AssignedToId and
                // IsDeleted means another user's training, a soft-deleted one and a nonexistent id
                // all give the same NotFound.
                var assignedTraining = await _context.AssignedTrainings
                    .Include(at => at.Training)
                    .Include(at => at.AssignedTrainingCertificate)
                    .Include(at => at.AssignedModules!)
                        .ThenInclude(m => m.AssignedAssessments!)
                            .ThenInclude(a => a.AssignedAssessmentAttempts!)
                    .FirstOrDefaultAsync(at => at.Id == assignedTrainingId
                                               && at.AssignedToId == userInfo.Id
                                               && !at.IsDeleted);

                if (assignedTraining == null)
                    return ApiResult.ResponseNotFound("Assigned training not found or you do not have permission to access it.");

                // If Training did not load, the null-conditional yields null, which never equals
                // type, so the request is rejected as a category mismatch.
                if (assignedTraining.Training?.Category != type)
                    return ApiResult.ResponseBadRequest("Training category does not match.");

                // Only allow retake if training is completed and expired
                if (assignedTraining.ProgressStatus != TrainingProgressStatus.Completed)
                    return ApiResult.ResponseBadRequest("Only completed trainings can be retaken when expired.");

                // The expiry check comes after the completion check, so a training that is expired
                // but not Completed gets the completion message.
                if (!assignedTraining.IsExpired)
                    return ApiResult.ResponseBadRequest("This training is not expired. Retake is only available for expired trainings.");

                // One timestamp is taken once and reused for every history row and ChangedAt, so
                // all rows archived by a single retake share the same creation time.
                var now = _dateTimeService.Now;
                // The snapshot copies the training's state while it is still Completed, so the
                // history keeps the completion, attestation, signature and score data that the
                // reset below erases. ProgressStatusString is rebuilt from the enum rather than
                // copied.
                var history = new AssignedTrainingHistory
                {
                    SourceAssignedTrainingId = assignedTraining.Id,
                    TrainingHistoryId = null,
                    Version = assignedTraining.Version,
                    AssignedAt = assignedTraining.AssignedAt,
                    StartedAt = assignedTraining.StartedAt,
                    CompletedAt = assignedTraining.CompletedAt,
                    AttestedAt = assignedTraining.AttestedAt,
                    AttestationStatus = assignedTraining.AttestationStatus,
                    SignaturePath = assignedTraining.SignaturePath,
                    TimeTaken = assignedTraining.TimeTaken,
                    PassingPercentage = assignedTraining.PassingPercentage,
                    MaxAttemptCount = assignedTraining.MaxAttemptCount,
                    RetakeDelay = assignedTraining.RetakeDelay,
                    CurrentAttemptCount = assignedTraining.CurrentAttemptCount,
                    TotalScore = assignedTraining.TotalScore,
                    ObtainedScore = assignedTraining.ObtainedScore,
                    ProgressStatus = assignedTraining.ProgressStatus,
                    ProgressStatusString = assignedTraining.ProgressStatus.ToString(),
                    TrainingStatus = assignedTraining.TrainingStatus,
                    AssignedAssessmentStatus = assignedTraining.AssignedAssessmentStatus,
                    AssignedAssessmentProgressStatus = assignedTraining.AssignedAssessmentProgressStatus,
                    AssignedAssessmentCompletedAt = assignedTraining.AssignedAssessmentCompletedAt,
                    AssignedAssessmentStartedAt = assignedTraining.AssignedAssessmentStartedAt,
                    AssignedAssessmentTimeTaken = assignedTraining.AssignedAssessmentTimeTaken,
                    AssignedToId = assignedTraining.AssignedToId,
                    AssignedById = assignedTraining.AssignedById,
                    ChangedAt = now,
                    CreatedAt = now
                };
                _context.AssignedTrainingHistories.Add(history);
                // Saved at once so that history.Id is read only after the training history row is
                // written. Each module history below stores that id as its parent link.
                await _context.SaveChangesAsync();

                // Example: two modules, each with one assessment that has three attempts, produce
                // 1 training history, 2 module histories, 2 assessment histories and 6 attempt
                // histories. That run calls SaveChangesAsync four times: once here, once per
                // module and once at the end.
                if (assignedTraining.AssignedModules != null)
                {
                    foreach (var module in assignedTraining.AssignedModules)
                    {
                        var moduleHistory = new AssignedTrainingModuleHistory
                        {
                            SourceAssignedTrainingModuleId = module.Id,
                            AssignedTrainingHistoryId = history.Id,
                            TrainingModuleHistoryId = null,
                            TimeTaken = module.TimeTaken,
                            StartedAt = module.StartedAt,
                            CompletedAt = module.CompletedAt,
                            Status = module.Status,
                            AssessmentStatus = module.AssessmentStatus,
                            CreatedAt = now
                        };
                        _context.AssignedTrainingModuleHistories.Add(moduleHistory);
                        // This save runs once per module, before that module's assessments are
                        // archived, so moduleHistory.Id is read after the module history row is
                        // written.
                        await _context.SaveChangesAsync();

                        if (module.AssignedAssessments != null)
                        {
                            foreach (var assessment in module.AssignedAssessments)
                            {
                                var assessmentHistory = new AssignedAssessmentHistory
                                {
                                    SourceAssignedAssessmentId = assessment.Id,
                                    AssignedTrainingModuleHistoryId = moduleHistory.Id,
                                    AssignedTrainingHistoryId = history.Id,
                                    AssessmentHistoryId = null,
                                    AssignedAt = assessment.AssignedAt,
                                    StartedAt = assessment.StartedAt,
                                    CompletedAt = assessment.CompletedAt,
                                    IsRetakeEnabled = assessment.IsRetakeEnabled,
                                    RetakeDelay = assessment.RetakeDelay,
                                    TimeTaken = assessment.TimeTaken,
                                    PassingPercentage = assessment.PassingPercentage,
                                    MaxAttemptCount = assessment.MaxAttemptCount,
                                    CurrentAttemptCount = assessment.CurrentAttemptCount,
                                    TotalScore = assessment.TotalScore,
                                    ObtainedScore = assessment.ObtainedScore,
                                    ProgressStatus = assessment.ProgressStatus,
                                    AssessmentStatus = assessment.AssessmentStatus,
                                    UserId = assessment.UserId,
                                    CreatedAt = now
                                };
                                // Assessment histories are not saved here. They are written by the
                                // final SaveChangesAsync together with their attempt histories and
                                // the reset.
                                _context.AssignedAssessmentHistories.Add(assessmentHistory);

                                if (assessment.AssignedAssessmentAttempts != null)
                                {
                                    foreach (var attempt in assessment.AssignedAssessmentAttempts)
                                    {
                                        // Attempt rows are copied into history but the live
                                        // attempt rows themselves are left in place. Only the
                                        // parent assessment's counters are reset below.
                                        _context.AssignedAssessmentAttemptHistories.Add(new AssignedAssessmentAttemptHistory
                                        {
                                            SourceAttemptId = attempt.Id,
                                            AssignedAssessmentHistoryId = assessmentHistory.Id,
                                            Score = attempt.Score,
                                            Attempt = attempt.Attempt,
                                            TimeTaken = attempt.TimeTaken,
                                            Status = attempt.Status
                                        });
                                    }
                                }
                            }
                        }
                    }
                }

                // The reset clears progress, timing, attestation and obtained score. Version,
                // AssignedAt, PassingPercentage, MaxAttemptCount, RetakeDelay, TotalScore and the
                // assignee fields keep their values for the retake.
                assignedTraining.ProgressStatus = TrainingProgressStatus.Pending;
                assignedTraining.ProgressStatusString = TrainingProgressStatus.Pending.ToString();
                // Clearing IsExpired means a second call on the same training fails the completion
                // check, because ProgressStatus is now Pending.
                assignedTraining.IsExpired = false;
                assignedTraining.CompletedAt = null;
                assignedTraining.AttestedAt = null;
                assignedTraining.StartedAt = null;
                assignedTraining.TimeTaken = null;
                assignedTraining.SignaturePath = null;
                assignedTraining.AttestationStatus = AttestationStatusEnum.Pending;
                assignedTraining.TrainingStatus = null;
                assignedTraining.AssignedAssessmentStatus = null;
                assignedTraining.AssignedAssessmentProgressStatus = null;
                assignedTraining.AssignedAssessmentCompletedAt = null;
                assignedTraining.AssignedAssessmentStartedAt = null;
                assignedTraining.AssignedAssessmentTimeTaken = null;
                assignedTraining.ObtainedScore = 0;
                // CurrentAttemptCount returns to 0, so the retake starts with the full
                // MaxAttemptCount allowance.
                assignedTraining.CurrentAttemptCount = 0;

                // Only the issue and expiration dates are cleared. The certificate row stays
                // attached to the training.
                if (assignedTraining.AssignedTrainingCertificate != null)
                {
                    assignedTraining.AssignedTrainingCertificate.IssueDate = null;
                    assignedTraining.AssignedTrainingCertificate.ExpirationDate = null;
                }

                if (assignedTraining.AssignedModules != null)
                {
                    foreach (var module in assignedTraining.AssignedModules)
                    {
                        // Each module goes back to Pending with its timing cleared, which mirrors
                        // the training-level reset.
                        module.Status = TrainingProgressStatus.Pending;
                        module.StartedAt = null;
                        module.CompletedAt = null;
                        module.TimeTaken = null;
                        module.AssessmentStatus = null;
                        if (module.AssignedAssessments != null)
                        {
                            // Each ctx is an assigned assessment. Its score and attempt counter
                            // are zeroed while its attempt rows remain.
                            foreach (var ctx in module.AssignedAssessments)
                            {
                                ctx.ProgressStatus = TrainingProgressStatus.Pending;
                                ctx.AssessmentStatus = null;
                                ctx.StartedAt = null;
                                ctx.CompletedAt = null;
                                ctx.TimeTaken = null;
                                ctx.ObtainedScore = 0;
                                ctx.CurrentAttemptCount = 0;
                            }
                        }
                    }
                }

                // This single save writes the assessment and attempt histories added above
                // together with every reset field on the training, certificate, modules and
                // assessments.
                await _context.SaveChangesAsync();
                // The dashboard notification runs only after the final save has succeeded. An
                // exception thrown by that save skips the notification.
                await _dashboardRepository.NotifyDashboardUpdateAsync();
                return ApiResult.ResponseSuccess("Expired training has been reset. You can now retake the training.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in UserTrainingService.StartExpiredRetakeAsync: {Message}", ex.Message);
                // The inner exception's message is preferred when one exists, because it usually
                // carries the database provider's error text. Otherwise the outer message is
                // returned.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
