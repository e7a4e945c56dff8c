/*
 * Shapes the full view of an assigned training for a user: header and assignment data, scores,
 * certificate and attestation settings, watermark and copy or read-aloud options, and the
 * training's modules and assessments. Modules and Assessments share
 * UserTrainingDetailModulesResponse. That type can hold attachments, embed links, questions and a
 * nested UserTrainingDetailModuleAssessment. Questions hold their answer options in the answer
 * response type. UserTrainingDetailContentsResponse is a lighter content shape with its own
 * ObjType default.
 */
using System.Collections.Generic;
using elralin.Application.Responses.UserResponses.UserTrainings;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;

namespace elralin.Application.Responses.UserResponses.UserTrainings;

public class UserTrainingDetailResponse
{
    public Guid Id { get; set; }
    /// <summary>
    /// A string, not a number, so its format is whatever the builder writes.
    /// </summary>
    public string Version { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public TrainingTypeSimpleAdvncEnum TrainingType { get; set; }
    public TrainingInitiatedTypeEnum InitiatedType { get; set; }
    /// <summary>
    /// CreatedAt, AssignedAt and their Date and Time parts are preformatted strings.
    /// FormattedCompletedAt likewise holds the completion time only as text.
    /// </summary>
    public string CreatedAt { get; set; }
    public string CreatedAtDate { get; set; }
    public string CreatedAtTime { get; set; }
    public TrainingStatusEnum Status { get; set; }
    public bool IsDeleted { get; set; }
    public int TotalModulesCount { get; set; }
    public int TotalAssigneeCount { get; set; }
    public string CreatedByName { get; set; }
    public ICollection<UserTrainingDetailModulesResponse> Modules { get; set; }
    /// <summary>
    /// Reuses the module shape, so each assessment entry has the full module field set, including a
    /// nested Assessment.
    /// </summary>
    public ICollection<UserTrainingDetailModulesResponse> Assessments { get; set; }
    public string Duration { get; set; }
    /// <summary>
    /// HasCertificate and HasAttestation are nullable, so a missing setting stays distinct from
    /// false.
    /// </summary>
    public bool? HasCertificate { get; set; }
    public string CertificateUrl { get; set; }
    public bool? HasAttestation { get; set; }
    public string AttestationText { get; set; }
    /// <summary>
    /// Plain ints here, zero when unset, unlike the nullable scores on modules and assessments.
    /// </summary>
    public int TotalScore { get; set; }
    public int ObtainedScore { get; set; }
    public string CoverImage { get; set; }
    /// <summary>
    /// Carried as text rather than as a DateTime.
    /// </summary>
    public string Deadline { get; set; }
    public bool CanCopy { get; set; }
    public bool HasWatermark { get; set; }
    public bool CanReadAloud { get; set; }
    public string AssignedAt { get; set; }
    public string AssignedAtDate { get; set; }
    public string AssignedAtTime { get; set; }
    public string AssignedByName { get; set; }
    public string FormattedCompletedAt { get; set; }
    public WaterMarkSettingResponse WaterMarkSetting { get; set; }

    /// <summary>
    /// AssessmentStatus is nullable. ProgressStatus always holds a value and defaults to the enum's
    /// zero member.
    /// </summary>
    public AssessmentStatusEnum? AssessmentStatus { get; set; }
    public TrainingProgressStatus ProgressStatus { get; set; }

    /// <summary>
    /// Training download and certificate or attestation download are two separate flags, each false
    /// by default.
    /// </summary>
    public bool IsTrainingDownloadEnabled { get; set; }
    public bool IsCertAttestationDownloadEnabled { get; set; }
}

public class UserTrainingDetailModulesResponse
{
    /// <summary>
    /// Id and ModuleId are distinct GUIDs, while AssignedModuleId and AssignedTrainingId are
    /// strings.
    /// </summary>
    public Guid Id { get; set; }
    public Guid ModuleId { get; set; }

    public string Title { get; set; }
    public string MainContent { get; set; }
    public string AssignedModuleId { get; set; }
    public string AssignedTrainingId { get; set; }
    /// <summary>
    /// Status and ProgressStatus are both nullable TrainingProgressStatus values and are set
    /// independently.
    /// </summary>
    public TrainingProgressStatus? Status { get; set; }
    /// <summary>
    /// A null value means no parent module is recorded.
    /// </summary>
    public Guid? ParentModuleId { get; set; }
    public ICollection<UserTrainingContentsAndAttachments> Attachments { get; set; }
    public ICollection<UserTrainingDetailModuleEmbedLinks> EmbedLinks { get; set; }
    /// <summary>
    /// Questions appear both directly on the module and inside Assessment, and this class does not
    /// keep the two in sync.
    /// </summary>
    public UserTrainingDetailModuleAssessment? Assessment { get; set; }
    public ICollection<UserTrainingDetailModuleAssessmentQuestionResponse> Questions { get; set; }
    public AssessmentStatusEnum? AssessmentStatus { get; set; }
    public int? TotalScore { get; set; }
    public int? ObtainedScore { get; set; }
    public string RetakeDelay { get; set; }
    public string LastAttemptedAt { get; set; }
    public string AssignedAssessmentId { get; set; }
    /// <summary>
    /// Defaults to "module", while UserTrainingDetailContentsResponse defaults to "content". The
    /// two shapes therefore differ in this field unless a builder overwrites it.
    /// </summary>
    public string ObjType { get; set; } = "module";
    public TrainingProgressStatus? ProgressStatus { get; set; }
    /// <summary>
    /// A plain int that is zero when unset; nothing here checks that it is unique among siblings.
    /// </summary>
    public int Index { get; set; }
    public int? ContentFileCount { get; set; }
    public string Description { get; set; }
    public bool CanCopy { get; set; }
    public bool CanReadAloud { get; set; }
    public bool HasWatermark { get; set; }
}

public class UserTrainingDetailModuleAssessment
{
    /// <summary>
    /// Id and AssignedAssessmentId are strings here, not GUIDs.
    /// </summary>
    public string Id { get; set; }
    public string Title { get; set; }
    public ICollection<UserTrainingDetailModuleAssessmentQuestionResponse> Questions { get; set; }
    /// <summary>
    /// The retake settings are nullable, so null means no value was given. RetakeDelay and
    /// LastAttemptedAt are text.
    /// </summary>
    public bool? IsRetakeEnabled { get; set; }
    public int? MaxAttemptCount { get; set; }
    public string RetakeDelay { get; set; }
    public string LastAttemptedAt { get; set; }
    /// <summary>
    /// A double kept apart from the int scores; this class computes no pass or fail result.
    /// </summary>
    public double? PassingPercentage { get; set; }
    public int? TotalScore { get; set; }
    public string AssignedAssessmentId { get; set; }
    public TrainingProgressStatus? Status { get; set; }
    public AssessmentStatusEnum? AssessmentStatus { get; set; }
    public int? ObtainedScore { get; set; }
}
public class UserTrainingDetailModuleEmbedLinks
{
    public string Id { get; set; }
    public string Link { get; set; }
    public string Title { get; set; }
}

public class UserTrainingDetailContentsResponse
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public int? ContentFileCount { get; set; }
    public string ObjType { get; set; } = "content";
    public TrainingProgressStatus? Status { get; set; }
    public AssessmentStatusEnum? AssessmentStatus { get; set; }
    public int Index { get; set; }
    public Guid? ParentModuleId { get; set; }
    public int? TotalScore { get; set; }
    public int? ObtainedScore { get; set; }
    public string Description { get; set; }
    public string AssignedAssessmentId { get; set; }
    public ICollection<UserTrainingContentsAndAttachments> Attachments { get; set; }
    public ICollection<UserTrainingDetailModuleAssessmentQuestionResponse> Questions { get; set; }
}

public class UserTrainingContentsAndAttachments
{
    public Guid Id { get; set; }
    public string ContentFileName { get; set; }
    /// <summary>
    /// Text, so any unit formatting is done before assignment.
    /// </summary>
    public string Size { get; set; }
    public string ExtensionType { get; set; }
    /// <summary>
    /// Set per attachment, and nothing here limits how many attachments carry it.
    /// </summary>
    public bool IsMainContentAttachment { get; set; }
    public string FileUrl { get; set; }
    public string FileText { get; set; }
    public string SubtitleUrl { get; set; }
    /// <summary>
    /// Per-attachment permissions, both false by default.
    /// </summary>
    public bool CanPrint { get; set; }
    public bool CanDownload { get; set; }
}

public class UserTrainingDetailModuleAssessmentQuestionResponse
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public QuestionTypeEnum QuestionType { get; set; }
    public int Score { get; set; }
    public int Index { get; set; }

    /// <summary>
    /// Not initialized, so it stays null unless assigned.
    /// </summary>
    public ICollection<UserTrainingDetailModuleAssessmentQuestionResponseAnswerResponse> Answers { get; set; }
}
public class UserTrainingDetailModuleAssessmentQuestionResponseAnswerResponse
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public string Label { get; set; }
    public int Index { get; set; }
}
public class WaterMarkSettingResponse
{
    public string WaterMarkText { get; set; }
    /// <summary>
    /// FontSize is an int while Opacity is a string, and neither is range-checked here.
    /// </summary>
    public int FontSize { get; set; }
    public string Opacity { get; set; }
}
