/*
 * Carries a training in full for admin screens: settings, permission flags, category ids and
 * objects, schedule, cover image, main attachment and modules. Each module has attachments, embed
 * links and an assessment. ViewAllDetailsModuleContentResponse is a separate shape for one
 * module's content, combining assessment settings, questions and attachment text with an ObjType
 * tag. Questions and answers here use Guid ids, unlike the string ids in the question types of
 * TrainingDetailResponse.
 */
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;

namespace elralin.Application.Responses.AdminResponses.TrainingResponses;

public class TrainingFullDetailResponse
{
    public Guid Id { get; set; }

    public string Title { get; set; } = null!;
    /// <summary>
    /// Description is declared nullable yet initialised with null!, so it starts as null either
    /// way.
    /// </summary>
    public string? Description { get; set; } = null!;

    public TrainingTypeSimpleAdvncEnum TrainingType { get; set; }

    public string Duration { get; set; } = null!;
    /// <summary>
    /// Version defaults to "v1.0" when the builder leaves it unset, while every other string
    /// property in this class starts as null.
    /// </summary>
    public string Version { get; set; } = "v1.0";

    public bool? HasCertificate { get; set; }

    public bool? HasAttestation { get; set; }

    public string? AttestationText { get; set; }

    /// <summary>
    /// CertificateId is optional and sits beside HasCertificate, and nothing here makes the two
    /// agree.
    /// </summary>
    public Guid? CertificateId { get; set; }

    public bool CanCopy { get; set; }

    public bool HasWatermark { get; set; }

    public bool CanReadAloud { get; set; }

    public bool IsTrainingDownloadEnabled { get; set; }

    public bool IsCertificateAttestationDownloadEnabled { get; set; }

    public TrainingInitiatedTypeEnum InitiatedType { get; set; }

    public TrainingCategoryEnum Category { get; set; }

    public TrainingAssigneeTypeEnum AssigneeType { get; set; }

    public string CreatedAt { get; set; } = null!;

    public string CreatedAtDate { get; set; } = null!;

    public string CreatedAtTime { get; set; } = null!;

    public string? CoverImage { get; set; } = null!;
    public TrainingStatusEnum Status { get; set; }

    /// <summary>
    /// ScheduledAt is a string, so its format depends on whoever fills it.
    /// </summary>
    public string? ScheduledAt { get; set; } = null!;

    /// <summary>
    /// MainAttachment has no initializer, so it is null until it is set.
    /// </summary>
    public TrainingDetailAttachmentResponse MainAttachment { get; set; }

    public ICollection<Guid> CategoryIds { get; set; } = null!;
    public ICollection<GetCategoryResponse> Categories { get; set; } = null!;
    public ICollection<ViewFullTrainingDetailModuleListResponse> Modules { get; set; } = null!;

}

public class ViewFullTrainingDetailModuleListResponse
{
    public Guid Id { get; set; }

    public string Title { get; set; } = null!;

    public string? MainContent { get; set; }

    public int Index { get; set; }

    public bool CanCopy { get; set; }

    public bool CanReadAloud { get; set; }

    public bool HasWatermark { get; set; }

    public ICollection<TrainingDetailAttachmentResponse> Attachments { get; set; } = null!;

    public ICollection<DetailResponseModuleEmbedLinks> EmbedLinks { get; set; } = null!;

    public TrainingDetailModuleAssessment Assessment { get; set; } = null!;
}


public class ViewAllDetailsModuleContentResponse
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public bool? IsRetakeEnabled { get; set; }
    public int? MaxAttemptCount { get; set; }
    public double? PassingPercentage { get; set; }
    public int? TotalScore { get; set; }
    public string? Description { get; set; }
    public int Index { get; set; }
    public ICollection<TrainingModuleAssessmentQuestionsResponse> Questions { get; set; } = null!;
    /// <summary>
    /// ObjType defaults to "others" unless the builder sets another tag.
    /// </summary>
    public string ObjType { get; set; } = "others";
    public ICollection<ViewAllDetailsContentAttachmentList> Attachments { get; set; } = null!;
}

public class ViewAllDetailsContentAttachmentList
{
    public Guid Id { get; set; }
    public string ContentLabel { get; set; } = null!;
    /// <summary>
    /// ContentFileBase64, ContentText and Preview are all annotated as required, but each starts as
    /// null.
    /// </summary>
    public string ContentFileBase64 { get; set; } = null!;
    public string ContentText { get; set; } = null!;
    public string Preview { get; set; } = null!;
}

public class TrainingModuleAssessmentQuestionsResponse
{
    public Guid Id { get; set; }

    public string Title { get; set; }

    //Defines all correct answers (accepted answers)
    //the model is same if its a radio button, as it will only store single label
    public ICollection<string> AcceptedAnswerLabels { get; set; } = null!;

    /// <summary>
    /// Score is an int per question, and nothing here sums it into TotalScore.
    /// </summary>
    public int Score { get; set; }

    public int Index { get; set; }

    public QuestionTypeEnum QuestionType { get; set; }

    public ICollection<TrainingModuleAssessmentQuestionAnswerResponse> Answers { get; set; } = null!;
}

public class TrainingModuleAssessmentQuestionAnswerResponse
{
    public Guid Id { get; set; }

    public string Title { get; set; }

    /// <summary>
    /// Each answer carries its own Index beside the question's Index, and this type does not sort
    /// the list by it.
    /// </summary>
    public int Index { get; set; }

    public string Label { get; set; } = null!;
}
