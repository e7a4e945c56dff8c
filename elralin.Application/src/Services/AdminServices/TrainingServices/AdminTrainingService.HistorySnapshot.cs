/*
 * Snapshots a training and the assignments made from it into parallel history tables, and records
 * one audit entry for the revision. The training row is copied first and paired with an audit log.
 * Each module is then copied with its embed links, content attachments and assessment tree
 * (setting, questions, answers). A parent history row is saved before its children are built, so
 * the children can take the parent's Id as a foreign key, while leaf rows are only added and reach
 * the database on a later save. After the training tree is written, the assignments are copied per
 * learner down to assessment attempts, and their module and assessment links point at the module
 * histories of a version looked up by its version string.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingHistoryAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    public partial class AdminTrainingService : IAdminTrainingService, IAppService
    {
        /// <summary>
        /// Writes the snapshot for one revision and returns nothing. The training argument supplies
        /// every copied training, module and assessment value, while id and type select the
        /// assignments to copy. The version argument is recorded on the audit log and, with
        /// lastVersion, decides which history's modules the assigned records link to. userInfo.Id
        /// becomes the audit log's creator and parentId its UserId. Navigation collections of
        /// training are read as they are; nothing here loads them, and any that are null or empty
        /// are skipped.
        /// </summary>
        private async Task InsertHistory(Guid id, string version,string? lastVersion, TrainingRevisionType trainingRevisionType, string revisionSummary,
                  bool requiresReAssessment, TrainingCategoryEnum type, Infrastructure.Security.CurrentUserExtract.CurrentUser userInfo, Guid parentId, Domain.Entities.TrainingAggregate.Training training)
        {
            #region insert training history
            // The history's Version comes from training.Version, not from the version argument,
            // which goes only to the audit log; StatusString keeps the enum name as text beside
            // the enum value.
            TrainingHistory trainingHistory = new TrainingHistory
            {
                SourceTrainingId = training.Id,
                Title = training.Title,
                Category = training.Category,
                Description = training.Description,
                Duration = training.Duration,
                CoverImage = training.CoverImage,
                TrainingType = training.TrainingType,
                AssigneeType = training.AssigneeType,
                HasCertificate = training.HasCertificate,
                HasAttestation = training.HasAttestation,
                AttestationText = training.AttestationText,
                CanCopy = training.CanCopy,
                HasWatermark = training.HasWatermark,
                CanReadAloud = training.CanReadAloud,
                Status = training.Status,
                StatusString = training.Status.ToString(),
                InitiatedType = training.InitiatedType,
                ProgressStatus = training.ProgressStatus,
                UserId = training.UserId,
                CertificateId = training.CertificateId,
                ScheduledAt = training.ScheduledAt,
                CreatedById = training.CreatedById,
                AssessmentId = training.AssessmentId,
                Version = training.Version
            };
            // Saved at once because the audit log below and every module history read
            // trainingHistory.Id as their foreign key.
            _context.TrainingHistories.Add(trainingHistory);
            await _context.SaveChangesAsync();
            // One audit entry per call ties the live training to this snapshot; CreatedAt is
            // stored in UTC.
            var trainingAuditLog = new TrainingAuditLog
            {
                TrainingId = training.Id,
                TrainingHistoryId = trainingHistory.Id,
                Version = version,
                RevisionType = trainingRevisionType,
                RevisionSummary = revisionSummary,
                RequiresReAssessment = requiresReAssessment,
                CreatedById = userInfo.Id,
                UserId = parentId,
                CreatedAt = DateTime.UtcNow
            };
            _context.TrainingAuditLogs.Add(trainingAuditLog);
            // The history points back to its audit entry, so the two rows reference each other;
            // this link is set on the tracked entity and is written, together with the new log, by
            // the next save.
            trainingHistory.TrainingAuditLogId = trainingAuditLog.Id;
            _context.TrainingHistories.Update(trainingHistory);

            await _context.SaveChangesAsync();
            #endregion
            #region insert module history
            // A training with no modules, null or empty, still gets its history row and audit
            // entry; only this branch is skipped.
            if (training.Modules != null && training.Modules.Count > 0)
            {
                foreach (var module in training.Modules)
                {
                    var moduleHistory = new TrainingModuleHistory
                    {
                        SourceModuleId = module.Id,
                        TrainingHistoryId = trainingHistory.Id,
                        Title = module.Title,
                        Index = module.Index,
                        MainContent = module.MainContent,
                        CanCopy = module.CanCopy,
                        CanReadAloud = module.CanReadAloud,
                        HasWatermark = module.HasWatermark
                    };
                    _context.TrainingModuleHistories.Add(moduleHistory);
                    // Each module history is saved on its own so its Id can be stamped on the
                    // link, attachment and assessment rows that follow.
                    await _context.SaveChangesAsync();
                    #region insert embed link history
                    // Embed links and attachments carry both the module history Id and the
                    // training history Id, so they can be queried from either level; they are only
                    // added here and reach the database on a later save.
                    if (module.EmbedLinks != null && module.EmbedLinks.Count > 0)
                    {
                        foreach (var embedLink in module.EmbedLinks)
                        {
                            var embedLinkHistory = new EmbedLinkHistory
                            {
                                SourceEmbedLinkId = embedLink.Id,
                                TrainingModuleHistoryId = moduleHistory.Id,
                                TrainingHistoryId = trainingHistory.Id,
                                Link = embedLink.Link,
                                Title = embedLink.Title
                            };
                            _context.EmbedLinkHistories.Add(embedLinkHistory);
                        }
                    }
                    #endregion
                    #region insert content attachment history
                    if (module.ContentAttachments != null && module.ContentAttachments.Count > 0)
                    {
                        foreach (var contentAttachment in module.ContentAttachments)
                        {
                            var contentAttachmentHistory = new ContentAttachmentHistory
                            {
                                SourceContentAttachmentId = contentAttachment.Id,
                                TrainingModuleHistoryId = moduleHistory.Id,
                                TrainingHistoryId = trainingHistory.Id,
                                ContentFileName = contentAttachment.ContentFileName,
                                ContentPath = contentAttachment.ContentPath,
                                ExtensionType = contentAttachment.ExtensionType,
                                Size = contentAttachment.Size,
                                IsMainContentAttachment = contentAttachment.IsMainContentAttachment,
                                CanDownload = contentAttachment.CanDownload,
                                CanPrint = contentAttachment.CanPrint
                            };
                            _context.ContentAttachmentHistories.Add(contentAttachmentHistory);
                        }
                    }
                    #endregion
                    #region insert module assessment history
                    // A module has at most one assessment; its history is saved immediately
                    // because the setting, question and answer rows need AssessmentHistoryId.
                    if (module.ModuleAssessment != null)
                    {
                        var assessment = module.ModuleAssessment;
                        var assessmentHistory = new AssessmentHistory
                        {
                            SourceAssessmentId = assessment.Id,
                            TrainingModuleHistoryId = moduleHistory.Id,
                            TrainingHistoryId = trainingHistory.Id,
                            Title = assessment.Title,
                            UserId = assessment.UserId
                        };
                        _context.AssessmentHistories.Add(assessmentHistory);
                        await _context.SaveChangesAsync();
                        // A missing setting only means no setting row; the questions are still
                        // copied.
                        if (assessment.AssessmentSetting != null)
                        {
                            var assessmentSetting = assessment.AssessmentSetting;
                            var assessmentSettingHistory = new AssessmentSettingHistory
                            {
                                SourceAssessmentSettingId = assessmentSetting.Id,
                                AssessmentHistoryId = assessmentHistory.Id,
                                TrainingModuleHistoryId = moduleHistory.Id,
                                TrainingHistoryId = trainingHistory.Id,
                                IsRetakeEnabled = assessmentSetting.IsRetakeEnabled,
                                MaxAttemptCount = assessmentSetting.MaxAttemptCount,
                                PassingPercentage = assessmentSetting.PassingPercentage,
                                TotalScore = assessmentSetting.TotalScore
                            };
                            _context.AssessmentSettingHistories.Add(assessmentSettingHistory);
                        }
                        #region insert assessment question history
                        if (assessment.AssessmentQuestions != null && assessment.AssessmentQuestions.Count > 0)
                        {
                            foreach (var question in assessment.AssessmentQuestions)
                            {
                                var questionHistory = new AssessmentQuestionHistory
                                {
                                    SourceAssessmentQuestionId = question.Id,
                                    AssessmentHistoryId = assessmentHistory.Id,
                                    TrainingModuleHistoryId = moduleHistory.Id,
                                    TrainingHistoryId = trainingHistory.Id,
                                    Title = question.Title,
                                    QuestionType = question.QuestionType,
                                    CorrectAnswer = question.CorrectAnswer,
                                    Score = question.Score,
                                    Index = question.Index
                                };
                                _context.AssessmentQuestionHistories.Add(questionHistory);
                                // Each question is saved before its answers so they can reference
                                // questionHistory.Id. The answers themselves wait for the next
                                // save: either the following question's save or the one after the
                                // module loop.
                                await _context.SaveChangesAsync();
                                if (question.QuestionAnswers != null && question.QuestionAnswers.Count > 0)
                                {
                                    foreach (var answer in question.QuestionAnswers)
                                    {
                                        var answerHistory = new AssessmentQuestionAnswerHistory
                                        {
                                            SourceAssessmentQuestionAnswerId = answer.Id,
                                            AssessmentQuestionHistoryId = questionHistory.Id,
                                            AssessmentHistoryId = assessmentHistory.Id,
                                            TrainingModuleHistoryId = moduleHistory.Id,
                                            TrainingHistoryId = trainingHistory.Id,
                                            Title = answer.Title,
                                            Label = answer.Label,
                                            Index = answer.Index
                                        };
                                        _context.AssessmentQuestionAnswerHistories.Add(answerHistory);
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    #endregion
                }
            }
            // Flushes every row that was only added, such as the answers of the last question and
            // the links and attachments of the last module. This save must come before the lookup
            // below, because for a first version that query reads the module histories just
            // created from the database.
            await _context.SaveChangesAsync();
            #endregion

            #region assigned training history
            // Finds the history whose module rows the assigned records will link to. For version
            // "v1.0" it matches trainingHistory.Version, the copy of training.Version just
            // written; for any other version string it matches lastVersion, so assignments point
            // at the modules of the earlier snapshot. Example: version "v2.0" with lastVersion
            // "v1.0" looks for this training's "v1.0" history. If several rows match,
            // FirstOrDefaultAsync takes one; if none does, the result is null. AsNoTracking keeps
            // the result out of the change tracker.
            var addedTrainingHistory = await _context.TrainingHistories.AsNoTracking().Where(x => x.SourceTrainingId == training.Id && x.Version == (version=="v1.0" ? trainingHistory.Version : lastVersion)).Include(x => x.Modules).ThenInclude(x => x.ModuleAssessment).FirstOrDefaultAsync();
            // Loads assignments by the id argument, not training.Id, whose training has category
            // type. Each comes with its training, assignee and modules, and each module with its
            // training module and its assessments, including their attempts and assessment entity.
            // The query uses AsNoTracking and the rows are only read from; nothing below modifies
            // them.
            var assignedTrainings = await _context.AssignedTrainings.AsNoTracking().Where(x => x.TrainingId == id && x.Training.Category == type)
                .Include(x => x.Training)
                .Include(x => x.AssignedModules)
                .ThenInclude(x => x.AssignedAssessments)
                .ThenInclude(x => x.AssignedAssessmentAttempts)
                .Include(x => x.AssignedModules)
                .ThenInclude(x => x.AssignedAssessments)
                .ThenInclude(x => x.Assessment)
                .Include(x => x.AssignedModules)
                .ThenInclude(x => x.TrainingModule)
                .Include(x => x.AssignedTo)
                .ToListAsync();

            // With no assignments, the method goes straight to the final save.
            if (assignedTrainings.Count > 0)
            {
                foreach (var assignedTraining in assignedTrainings)
                {

                    // For a NonMaterial revision, a Pending attestation becomes
                    // ReAttestationRequired and every other status becomes Attested; for any other
                    // revision type the status is copied unchanged. Example: NonMaterial with
                    // Pending gives ReAttestationRequired, NonMaterial with ReAttestationRequired
                    // gives Attested, and another type with Pending stays Pending. Only the
                    // snapshot receives this value.
                    var attestationStatusEnum = trainingRevisionType == TrainingRevisionType.NonMaterial
                        ? (assignedTraining.AttestationStatus == AttestationStatusEnum.Pending
                            ? AttestationStatusEnum.ReAttestationRequired //If attestation was required but not applicable as of older version of training in minor version training then attestation will be required
                            : AttestationStatusEnum.Attested)
                        : assignedTraining.AttestationStatus;

                    #region insert assigned training history
                    // The assigned snapshot hangs off the new trainingHistory, while its module
                    // rows below link to the modules of addedTrainingHistory. ProgressStatusString
                    // stores the enum name as text.
                    var assignedTrainingHistory = new AssignedTrainingHistory
                    {
                        SourceAssignedTrainingId = assignedTraining.Id,
                        TrainingHistoryId = trainingHistory.Id,
                        Version = assignedTraining.Version,
                        AssignedAt = assignedTraining.AssignedAt,
                        StartedAt = assignedTraining.StartedAt,
                        CompletedAt = assignedTraining.CompletedAt,
                        AttestedAt = assignedTraining.AttestedAt,
                        AttestationStatus = attestationStatusEnum,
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
                        AssignedById = assignedTraining.AssignedById
                    };
                    _context.AssignedTrainingHistories.Add(assignedTrainingHistory);
                    // Saved now because the module, assessment and attempt snapshots all need
                    // assignedTrainingHistory.Id.
                    await _context.SaveChangesAsync();
                    #endregion
                    #region insert assigned training module history
                    if (assignedTraining.AssignedModules != null && assignedTraining.AssignedModules.Count > 0)
                    {
                        foreach (var assignedModule in assignedTraining.AssignedModules)
                        {
                            // When the lookup found no history, no module, assessment or attempt
                            // snapshots are written for any assignment; only the assigned training
                            // rows remain.
                            if (addedTrainingHistory != null)
                            {
                                // Matches on the source module Id. If the looked-up history holds
                                // no copy of this module, the link is null but the row is still
                                // written.
                                Guid? trainingModuleId = addedTrainingHistory.Modules
                                    .FirstOrDefault(x => x.SourceModuleId == assignedModule.TrainingModuleId)?.Id;

                                var assignedModuleHistory = new AssignedTrainingModuleHistory
                                {
                                    SourceAssignedTrainingModuleId = assignedModule.Id,
                                    AssignedTrainingHistoryId = assignedTrainingHistory.Id,
                                    TrainingModuleHistoryId = trainingModuleId,
                                    TimeTaken = assignedModule.TimeTaken,
                                    StartedAt = assignedModule.StartedAt,
                                    CompletedAt = assignedModule.CompletedAt,
                                    Status = assignedModule.Status,
                                    AssessmentStatus = assignedModule.AssessmentStatus
                                };
                                _context.AssignedTrainingModuleHistories.Add(assignedModuleHistory);
                                await _context.SaveChangesAsync();
                                #region insert assigned assessment history
                                // Each assessment snapshot is saved before its attempts, which
                                // reference assignedAssessmentHistory.Id.
                                if (assignedModule.AssignedAssessments != null && assignedModule.AssignedAssessments.Count > 0)
                                {

                                    foreach (var assignedAssessment in assignedModule.AssignedAssessments)
                                    {

                                        // Resolves the same module history as above and takes its
                                        // assessment history Id, which is null when either is
                                        // missing. Every assigned assessment under one module
                                        // therefore links to the same assessment history.
                                        Guid? assessmentId = addedTrainingHistory.Modules
                                            .FirstOrDefault(x => x.SourceModuleId == assignedModule.TrainingModuleId)
                                            ?.ModuleAssessment?.Id;
                                        var assignedAssessmentHistory = new AssignedAssessmentHistory
                                        {
                                            SourceAssignedAssessmentId = assignedAssessment.Id,
                                            AssignedTrainingModuleHistoryId = assignedModuleHistory.Id,
                                            AssignedTrainingHistoryId = assignedTrainingHistory.Id,
                                            AssessmentHistoryId = assessmentId,
                                            AssignedAt = assignedAssessment.AssignedAt,
                                            StartedAt = assignedAssessment.StartedAt,
                                            CompletedAt = assignedAssessment.CompletedAt,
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
                                            UserId = assignedAssessment.UserId
                                        };
                                        _context.AssignedAssessmentHistories.Add(assignedAssessmentHistory);
                                        await _context.SaveChangesAsync();
                                        #region insert assigned assessment attempt history
                                        // Attempt snapshots link only to their assessment
                                        // snapshot. They are added here and written by the next
                                        // save, whether inside the loop or the final one.
                                        if (assignedAssessment.AssignedAssessmentAttempts != null && assignedAssessment.AssignedAssessmentAttempts.Count > 0)
                                        {
                                            foreach (var assignedAssessmentAttempt in assignedAssessment.AssignedAssessmentAttempts)
                                            {
                                                var assignedAssessmentAttemptHistory = new AssignedAssessmentAttemptHistory
                                                {
                                                    SourceAttemptId = assignedAssessmentAttempt.Id,
                                                    AssignedAssessmentHistoryId = assignedAssessmentHistory.Id,
                                                    Score = assignedAssessmentAttempt.Score,
                                                    Attempt = assignedAssessmentAttempt.Attempt,
                                                    TimeTaken = assignedAssessmentAttempt.TimeTaken,
                                                    Status = assignedAssessmentAttempt.Status
                                                };
                                                _context.AssignedAssessmentAttemptHistories.Add(assignedAssessmentAttemptHistory);
                                            }
                                        }
                                        #endregion
                                    }
                                }
                                #endregion
                            }
                        }
                    }
                    #endregion


                }
            }
            #endregion


            // Writes whatever is still pending, at least the attempts of the last assigned
            // assessment. The earlier saves have already written their own batches, so this call
            // covers only what was added after the last of them.
            await _context.SaveChangesAsync();
        }
    }
}
