/*
 * Describes a new training as posted by an admin: its settings, a cover image upload, category ids
 * and an ordered list of modules. Each module holds text content, base64 attachments, embed links
 * and an optional assessment of questions and answers. Separate types in the file describe
 * reminder settings. ValidateAsync runs CreateTrainingRequestValidator through LazyValidator and
 * stores the outcome in ValidationResult. The validator checks only Title, so the nested modules
 * pass as they are sent.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;
using elralin.Shared.Messages;
using System.Text.Json;


namespace elralin.Application.Requests.AdminRequests.TrainingRequests;

public class CreateTrainingRequest : BaseRequestWithValidation
{
    public string Title { get; set; } = default!;
    public TrainingCategoryEnum Category { get; set; }
    public TrainingTypeSimpleAdvncEnum TrainingType { get; set; }
    public string? Description { get; set; } = default!;
    public string? Duration { get; set; }
    /// <summary>
    /// Declared non-nullable but starts null through default!, so it stays null unless a file is
    /// bound.
    /// </summary>
    public IFormFile CoverImage { get; set; } = default!;
    /// <summary>
    /// The download flags default to true when the request omits them, while the copy, watermark,
    /// read-aloud, draft and shuffle flags below default to false.
    /// </summary>
    public bool IsTrainingDownloadEnabled { get; set; } = true;
    public bool IsCertificateAttestationDownloadEnabled { get; set; } = true;
    public bool? HasCertificate { get; set; }
    public bool? HasAttestation { get; set; }
    public string AttestationText { get; set; } = default!;
    public Guid? CertificateId { get; set; }
    public Guid? TrainingCertificateId { get; set; }
    public bool CanCopy { get; set; } = false;
    public bool HasWatermark { get; set; } = false;
    public bool CanReadAloud { get; set; } = false;
    public bool IsDraft { get; set; } = false;
    public bool IsShuffle { get; set; } = false; 
    /// <summary>
    /// Nullable, so a missing value stays null rather than becoming DateTime.MinValue.
    /// </summary>
    public DateTime? ScheduledAt { get; set; }
    public ICollection<Guid>? CategoryIds { get; set; }
    public ICollection<CreateTrainingModuleRequest> Modules { get; set; }
    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<CreateTrainingRequestValidator>(this);
    }
}

public class TrainingReminderSettingsRequest
{

    public int Index { get; set; }
    public ReminderTimeEnum ReminderType { get; set; }
}


public class CreateTrainingModuleRequest
{
    /// <summary>
    /// A plain int, so it binds as 0 when omitted.
    /// </summary>
    public int Index { get; set; }
    public string Title { get; set; } = default!;
    public string? MainContent { get; set; }
    public bool CanCopy { get; set; }
    public bool CanReadAloud { get; set; }
    public bool HasWatermark { get; set; }
    public ICollection<ContentAttachmentRequest>? Attachments { get; set; }
    public ICollection<ModuleEmbedLinks>? EmbedLinks { get; set; }
    public ModuleAssessment? Assessment { get; set; }
}

public class ModuleAssessment
{
    public string? Title { get; set; }
    public ICollection<AssessmentQuestionRequest> Questions { get; set; }
    /// <summary>
    /// All the retake and scoring settings are nullable, so an omitted value stays null and can be
    /// told apart from false or 0.
    /// </summary>
    public bool? IsRetakeEnabled { get; set; }
    public string? RetakeDelay { get; set; }
    public int? MaxAttemptCount { get; set; }
    public double? PassingPercentage { get; set; }
    public int? TotalScore { get; set; }
    public Boolean IsShuffle { get; set; } = false;
}

public class ModuleEmbedLinks
{
    public string? Link { get; set; }
    public string? Title { get; set; }
}

public class ContentAttachmentRequest
{
    /// <summary>
    /// The file arrives as a base64 string inside the request body rather than as an IFormFile, and
    /// Size is text rather than a number.
    /// </summary>
    public string ContentFileBase64 { get; set; } = default!;
    public string ContentFileName { get; set; } = default!;
    public string Size { get; set; } = default!;
    public string ExtensionType { get; set; } = default!;
    public bool CanPrint { get; set; } = false;
    public bool CanDownload { get; set; } = false;
}

public class AssessmentQuestionRequest
{
    public string Title { get; set; } = default!;
    public ICollection<string>? AcceptedAnswerLabels { get; set; }
    public int Score { get; set; }
    public int Index { get; set; }
    public QuestionTypeEnum QuestionType { get; set; }
    public ICollection<AssessmentQuestionAnswerRequest> Answers { get; set; }
}

public class AssessmentQuestionAnswerRequest
{
    public string Title { get; set; } = default!;
    public string Label { get; set; } = default!;
    public int Index { get; set; }
}

public class CreateTrainingRequestValidator : AbstractValidator<CreateTrainingRequest>
{
    public CreateTrainingRequestValidator()
    {
        // Title must be non-null and non-blank, so null, "" or whitespace fails with the message
        // "title is required."
        RuleFor(x => x.Title)
            .NotEmpty()
                .WithMessage("{PropertyName} is required.")
                    .WithName("title");

    }
}


/// <summary>
/// Groups a recurrence pattern, a notification method and a description with an ordered list of
/// reminder times.
/// </summary>
public class CreateUpdateTrainingReminderSettingRequest
{
    public ReminderRecurrenceTypeEnum ReminderRecurrencePattern { get; set; }
    public ReminderNotificationTypeEnum ReminderNotificationMethod { get; set; }
    public string? ReminderDescription { get; set; }
    public ICollection<TrainingReminderSettingsRequest> ReminderSettings { get; set; }
}
