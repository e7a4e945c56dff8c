/*
 * Describes an edit to an existing training. It carries the training Id, its settings, a main
 * attachment, category ids, the full module list and revision details: version, revision type,
 * summary, whether reassessment is required, and Staus. Nested modules, attachments, embed links,
 * questions and answers each carry an optional string Id, while UpdateModuleAssessment uses a Guid
 * Id. ValidateAsync runs UpdateTrainingRequestValidator through LazyValidator and stores the
 * outcome in ValidationResult. Only Title is checked.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared.Enums;
using elralin.Shared;
using elralin.Shared.Enums.Training;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.AdminRequests.TrainingRequests;

public class UpdateTrainingRequest : BaseRequestWithValidation
{
    public Guid Id{ get; set; }
    /// <summary>
    /// Non-nullable reference properties with no initializer, such as Title, Duration and
    /// AttestationText, start null until they are bound.
    /// </summary>
    public string Title {  get; set; }
    public string Description { get; set; } = default!;
    public TrainingTypeSimpleAdvncEnum TrainingType {  get; set; }  
    public string Duration { get; set; }
    public IFormFile CoverImage { get; set; }
    /// <summary>
    /// When omitted, the download flags default to true and the copy, watermark, read-aloud and
    /// draft flags default to false.
    /// </summary>
    public bool IsTrainingDownloadEnabled { get; set; } = true;
    public bool IsCertificateAttestationDownloadEnabled { get; set; } = true;
    public bool? HasCertificate { get; set; }
    public bool? HasAttestation { get; set; }
    public string AttestationText { get; set; }
    public Guid? CertificateId { get; set; }
    public Guid? TrainingCertificateId { get; set; }
    public bool IsDraft { get; set; } = false;
    public DateTime? ScheduledAt { get; set; }
    public bool CanCopy { get; set; } = false;
    public bool HasWatermark { get; set; } = false;
    public bool CanReadAloud { get; set; } = false;
    public UpdateContentAttachmentRequest MainAttachment { get; set; }
    public ICollection<Guid> CategoryIds { get; set; }
    public ICollection<UpdateTrainingModuleRequest> Modules { get; set; }
    public string? Version { get; set; }
    public TrainingRevisionType RevisionType { get; set; }
    public string? RevisionSummary { get; set; }
    /// <summary>
    /// Boolean is the same type as bool, so this defaults to false.
    /// </summary>
    public Boolean RequiresReAssessment { get; set; }
    public TrainingStatusEnum Staus { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<UpdateTrainingRequestValidator>(this);
    }
}


public class UpdateTrainingModuleRequest
{
    /// <summary>
    /// The Id is a string rather than a Guid, so any text, or null, binds here without a Guid
    /// parse.
    /// </summary>
    public string? Id { get; set; }
    public string? Title { get; set; }
    public int Index { get; set; }
    public string? MainContent { get; set; }
    public bool CanCopy { get; set; }
    public bool CanReadAloud { get; set; }
    public bool HasWatermark { get; set; }
    public ICollection<UpdateContentAttachmentRequest> Attachments { get; set; }
    public ICollection<UpdateModuleEmbedLinks> EmbedLinks { get; set; }
    public UpdateModuleAssessment Assessment { get; set; }
}

/// <summary>
/// Shaped like UpdateTrainingModuleRequest, but it adds a MainAttachment and lacks the text content
/// and the copy, read-aloud and watermark flags.
/// </summary>
public class UpdateTrainingContentRequest
{
    public string? Id { get; set; }
    public string? Title { get; set; }
    public int Index { get; set; }
    public UpdateContentAttachmentRequest MainAttachment { get; set; }
    public ICollection<UpdateContentAttachmentRequest> Attachments { get; set; }
    public ICollection<UpdateModuleEmbedLinks> EmbedLinks { get; set; }
    public UpdateModuleAssessment Assessment { get; set; }
}

public class UpdateModuleEmbedLinks
{
    public string? Id { get; set; }
    /// <summary>
    /// Link and Title start as empty strings, so an omitted value is not null unless it is sent as
    /// null.
    /// </summary>
    public string Link { get; set; } = "";
    public string? Title { get; set; } = "";
}

public class UpdateModuleAssessment
{
    /// <summary>
    /// A Guid Id, unlike the string Ids of the other nested update types, so an omitted value binds
    /// as Guid.Empty.
    /// </summary>
    public Guid Id { get; set; }
    public string? Title { get; set; }
    public ICollection<UpdateAssessmentQuestionRequest>? Questions { get; set; }
    public bool? IsRetakeEnabled { get; set; }
    public string? RetakeDelay { get; set; }
    public int? MaxAttemptCount { get; set; }
    public double? PassingPercentage { get; set; }
    public int? TotalScore { get; set; }
    public Boolean IsShuffle { get; set; } = false;

}

public class UpdateContentAttachmentRequest
{
    public string? Id { get; set; }
    /// <summary>
    /// Every file field here is nullable, unlike in UploadAttachmentRequest, so an attachment can
    /// bind with only its Id and flags.
    /// </summary>
    public string? ContentFileBase64 { get; set; }
    public string? ContentFileName { get; set; }
    public string? Size { get; set; }
    public string? ExtensionType { get; set; }
    public bool CanPrint { get; set; } = false;
    public bool CanDownload { get; set; } = false;
}

public class UpdateAssessmentQuestionRequest
{
    public string? Id { get; set; }
    public string? Title { get; set; }
    public ICollection<string>? AcceptedAnswerLabels { get; set; }
    /// <summary>
    /// Score, Index and QuestionType are nullable, so an omitted value stays null instead of
    /// becoming 0 or the first enum member.
    /// </summary>
    public int? Score { get; set; }
    public int? Index { get; set; }
    public QuestionTypeEnum? QuestionType { get; set; }
    public ICollection<UpdateAssessmentQuestionAnswerRequest>? Answers { get; set; }
}
public class UpdateAssessmentQuestionAnswerRequest
{
    public string? Id { get; set; }
    public string? Title { get; set; }
    /// <summary>
    /// Index stays a plain int, so an omitted answer index binds as 0.
    /// </summary>
    public int Index { get; set; }
    public string? Label { get; set; }
}


public class UpdateTrainingRequestValidator : AbstractValidator<UpdateTrainingRequest>
{
    public UpdateTrainingRequestValidator()
    {
        // Same check as on create: a null, "" or whitespace Title fails with the message "title is
        // required."
        RuleFor(x => x.Title)
            .NotEmpty()
                .WithMessage("{PropertyName} is required.")
                    .WithName("title");

    }
}
