/*
 * Describes one training for the admin detail view: metadata, status, counts, certificate and
 * attestation options, content permission flags, watermark settings, categories and modules. Each
 * TrainingDetailModulesResponse holds its main content, attachments and embed links, plus one
 * TrainingDetailModuleAssessment whose questions hold answers with labels and indexes. CanCopy,
 * HasWatermark and CanReadAloud appear on the training and again on each module, and CanPrint and
 * CanDownload appear on the training and on each attachment; nothing here combines the two levels.
 * The classes hold only properties, and their values are filled elsewhere.
 */
using elralin.Application.Responses.UserResponses.UserTrainings;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;

namespace elralin.Application.Responses.AdminResponses.TrainingResponses;

public class TrainingDetailResponse
{
    public Guid Id { get; set; }

    public string Version { get; set; }

    public string Title { get; set; }

    public string? Description { get; set; }

    public TrainingTypeSimpleAdvncEnum TrainingType { get; set; }

    public TrainingInitiatedTypeEnum InitiatedType { get; set; }

    public string CreatedAt { get; set; } = null!;

    public string CreatedAtDate { get; set; } = null!;

    public string CreatedAtTime { get; set; } = null!;

    public TrainingStatusEnum Status { get; set; }

    public bool IsDeleted { get; set; }

    /// <summary>
    /// The three totals are plain ints set by the caller and are not derived from Modules or any
    /// other list here.
    /// </summary>
    public int TotalModulesCount { get; set; }

    public int TotalAssigneeCount { get; set; }

    public int TotalAssessmentCount { get; set; }

    public string CreatedByName { get; set; } = null!;
    public string Duration { get; set; } = null!;
    /// <summary>
    /// HasCertificate and HasAttestation are nullable, so null can be sent apart from false.
    /// </summary>
    public bool? HasCertificate { get; set; }

    public bool? HasAttestation { get; set; }

    public string? AttestationText { get; set; }

    public bool CanCopy { get; set; }

    public bool HasWatermark { get; set; }

    public bool CanReadAloud { get; set; }

    public bool IsTrainingDownloadEnabled { get; set; }

    public bool IsCertificateAttestationDownloadEnabled { get; set; }
    public bool CanDownload { get; set; }
    public bool CanPrint { get; set; }
    //NavigationProperties
    public WaterMarkSettingResponse WaterMarkSetting { get; set; } = null!;
    public ICollection<GetCategoryResponse> Categories { get; set; } = null!;

    public ICollection<TrainingDetailModulesResponse> Modules { get; set; } = null!;

}

public class TrainingDetailModulesResponse
{
    public Guid Id { get; set; }

    public int Index { get; set; }

    public string Title { get; set; }

    public string? MainContent { get; set; }

    public bool CanCopy { get; set; }

    public bool CanReadAloud { get; set; }

    public bool HasWatermark { get; set; }

    /// <summary>
    /// ContentFileCount is nullable, so a module may report no count at all.
    /// </summary>
    public int? ContentFileCount { get; set; }
    //navigationProperties
    public ICollection<TrainingDetailAttachmentResponse> Attachments { get; set; } = null!;

    public ICollection<DetailResponseModuleEmbedLinks> EmbedLinks { get; set; } = null!;

    public TrainingDetailModuleAssessment Assessment { get; set; } = null!;
}
public class TrainingDetailModuleAssessment
{
    /// <summary>
    /// Id and the scoring settings are all nullable and can be null together, but IsShuffle is a
    /// plain bool that defaults to false.
    /// </summary>
    public string? Id { get; set; }
    public string? Title { get; set; }
    public ICollection<TrainingDetailAssessmentQuestionResponse> Questions { get; set; } = null!;
    public bool? IsRetakeEnabled { get; set; }
    public int? MaxAttemptCount { get; set; }
    public double? PassingPercentage { get; set; }
    public int? TotalScore { get; set; }
    public bool IsShuffle { get; set; }
}

public class TrainingDetailAssessmentQuestionResponse
{
    /// <summary>
    /// Ids here are strings, while TrainingModuleAssessmentQuestionsResponse uses Guids.
    /// </summary>
    public string Id { get; set; }
    public string Title { get; set; } 
    /// <summary>
    /// Holds the accepted labels as a collection, unlike the single string in
    /// KnowledgeAssessmentFullDetailQuestionList.
    /// </summary>
    public ICollection<string> AcceptedAnswerLabels { get; set; } = null!;
    public int Score { get; set; }
    public int Index { get; set; }
    public QuestionTypeEnum QuestionType { get; set; }
    public ICollection<TrainingDetailAssessmentQuestionAnswerResponse> Answers { get; set; } = null!;
}
public class TrainingDetailAssessmentQuestionAnswerResponse
{
    public string Id { get; set; } 
    public string Title { get; set; } 
    public string Label { get; set; } = null!;
    public int Index { get; set; }
}
public class DetailResponseModuleEmbedLinks
{
    public string Id { get; set; }
    public string Link { get; set; } 
    public string Title { get; set; } 
}

public class TrainingDetailAttachmentResponse
{
    public Guid Id { get; set; }
    public string ContentFileName { get; set; } = null!;

    /// <summary>
    /// Size is a string, not a numeric byte count.
    /// </summary>
    public string Size { get; set; } = null!;

    public string ExtensionType { get; set; } = null!;

    public string FileUrl { get; set; } = null!;

    public bool IsMainContentAttachment { get; set; }

    public bool CanPrint { get; set; }

    public bool CanDownload { get; set; }
}
