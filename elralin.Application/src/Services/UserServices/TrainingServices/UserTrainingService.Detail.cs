/*
 * Builds the learner's detail view of one training as an ApiResult. GetByIdAsync reads the
 * caller's timezone and date and time formats from the JWT. It loads the training owned by the
 * caller's parent account, with modules, quizzes, assignments and reminder, and maps it with
 * AutoMapper. It then overlays the caller's own AssignedTraining row: scores, progress,
 * attestation text, per-module progress and quiz attempts. Created trainings list every module,
 * uploaded ones only their first, and the final assessment is appended after either. Storage URLs,
 * watermark settings, local-time text and a certificate link are added last, and any exception
 * becomes a logged server-error result.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Requests.UserRequests.CertificateRequest;
using elralin.Application.Responses.CertificateResponses;
using elralin.Application.Responses.UserResponses.UserTrainings;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Shared;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace elralin.Application.Services.UserServices.TrainingServices
{
    public partial class UserTrainingService : IUserTrainingService, IAppService
    {
        /// <summary>
        /// Returns unauthorized when the session's user row is missing, not found when no training
        /// matches, a server error on any exception, and otherwise the filled response. The id must
        /// match the training's Id, and type must match its Category. When the caller has no
        /// AssignedTraining row for it, the response holds only mapped fields, the cover image URL,
        /// watermark settings and formatted creation time: no modules, quizzes or certificate.
        /// </summary>
        public async Task<ApiResult<UserTrainingDetailResponse>> GetByIdAsync(Guid id, TrainingCategoryEnum type)
        {
            // Outer guard for the whole method. The certificate step below has its own try with
            // the same logging and result shape, so both paths report failures alike.
            try
            {
                // These three values are read once and reused at the end to turn stored times into
                // the caller's local time and format. timezone is also used for module quiz
                // attempt times.
                var timezone = _jwtToken.ExtractTimezone();
                var dateFormat = _jwtToken.ExtractDateFormat();
                var timeFormat = _jwtToken.ExtractTimeFormat();
                var userInfo = _currentUser.GetCurrentUser();
                // The token's user id is checked against the Users table, so a session whose user
                // row is gone stops here before any training data is read.
                var user = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
                Guid parentId;
                // Trainings, and later the watermark settings, are looked up by this owner id
                // rather than by the caller's own id. A learner can therefore open trainings that
                // belong to the account above them.
                parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Loads the whole graph in one query. EF Core filtered includes sort the loaded
                // collections: questions and answers by Index, and modules, attachments and embed
                // links by CreatedAt. Modules is included three times with the same OrderBy, so EF
                // Core treats them as one filtered navigation and the module order below follows
                // CreatedAt.
                var training = await _context.Trainings
                    .Include(query => query.Assessment)
                    .ThenInclude(query => query.AssessmentSetting)
                    .Include(query => query.Assessment)
                    .ThenInclude(query => query.AssessmentQuestions.OrderBy(x => x.Index))
                    .ThenInclude(query => query.QuestionAnswers.OrderBy(x => x.Index))
                    .Include(query => query.Modules.OrderBy(mod => mod.CreatedAt))
                    .ThenInclude(query => query.ModuleAssessment)
                    .ThenInclude(query => query.AssessmentQuestions.OrderBy(x => x.Index))
                    .ThenInclude(query => query.QuestionAnswers.OrderBy(x => x.Index))
                    .Include(query => query.Modules.OrderBy(mod => mod.CreatedAt))
                    .ThenInclude(query => query.ContentAttachments.OrderBy(ca => ca.CreatedAt))
                    .Include(query => query.Modules.OrderBy(mod => mod.CreatedAt))
                    .ThenInclude(query => query.EmbedLinks.OrderBy(ca => ca.CreatedAt))
                    .Include(query => query.TeamTrainings)
                    .ThenInclude(query => query.Team)
                    .Include(query => query.UserTrainings)
                    .ThenInclude(query => query.User)
                    .Include(query => query.DepartmentTrainings)
                    .ThenInclude(query => query.Department)
                    .Include(query => query.LocationTrainings)
                    .ThenInclude(query => query.Location)
                    .Include(query => query.Reminder)
                    .ThenInclude(query => query.ReminderSettings)
                    .FirstOrDefaultAsync(query => query.UserId == parentId && query.Id == id && query.Category == type);

                // Null means one of the three conditions failed: wrong id, a training owned by
                // another account, or a different category. The caller gets the same message in
                // each case.
                if (training == null)
                {
                    return ApiResult.ResponseNotFound($"No training found on the server!");
                }

                // AutoMapper fills the baseline from the training entity. Every later step
                // overwrites or adds to this object, so fields set here stay only when no later
                // branch replaces them.
                var response = _mapper.Map<UserTrainingDetailResponse>(training);
                // Looks up this user's assignment of the training, along with the assigner's
                // organization, the assignee's departments and any certificate. It may be null.
                // Module lists, quizzes, scores, attestation text and certificates all depend on
                // it.
                var assignedTraining = await _context.AssignedTrainings
                     .Include(x => x.Training)
                     .Include(x => x.AssignedBy)
                     .ThenInclude(x => x.OwnedOrganization)
                     .Include(x => x.AssignedTo)
                     .ThenInclude(x => x.UserDepartments)
                     .Include(x => x.AssignedTrainingCertificate)
                     .FirstOrDefaultAsync(q => q.TrainingId == training.Id && q.AssignedToId == user.Id);

                // Asks storage for a URL for the cover image path. Only a Status of 200 replaces
                // the mapped CoverImage; any other status leaves the mapped value in place.
                dynamic imageUrl = await _fileStorage.GetFileUrlAsync(training.CoverImage, 30);
                if (imageUrl.Status == 200)
                {
#pragma warning disable CS8601
                    response.CoverImage = imageUrl.Location;
#pragma warning restore CS8601
                }
                // Per-learner values come from the assignment and override the mapped training
                // values. The copy, read-aloud and watermark flags come from the assignment's own
                // Training navigation.
                if (assignedTraining != null)
                {
                    response.TotalScore = assignedTraining.TotalScore;
                    response.ObtainedScore = assignedTraining.ObtainedScore;
                    response.AssessmentStatus = assignedTraining.TrainingStatus;
                    response.ProgressStatus = assignedTraining.ProgressStatus;
                    response.CanCopy = assignedTraining.Training.CanCopy;
                    response.CanReadAloud = assignedTraining.Training.CanReadAloud;
                    response.HasWatermark = assignedTraining.Training.HasWatermark;
                    // AssignedAt and CompletedAt are stored as text here and are parsed back and
                    // reformatted in local time near the end of the method.
                    response.AssignedAt = assignedTraining.AssignedAt.ToString();
                    // Missing parts collapse cleanly: with no first name and a last name of "Lee",
                    // the interpolated " Lee" trims to "Lee". With no assigner at all the result
                    // is an empty string.
                    response.AssignedByName = $"{assignedTraining.AssignedBy?.FirstName} {assignedTraining.AssignedBy?.LastName}".Trim();
                    response.FormattedCompletedAt = assignedTraining.CompletedAt.ToString();

                    // Fills placeholders in the mapped attestation text with the assignee's
                    // details. Both title placeholders take the training title. Department names
                    // are joined with ", ": with two departments, Sales and Legal,
                    // "{{department}}" becomes "Sales, Legal". A null attestation text stays null
                    // through the ?. chain and then becomes "".
                    response.AttestationText = response.AttestationText?
                    .Replace("{{userfirstname}}", assignedTraining.AssignedTo?.FirstName ?? "")
                    .Replace("{{userlastname}}", assignedTraining.AssignedTo?.LastName ?? "")
                    .Replace("{{email}}", assignedTraining.AssignedTo?.Email?.Address ?? "")
                    .Replace("{{policy_title}}", response.Title ?? "")
                    .Replace("{{procedure_title}}", response.Title ?? "")
                    .Replace("{{department}}", assignedTraining.AssignedTo?.UserDepartments != null
                    ? string.Join(", ", assignedTraining.AssignedTo.UserDepartments.Select(d => d.Department?.Name ?? ""))
                    : "")
                    .Replace("{{organization_name}}", assignedTraining.AssignedBy?.OwnedOrganization?.Name ?? "")
                    .ToString() ?? "";
                }
                // Created trainings list every module with its own quiz. The Uploaded branch below
                // lists only the first module. Both need the assignment, because module progress
                // is keyed by its Id.
                if (training.InitiatedType == TrainingInitiatedTypeEnum.Created && assignedTraining != null)
                {
                    // modules collects content items; assessments collects each module's quiz as a
                    // separate entry, linked back through ModuleId. The final assessment is
                    // appended to the second list later.
                    var modules = new List<UserTrainingDetailModulesResponse>();
                    var assessments = new List<UserTrainingDetailModulesResponse>();

                    if (training.Modules != null && training.Modules.Count > 0)
                    {
                        foreach (var module in training.Modules)
                        {
                            var moduleItem = new UserTrainingDetailModulesResponse();
                            // One query per module finds this learner's progress row for it, keyed
                            // by the module and the assignment.
                            var assignedModule = await _context.AssignedTrainingModules
                                .FirstOrDefaultAsync(q => q.TrainingModuleId == module.Id && q.AssignedTrainingId == assignedTraining.Id);
                            // Without a progress row the module is still listed, but its assigned
                            // ids and ProgressStatus stay unset.
                            if (assignedModule != null)
                            {
                                moduleItem.AssignedModuleId = assignedModule.Id.ToString();
                                moduleItem.AssignedTrainingId = assignedTraining.Id.ToString();
                                moduleItem.ProgressStatus = assignedModule.Status;
                            }
                            moduleItem.Id = module.Id;
                            moduleItem.Title = module.Title;
                            moduleItem.MainContent = module.MainContent;
                            // For Simple trainings each module's own copy, read-aloud and
                            // watermark flags apply. For any other training type the
                            // training-level flags apply to every module. The same choice is
                            // repeated for module quizzes.
                            moduleItem.CanCopy = training.TrainingType == TrainingTypeSimpleAdvncEnum.Simple ? module.CanCopy : assignedTraining.Training.CanCopy;
                            moduleItem.CanReadAloud = training.TrainingType == TrainingTypeSimpleAdvncEnum.Simple ? module.CanReadAloud : assignedTraining.Training.CanReadAloud;
                            moduleItem.HasWatermark = training.TrainingType == TrainingTypeSimpleAdvncEnum.Simple ? module.HasWatermark : assignedTraining.Training.HasWatermark;

                            // A null attachment collection leaves Attachments unset; an empty one
                            // gives an empty list.
                            if (module.ContentAttachments != null)
                            {
                                var attachments = new List<UserTrainingContentsAndAttachments>();

                                foreach (var attachment in module.ContentAttachments)
                                {
                                    var attachmentItem = new UserTrainingContentsAndAttachments();
                                    attachmentItem.Id = attachment.Id;
                                    attachmentItem.ContentFileName = attachment.ContentFileName;
                                    attachmentItem.ExtensionType = attachment.ExtensionType;
                                    attachmentItem.Size = attachment.Size;
                                    attachmentItem.CanDownload = attachment.CanDownload;
                                    attachmentItem.CanPrint = attachment.CanPrint;
                                    attachmentItem.IsMainContentAttachment = attachment.IsMainContentAttachment;

                                    // Each attachment needs its own storage call. On Status 200
                                    // the returned Location becomes FileUrl, and the PDF helper
                                    // reads text from that same URL into FileText.
                                    dynamic fileUrlResult = await _fileStorage.GetFileUrlAsync(attachment.ContentPath, 30);
                                    if (fileUrlResult.Status == 200)
                                    {
#pragma warning disable CS8601
                                        attachmentItem.FileUrl = fileUrlResult.Location;
#pragma warning restore CS8601
                                        attachmentItem.FileText = PDF_Extenssions.ReadPDF_File(fileUrlResult.Location);
                                    }

                                    // SubtitleUrl is requested from the same ContentPath as
                                    // FileUrl, so on success it holds a separately issued URL for
                                    // the same stored file.
                                    if (!string.IsNullOrWhiteSpace(attachment.ContentPath))
                                    {
                                        dynamic subtitleResult = await _fileStorage.GetFileUrlAsync(attachment.ContentPath, 30);
                                        if (subtitleResult.Status == 200)
                                        {
#pragma warning disable CS8601
                                            attachmentItem.SubtitleUrl = subtitleResult.Location;
#pragma warning restore CS8601
                                        }
                                    }

                                    attachments.Add(attachmentItem);
                                }

                                moduleItem.Attachments = attachments;
                            }

                            // Embed links are copied as they are, with the Guid id turned into a
                            // string. A null or empty collection leaves EmbedLinks unset.
                            if (module.EmbedLinks != null && module.EmbedLinks.Count > 0)
                            {
                                var links = new List<UserTrainingDetailModuleEmbedLinks>();
                                foreach (var link in module.EmbedLinks)
                                {
                                    links.Add(new UserTrainingDetailModuleEmbedLinks()
                                    {
                                        Id = link.Id.ToString(),
                                        Link = link.Link,
                                        Title = link.Title,
                                    });
                                }
                                moduleItem.EmbedLinks = links;
                            }

                            // A module quiz is reported only when the learner has an
                            // AssignedAssessment row for it. Note that the lookup uses the token's
                            // user id, not the assignment id.
                            if (module.ModuleAssessment != null)
                            {
                                var moduleAssessment = module.ModuleAssessment;
                                var assignedAssessment = await _context.AssignedAssessments
                                    .Include(x => x.AssignedAssessmentAttempts)
                                    .FirstOrDefaultAsync(q => q.AssessmentId == moduleAssessment.Id && q.UserId == userInfo.Id);

                                if (assignedAssessment == null)
                                {
                                    // A quiz with no row for this learner is left out; its module
                                    // is still listed.
                                    modules.Add(moduleItem);
                                    // continue also skips the modules.Add at the end of the loop
                                    // body, so the module appears exactly once.
                                    continue;
                                }

                                // Picks the most recent attempt by CreatedAt. It is null when the
                                // learner has not attempted the quiz yet.
                                var lastAttempt = assignedAssessment?.AssignedAssessmentAttempts.OrderByDescending(x => x.CreatedAt).FirstOrDefault();

                                // The quiz becomes its own entry with ObjType "assessment".
                                // ModuleId points back to its module, and AssignedAssessmentId
                                // lets the client submit answers against this learner's row.
                                var moduleAssessmentItem = new UserTrainingDetailModulesResponse();
                                moduleAssessmentItem.Id = moduleAssessment.Id;
                                moduleAssessmentItem.ModuleId = module.Id;
                                moduleAssessmentItem.Title = moduleAssessment.Title;
                                moduleAssessmentItem.Status = assignedAssessment?.ProgressStatus;
                                moduleAssessmentItem.AssignedAssessmentId = assignedAssessment?.Id.ToString();
                                moduleAssessmentItem.ObjType = "assessment";
                                moduleAssessmentItem.CanCopy = training.TrainingType == TrainingTypeSimpleAdvncEnum.Simple ? module.CanCopy : assignedTraining.Training.CanCopy;
                                moduleAssessmentItem.CanReadAloud = training.TrainingType == TrainingTypeSimpleAdvncEnum.Simple ? module.CanReadAloud : assignedTraining.Training.CanReadAloud;
                                moduleAssessmentItem.HasWatermark = training.TrainingType == TrainingTypeSimpleAdvncEnum.Simple ? module.HasWatermark : assignedTraining.Training.HasWatermark;
                                moduleAssessmentItem.RetakeDelay = assignedAssessment.RetakeDelay;
                                // The last attempt time is converted to the caller's timezone,
                                // while the default ToString format is kept. With no attempts the
                                // field is an empty string rather than null.
                                moduleAssessmentItem.LastAttemptedAt = lastAttempt == null ? "" : _timezoneHelper.ConvertToLocalTime(lastAttempt.CreatedAt, timezone).ToString();

                                // Scores and pass state are shown only once the quiz's progress is
                                // Completed. Before that they keep their defaults, so partial
                                // results are not exposed.
                                if (assignedAssessment.ProgressStatus == TrainingProgressStatus.Completed)
                                {
                                    moduleAssessmentItem.AssessmentStatus = assignedAssessment.AssessmentStatus;
                                    moduleAssessmentItem.TotalScore = assignedAssessment.TotalScore;
                                    moduleAssessmentItem.ObtainedScore = assignedAssessment.ObtainedScore;
                                }
                                var moduleQuestions = new List<UserTrainingDetailModuleAssessmentQuestionResponse>();
                                // The setting row is read separately from the one already included
                                // on the training, because module quizzes were loaded without
                                // their settings.
                                var assessmentSetting = await _context.AssessmentSettings.FirstOrDefaultAsync(q => q.AssessmentId == moduleAssessment.Id);
                                // Questions start in Index order. When shuffling is on,
                                // ShuffleQuestions reorders them with the learner's id as input.
                                var moduleQuestionList = moduleAssessment.AssessmentQuestions.OrderBy(q => q.Index).ToList();
                                if (assessmentSetting?.IsShuffle == true)
                                {
                                    moduleQuestionList = ShuffleQuestions(moduleQuestionList, userInfo.Id);
                                    if (assessmentSetting.IsShuffle)
                                    {
                                        // The shuffled answer lists are written back onto the
                                        // loaded question entities, so the answer loop below reads
                                        // them in their new order.
                                        foreach (var qtn in moduleQuestionList)
                                            qtn.QuestionAnswers = ShuffleAnswers(qtn.QuestionAnswers.ToList(), userInfo.Id);
                                    }
                                }

                                foreach (var moduleQuestion in moduleQuestionList)
                                {
                                    var moduleQuestionItem = new UserTrainingDetailModuleAssessmentQuestionResponse();
                                    moduleQuestionItem.Id = moduleQuestion.Id;
                                    moduleQuestionItem.QuestionType = moduleQuestion.QuestionType;
                                    moduleQuestionItem.Score = moduleQuestion.Score;
                                    moduleQuestionItem.Title = moduleQuestion.Title;
                                    moduleQuestionItem.Index = moduleQuestion.Index;
                                    var moduleQuestionAnswers = new List<UserTrainingDetailModuleAssessmentQuestionResponseAnswerResponse>();
                                    // Shuffled answers are taken as stored; otherwise they are
                                    // sorted by Index.
                                    var questionAnswers = assessmentSetting?.IsShuffle == true && assessmentSetting.IsShuffle ? moduleQuestion.QuestionAnswers.ToList() : moduleQuestion.QuestionAnswers.OrderBy(q => q.Index).ToList();
                                    foreach (var questionAnswer in questionAnswers)
                                    {
                                        moduleQuestionAnswers.Add(new UserTrainingDetailModuleAssessmentQuestionResponseAnswerResponse()
                                        {
                                            Id = questionAnswer.Id,
                                            Title = questionAnswer.Title,
                                            Label = questionAnswer.Label,
                                            Index = questionAnswer.Index
                                        });
                                    }
                                    // Answers are sorted by Index again before they are returned,
                                    // so in this module path the returned order follows Index
                                    // whether or not shuffling ran. The same holds for questions
                                    // two steps below.
                                    moduleQuestionItem.Answers = moduleQuestionAnswers.OrderBy(x => x.Index).ToList();
                                    moduleQuestions.Add(moduleQuestionItem);
                                }
                                // Questions are likewise re-sorted by Index. An unshuffled quiz
                                // with questions indexed 2, 0, 1 is returned as 0, 1, 2.
                                moduleAssessmentItem.Questions = moduleQuestions.OrderBy(x => x.Index).ToList();
                                assessments.Add(moduleAssessmentItem);
                            }
                            // Reached only when the module has no quiz or a quiz with an assigned
                            // row. The module is added after its quiz entry, so order in each list
                            // still follows module order.
                            modules.Add(moduleItem);
                        }
                    }
                    // Both lists replace whatever the mapper produced, even when the training has
                    // no modules.
                    response.Modules = modules;
                    response.Assessments = assessments;
                }

                else if (training.InitiatedType == TrainingInitiatedTypeEnum.Uploaded && assignedTraining != null)
                {
                    #region Default Module
                    // Uploaded trainings are reduced to their first module by CreatedAt order. Any
                    // further modules are not returned, and no module lists are set when the
                    // training has none.
                    var defaultModule = training.Modules?.FirstOrDefault();
                    if (defaultModule != null)
                    {
                        // Progress for the single module uses the same lookup as in the Created
                        // branch.
                        var defaultAssignedModule = await _context.AssignedTrainingModules
                            .FirstOrDefaultAsync(q => q.TrainingModuleId == defaultModule.Id && q.AssignedTrainingId == assignedTraining.Id);

                        var defaultModules = new List<UserTrainingDetailModulesResponse>();
                        var defaultAssessments = new List<UserTrainingDetailModulesResponse>();

                        var defaultModuleItem = new UserTrainingDetailModulesResponse();

                        if (defaultAssignedModule != null)
                        {
                            defaultModuleItem.AssignedModuleId = defaultAssignedModule.Id.ToString();
                            defaultModuleItem.AssignedTrainingId = assignedTraining.Id.ToString();
                        }

                        defaultModuleItem.Id = defaultModule.Id;
                        defaultModuleItem.Title = defaultModule.Title;
                        // Here the module's progress goes into Status, while the Created branch
                        // fills ProgressStatus. Clients read different fields for the two training
                        // kinds.
                        defaultModuleItem.Status = defaultAssignedModule?.Status;
                        // The module points to itself as parent, because it is the only module
                        // returned.
                        defaultModuleItem.ParentModuleId = defaultModule.Id;
                        // Same rule as for created trainings: module flags for Simple trainings,
                        // training flags for any other type.
                        defaultModuleItem.CanCopy = training.TrainingType == TrainingTypeSimpleAdvncEnum.Simple ? defaultModule.CanCopy : assignedTraining.Training.CanCopy;
                        defaultModuleItem.CanReadAloud = training.TrainingType == TrainingTypeSimpleAdvncEnum.Simple ? defaultModule.CanReadAloud : assignedTraining.Training.CanReadAloud;
                        defaultModuleItem.HasWatermark = training.TrainingType == TrainingTypeSimpleAdvncEnum.Simple ? defaultModule.HasWatermark : assignedTraining.Training.HasWatermark;

                        if (defaultModule.ContentAttachments != null)
                        {
                            var defaultAttachments = new List<UserTrainingContentsAndAttachments>();

                            foreach (var attachment in defaultModule.ContentAttachments)
                            {
                                var attachmentItem = new UserTrainingContentsAndAttachments();
                                attachmentItem.Id = attachment.Id;
                                attachmentItem.ContentFileName = attachment.ContentFileName;
                                attachmentItem.ExtensionType = attachment.ExtensionType;
                                attachmentItem.Size = attachment.Size;
                                attachmentItem.CanDownload = attachment.CanDownload;
                                attachmentItem.CanPrint = attachment.CanPrint;
                                attachmentItem.IsMainContentAttachment = attachment.IsMainContentAttachment;
                                // Attachment URLs, PDF text and SubtitleUrl are resolved exactly
                                // as in the Created branch.
                                dynamic fileUrlResult = await _fileStorage.GetFileUrlAsync(attachment.ContentPath, 30);
                                if (fileUrlResult.Status == 200)
                                {
#pragma warning disable CS8601
                                    attachmentItem.FileUrl = fileUrlResult.Location;
#pragma warning restore CS8601
                                    attachmentItem.FileText = PDF_Extenssions.ReadPDF_File(fileUrlResult.Location);
                                }

                                if (!string.IsNullOrWhiteSpace(attachment.ContentPath))
                                {
                                    dynamic subtitleResult = await _fileStorage.GetFileUrlAsync(attachment.ContentPath, 30);
                                    if (subtitleResult.Status == 200)
                                    {
#pragma warning disable CS8601
                                        attachmentItem.SubtitleUrl = subtitleResult.Location;
#pragma warning restore CS8601
                                    }
                                }

                                defaultAttachments.Add(attachmentItem);
                            }
                            defaultModuleItem.Attachments = defaultAttachments;
                        }
                        // Embed links follow the same copy rule as in the Created branch.
                        if (defaultModule.EmbedLinks != null && defaultModule.EmbedLinks.Count > 0)
                        {
                            var links = new List<UserTrainingDetailModuleEmbedLinks>();
                            foreach (var link in defaultModule.EmbedLinks)
                            {
                                links.Add(new UserTrainingDetailModuleEmbedLinks()
                                {
                                    Id = link.Id.ToString(),
                                    Link = link.Link,
                                    Title = link.Title,
                                });
                            }
                            defaultModuleItem.EmbedLinks = links;
                        }

                        // Unlike the Created branch, the quiz entry is built even when the learner
                        // has no AssignedAssessment row. In that case Status, AssignedAssessmentId
                        // and RetakeDelay stay unset.
                        if (defaultModule.ModuleAssessment != null)
                        {
                            var defaultModuleAssessment = defaultModule.ModuleAssessment;
                            var assignedAssessment = await _context.AssignedAssessments
                                .Include(x => x.AssignedAssessmentAttempts)
                                .FirstOrDefaultAsync(q => q.AssessmentId == defaultModuleAssessment.Id && q.UserId == userInfo.Id);
                            // Most recent attempt by CreatedAt. It is null when there is no
                            // assigned row or no attempt.
                            var lastAttempt = assignedAssessment?.AssignedAssessmentAttempts.OrderByDescending(x => x.CreatedAt).FirstOrDefault();

                            var defaultModuleAssessmentItem = new UserTrainingDetailModulesResponse();
                            defaultModuleAssessmentItem.Id = defaultModuleAssessment.Id;
                            defaultModuleAssessmentItem.ModuleId = defaultModule.Id;
                            defaultModuleAssessmentItem.Title = defaultModuleAssessment.Title;
                            defaultModuleAssessmentItem.Status = assignedAssessment?.ProgressStatus;
                            defaultModuleAssessmentItem.AssignedAssessmentId = assignedAssessment?.Id.ToString();
                            // This branch also sets AssignedTrainingId on the quiz entry. The
                            // Created branch does not.
                            defaultModuleAssessmentItem.AssignedTrainingId = assignedTraining.Id.ToString();
                            defaultModuleAssessmentItem.ObjType = "assessment";
                            defaultModuleAssessmentItem.CanCopy = training.TrainingType == TrainingTypeSimpleAdvncEnum.Simple ? defaultModule.CanCopy : assignedTraining.Training.CanCopy;
                            defaultModuleAssessmentItem.CanReadAloud = training.TrainingType == TrainingTypeSimpleAdvncEnum.Simple ? defaultModule.CanReadAloud : assignedTraining.Training.CanReadAloud;
                            defaultModuleAssessmentItem.HasWatermark = training.TrainingType == TrainingTypeSimpleAdvncEnum.Simple ? defaultModule.HasWatermark : assignedTraining.Training.HasWatermark;
                            if (assignedAssessment != null)
                                defaultModuleAssessmentItem.RetakeDelay = assignedAssessment.RetakeDelay;
                            // The attempt time is the raw stored value in default ToString form,
                            // without timezone conversion, and it stays null when there is no
                            // attempt.
                            defaultModuleAssessmentItem.LastAttemptedAt = lastAttempt?.CreatedAt.ToString();

                            // Scores show only for a completed quiz, and the null check covers the
                            // missing-row case this branch allows.
                            if (assignedAssessment != null && assignedAssessment.ProgressStatus == TrainingProgressStatus.Completed)
                            {
                                defaultModuleAssessmentItem.AssessmentStatus = assignedAssessment.AssessmentStatus;
                                defaultModuleAssessmentItem.TotalScore = assignedAssessment.TotalScore;
                                defaultModuleAssessmentItem.ObtainedScore = assignedAssessment.ObtainedScore;
                            }

                            var defaultModuleQuestions = new List<UserTrainingDetailModuleAssessmentQuestionResponse>();
                            // Settings are fetched per quiz; a missing row means no shuffling.
                            var assessmentSetting = await _context.AssessmentSettings.FirstOrDefaultAsync(q => q.AssessmentId == defaultModuleAssessment.Id);
                            var defModuleQuestionList = defaultModuleAssessment.AssessmentQuestions.OrderBy(q => q.Index).ToList();
                            if (assessmentSetting?.IsShuffle == true)
                            {
                                // Shuffling follows the same steps as the module quizzes in the
                                // Created branch, including writing the answer order back onto the
                                // loaded entities.
                                defModuleQuestionList = ShuffleQuestions(defModuleQuestionList, userInfo.Id);
                                if (assessmentSetting.IsShuffle)
                                {
                                    foreach (var qtn in defModuleQuestionList)
                                        qtn.QuestionAnswers = ShuffleAnswers(qtn.QuestionAnswers.ToList(), userInfo.Id);
                                }
                            }
                            foreach (var defaultModuleQuestion in defModuleQuestionList)
                            {
                                var defaultModuleQuestionItem = new UserTrainingDetailModuleAssessmentQuestionResponse();
                                defaultModuleQuestionItem.Id = defaultModuleQuestion.Id;
                                defaultModuleQuestionItem.QuestionType = defaultModuleQuestion.QuestionType;
                                defaultModuleQuestionItem.Score = defaultModuleQuestion.Score;
                                defaultModuleQuestionItem.Title = defaultModuleQuestion.Title;
                                defaultModuleQuestionItem.Index = defaultModuleQuestion.Index;
                                var defaultModuleQuestionAnswers = new List<UserTrainingDetailModuleAssessmentQuestionResponseAnswerResponse>();
                                var questionAnswers = assessmentSetting?.IsShuffle == true && assessmentSetting.IsShuffle ? defaultModuleQuestion.QuestionAnswers.ToList() : defaultModuleQuestion.QuestionAnswers.OrderBy(q => q.Index).ToList();
                                foreach (var questionAnswer in questionAnswers)
                                {
                                    defaultModuleQuestionAnswers.Add(new UserTrainingDetailModuleAssessmentQuestionResponseAnswerResponse()
                                    {
                                        Id = questionAnswer.Id,
                                        Title = questionAnswer.Title,
                                        Label = questionAnswer.Label,
                                        Index = questionAnswer.Index
                                    });
                                }
                                // As in the Created branch, answers and then questions are
                                // re-sorted by Index before they are returned.
                                defaultModuleQuestionItem.Answers = defaultModuleQuestionAnswers.OrderBy(x=>x.Index).ToList();

                                defaultModuleQuestions.Add(defaultModuleQuestionItem);
                            }
                            defaultModuleAssessmentItem.Questions = defaultModuleQuestions.OrderBy(x => x.Index).ToList();
                            defaultAssessments.Add(defaultModuleAssessmentItem);
                        }

                        defaultModules.Add(defaultModuleItem);
                        // Each list has at most one item, so the OrderBy by Index does not change
                        // what is returned.
                        response.Modules = defaultModules.OrderBy(x => x.Index).ToList();
                        response.Assessments = defaultAssessments.OrderBy(x => x.Index).ToList();
                    }
                    #endregion

                }

                #region Final Assessment
                // The training-level final assessment is added for both training kinds. It needs
                // an assignment because its progress comes from the assignment row.
                if (training.Assessment != null && assignedTraining != null)
                {
                    var finalAssessmentstItem = new UserTrainingDetailModulesResponse();
                    finalAssessmentstItem.Id = training.Assessment.Id;
                    finalAssessmentstItem.Title = training.Assessment.Title;
                    // ObjType "final-assessment" tells this entry apart from module quizzes, which
                    // use "assessment".
                    finalAssessmentstItem.ObjType = "final-assessment";
                    // Progress comes from the assignment's own assessment status field, not from
                    // an AssignedAssessment row. Scores for this entry are not set here; the
                    // training-level scores were set on the response itself.
                    finalAssessmentstItem.ProgressStatus = assignedTraining.AssignedAssessmentProgressStatus;
                    // The final assessment always uses the training-level flags, whatever the
                    // training type.
                    finalAssessmentstItem.CanCopy = assignedTraining.Training.CanCopy;
                    finalAssessmentstItem.CanReadAloud = assignedTraining.Training.CanReadAloud;
                    finalAssessmentstItem.HasWatermark = assignedTraining.Training.HasWatermark;

                    var finalAssessmentQuestions = new List<UserTrainingDetailModuleAssessmentQuestionResponse>();
                    // The setting is read from the database again, although AssessmentSetting was
                    // included on the training above.
                    var assessmentSetting = await _context.AssessmentSettings.FirstOrDefaultAsync(q => q.AssessmentId == training.Assessment.Id);
                    var finalAssessmentList = training.Assessment.AssessmentQuestions.OrderBy(q => q.Index).ToList();
                    if (assessmentSetting?.IsShuffle == true)
                    {
                        // Shuffling follows the same pattern as the module quizzes, including
                        // writing the answer order back onto the loaded entities.
                        finalAssessmentList = ShuffleQuestions(finalAssessmentList, userInfo.Id);
                        if (assessmentSetting.IsShuffle)
                        {
                            foreach (var qtn in finalAssessmentList)
                                qtn.QuestionAnswers = ShuffleAnswers(qtn.QuestionAnswers.ToList(), userInfo.Id);
                        }
                    }
                    // Questions here are not re-sorted afterwards, and their Index is not copied.
                    // The order built above, Index order or shuffled, is what the client receives.
                    foreach (var finalAssessment in finalAssessmentList)
                    {
                        var finalAssessmentQuestionItem = new UserTrainingDetailModuleAssessmentQuestionResponse();
                        finalAssessmentQuestionItem.Id = finalAssessment.Id;
                        finalAssessmentQuestionItem.QuestionType = finalAssessment.QuestionType;
                        finalAssessmentQuestionItem.Score = finalAssessment.Score;
                        finalAssessmentQuestionItem.Title = finalAssessment.Title;
                        var finalAssessmentQuestionAnswers = new List<UserTrainingDetailModuleAssessmentQuestionResponseAnswerResponse>();
                        // Answers keep the order chosen here, shuffled or by Index, because the
                        // list is not sorted again. Their Index is not copied either.
                        var questionAnswers = assessmentSetting?.IsShuffle == true && assessmentSetting.IsShuffle ? finalAssessment.QuestionAnswers.ToList() : finalAssessment.QuestionAnswers.OrderBy(q => q.Index).ToList();
                        foreach (var questionAnswer in questionAnswers)
                        {
                            finalAssessmentQuestionAnswers.Add(new UserTrainingDetailModuleAssessmentQuestionResponseAnswerResponse()
                            {
                                Id = questionAnswer.Id,
                                Title = questionAnswer.Title,
                                Label = questionAnswer.Label
                            });
                        }
                        finalAssessmentQuestionItem.Answers = finalAssessmentQuestionAnswers;
                        finalAssessmentQuestions.Add(finalAssessmentQuestionItem);
                    }
                    finalAssessmentstItem.Questions = finalAssessmentQuestions;
                    // Appended to the list set by one of the two branches above, after any module
                    // quizzes.
                    response.Assessments.Add(finalAssessmentstItem);
                }

                #endregion

                // The watermark settings are attached only when the response's watermark flag is
                // true, whether that came from the mapper or from the assignment.
                if (response.HasWatermark)
                {
                    // Watermark settings belong to the parent account, the same owner id used to
                    // find the training. When that owner has no row, WaterMarkSetting stays unset.
                    var watermarkSetting = await _context.Settings.FirstOrDefaultAsync(p => p.UserId == parentId);
                    if (watermarkSetting != null)
                    {
                        response.WaterMarkSetting = new WaterMarkSettingResponse
                        {
                            Opacity = watermarkSetting.Opacity,
                            WaterMarkText = watermarkSetting.WaterMarkText,
                            FontSize = watermarkSetting.FontSize
                        };
                    }
                }
                // The whole date block runs only when CreatedAt was mapped. When it is null,
                // AssignedAt and the completion time keep their unconverted text.
                if (response.CreatedAt != null)
                {
                    // The mapped text is parsed back to a DateTime with DateTime.Parse and shifted
                    // into the caller's timezone.
                    var formattedCreatedAt = _timezoneHelper.ConvertToLocalTime(DateTime.Parse(response.CreatedAt), timezone);
                    // The combined string is the two patterns joined by a space. With dateFormat
                    // "yyyy-MM-dd" and timeFormat "HH:mm", CreatedAt takes the form
                    // year-month-day, then a space, then hours:minutes, and the Date and Time
                    // fields hold the two halves.
                    response.CreatedAt = formattedCreatedAt.ToString(dateFormat + " " + timeFormat);
                    response.CreatedAtDate = formattedCreatedAt.ToString(dateFormat);
                    response.CreatedAtTime = formattedCreatedAt.ToString(timeFormat);

                    // AssignedAt holds text only when an assignment was found, so trainings
                    // without one skip this step.
                    if (!string.IsNullOrEmpty(response.AssignedAt))
                    {
                        var assignedAt = _timezoneHelper.ConvertToLocalTime(DateTime.Parse(response.AssignedAt), timezone);
                        response.AssignedAt = assignedAt.ToString(dateFormat + " " + timeFormat);
                        response.AssignedAtDate = assignedAt.ToString(dateFormat);
                        response.AssignedAtTime = assignedAt.ToString(timeFormat);
                    }

                    // The completion time is reformatted only when the earlier ToString produced
                    // non-empty text. It gets the combined format only, with no separate date or
                    // time fields.
                    if (!string.IsNullOrEmpty(response.FormattedCompletedAt))
                    {
                        var completedAt = _timezoneHelper.ConvertToLocalTime(DateTime.Parse(response.FormattedCompletedAt), timezone);
                        response.FormattedCompletedAt = completedAt.ToString(dateFormat + " " + timeFormat);
                    }
                }
                // A failure during certificate lookup is caught here, logged and returned as a
                // server error. It does not fall through to the success result.
                try
                {
                    // Certificates are looked up only for an assigned training.
                    if (assignedTraining != null)
                    {
                        // Fetches the caller's certificates with a default request and blocks on
                        // .Result. A null Value or null Items skips the match step.
                        var userCertificates = _certificateService.GetNewUserCertificates(new GetCertificatesRequest()).Result.Value?.Items;
                        if (userCertificates != null && userCertificates.Any())
                        {
                            // Takes the first certificate whose TrainingId matches this training;
                            // any later matches are ignored.
                            var userCertificate = userCertificates
                            .FirstOrDefault(x => x.TrainingId == training.Id);
                            // When no certificate matches, the id is set to Guid.Empty and the
                            // link lookup below is skipped.
                            Guid? certificateId = userCertificate != null ? userCertificate.CertificateId : Guid.Empty;
                            if (certificateId != Guid.Empty)
                            {
                                // The returned link is URL-decoded before it is stored, and only
                                // when it is non-empty.
                                response.CertificateUrl = _certificateService.GetNewUserCertificateLink(certificateId.Value).Result.Value?.CertificateLink;
                                if (!string.IsNullOrEmpty(response.CertificateUrl))
                                {
                                    response.CertificateUrl = Uri.UnescapeDataString(response.CertificateUrl);
                                }
                            }
                        }

                        // Fallback when the certificate list gave no URL. The training must be
                        // completed, flagged for certificates on either training reference, and
                        // have a certificate row on the assignment.
                        if (string.IsNullOrEmpty(response.CertificateUrl))
                        {
                            if (assignedTraining.ProgressStatus == TrainingProgressStatus.Completed)
                            {
                                // A null HasCertificate counts as false on both the assignment's
                                // training and the loaded training.
                                if (assignedTraining.Training.HasCertificate.GetValueOrDefault() || training.HasCertificate.GetValueOrDefault())
                                {
                                    if (assignedTraining.AssignedTrainingCertificate != null)
                                    {
                                        // Looks up the link by the assignment's certificate id,
                                        // with the same blocking call and decoding as the first
                                        // route.
                                        var certificateLink = _certificateService.GetNewUserCertificateLink(assignedTraining.AssignedTrainingCertificate.Id).Result.Value?.CertificateLink;
                                        if (!string.IsNullOrEmpty(certificateLink))
                                        {
                                            response.CertificateUrl = Uri.UnescapeDataString(certificateLink);
                                        }
                                    }
                                }
                            }
                        }

                        // HasCertificate is set to true only when a URL was found. Otherwise it
                        // keeps the mapped value, which may itself already be true.
                        if (!string.IsNullOrEmpty(response.CertificateUrl))
                        {
                            response.HasCertificate = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The log keeps the full exception, while the client gets the inner
                    // exception's message when there is one and the outer message otherwise.
                    _logger.LogError(ex, "Error in UserTrainingService: {Message}", ex.Message);
                    return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
                }
                // Reached only when every step above completed without an exception; early returns
                // handle the missing user and missing training.
                return ApiResult.ResponseSuccess(response);
            }
            catch (Exception ex)
            {
                // Catches failures from the lookups, mapping, storage and PDF calls and date
                // parsing, and returns them the same way as the certificate block.
                _logger.LogError(ex, "Error in UserTrainingService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
