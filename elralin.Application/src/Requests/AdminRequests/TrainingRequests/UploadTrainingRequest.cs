/*
 * Describes a training uploaded by an admin: its settings, an optional cover image, an optional
 * base64 main attachment, category ids and an optional module list. Each module holds attachments,
 * embed links and an optional assessment. ValidateAsync runs UploadTrainingRequestValidator
 * through LazyValidator and stores the outcome in ValidationResult. The validator checks only
 * Title, even though Title is declared nullable here.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.AdminRequests.TrainingRequests;

public class UploadTrainingRequest : BaseRequestWithValidation
{
    public string? Title { get; set; }
    /// <summary>
    /// default! on an enum is just its zero value, the same as leaving it unset, and on Duration
    /// below it leaves the value null.
    /// </summary>
    public TrainingCategoryEnum Category { get; set; } = default!;
    public string? Description { get; set; }
    public string? Duration { get; set; } = default!;
    public TrainingTypeSimpleAdvncEnum TrainingType { get; set; }
    public IFormFile? CoverImage { get; set; }
    /// <summary>
    /// The download flags default to true, and the copy, watermark, read-aloud and draft flags
    /// default to false.
    /// </summary>
    public bool IsTrainingDownloadEnabled { get; set; } = true;
    public bool IsCertificateAttestationDownloadEnabled { get; set; } = true;
    public bool? HasCertificate { get; set; }
    public bool? HasAttestation { get; set; }
    public string? AttestationText { get; set; } = default!;
    public bool CanCopy { get; set; } = false;
    public bool HasWatermark { get; set; } = false;
    public bool CanReadAloud { get; set; } = false;
    public Guid? CertificateId { get; set; }
    public Guid? TrainingCertificateId { get; set; }
    public UploadAttachmentRequest? MainAttachment { get; set; }
    public ICollection<UploadTrainingModuleRequest>? Modules { get; set; }
    public bool IsDraft { get; set; } = false;
    public DateTime? ScheduledAt { get; set; }
    public ICollection<Guid>? CategoryIds { get; set; }
    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<UploadTrainingRequestValidator>(this);
    }
}

public class UploadTrainingModuleRequest
{
    public int Index { get; set; }
    public string Title { get; set; }
    public string? MainContent { get; set; }
    public bool CanCopy { get; set; }
    public bool CanReadAloud { get; set; }
    public bool HasWatermark { get; set; }
    /// <summary>
    /// Not nullable, but with no initializer it is null when the request omits attachments.
    /// </summary>
    public ICollection<UploadAttachmentRequest> Attachments { get; set; }
    public ICollection<UploadModuleEmbedLinks>? EmbedLinks { get; set; }
    public UploadModuleAssessment? Assessment { get; set; }


}

public class UploadTrainingRequestValidator : AbstractValidator<UploadTrainingRequest>
{
    public UploadTrainingRequestValidator()
    {
        // A null, "" or whitespace Title fails with the message "title is required.", so the
        // nullable Title still has to be sent.
        RuleFor(x => x.Title)
            .NotEmpty()
                .WithMessage("{PropertyName} is required.")
                    .WithName("title");

    }
}

public class UploadAttachmentRequest
{
    /// <summary>
    /// Same shape as ContentAttachmentRequest: the file travels as base64 text with its name, size
    /// text and extension, and CanPrint and CanDownload default to false.
    /// </summary>
    public string ContentFileBase64 { get; set; } = default!;
    public string ContentFileName { get; set; } = default!;
    public string Size { get; set; } = default!;
    public string ExtensionType { get; set; } = default!;
    public bool CanPrint { get; set; } = false;
    public bool CanDownload { get; set; } = false;
}


public class UploadModuleAssessment
{
    /// <summary>
    /// Unlike ModuleAssessment, this carries a Guid Id, which binds as Guid.Empty when omitted.
    /// </summary>
    public Guid Id { get; set; }
    public string Title { get; set; }
    public ICollection<UploadAssessmentQuestionRequest> Questions { get; set; }
    public bool? IsRetakeEnabled { get; set; }
    public string? RetakeDelay { get; set; }
    public int? MaxAttemptCount { get; set; }
    public double? PassingPercentage { get; set; }
    public int? TotalScore { get; set; }
    public Boolean IsShuffle { get; set; } = false;
}

public class UploadModuleEmbedLinks
{
    public string? Link { get; set; }
    public string? Title { get; set; }
}

public class UploadAssessmentQuestionRequest
{
    public string Title { get; set; } = default!;
    public ICollection<string>? AcceptedAnswerLabels { get; set; }
    public int Score { get; set; }
    public int Index { get; set; }
    public QuestionTypeEnum QuestionType { get; set; }
    public ICollection<UploadAssessmentQuestionAnswerRequest> Answers { get; set; }
}

public class UploadAssessmentQuestionAnswerRequest
{
    public string Title { get; set; } = default!;
    /// <summary>
    /// Label is nullable here, unlike AssessmentQuestionAnswerRequest.Label on create.
    /// </summary>
    public string? Label { get; set; }
    public int Index { get; set; }
}
