/*
 * Saves answers for an assessment instance, with an IsCompleted flag and the category last being
 * answered. Each answer pairs a question with an answer value, notes and uploaded files.
 * ValidateAsync checks only the instance ID and that answers exist.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using elralin.Shared;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.ComplianceAssessment;

public class SubmitComplianceAssessmentRequest : BaseRequestWithValidation
{
    public Guid InstanceId { get; set; }
    /// <summary>
    /// The individual answers are not validated, so an entry with an empty QuestionId passes.
    /// </summary>
    public ICollection<AssessmentAnswerDto> Answers { get; set; }
    public bool IsCompleted { get; set; }

    /// <summary>
    /// The last compliance category the user was actively answering before this save.
    /// </summary>
    public ComplianceAssessmentCategory? LastAnsweredCategory { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<SubmitComplianceAssessmentRequestValidator>(this);
    }
}

public class AssessmentAnswerDto
{
    public Guid QuestionId { get; set; }
    public ComplianceAssessmentAnswerType Answer { get; set; }

    /// <summary>
    /// With Newtonsoft.Json this property is read and written under the name "answerNotes".
    /// </summary>
    [JsonProperty(PropertyName = "answerNotes")]
    public string Notes { get; set; }
    /// <summary>
    /// IFormFile entries are files uploaded with the request.
    /// </summary>
    public List<IFormFile> SupportingDocuments { get; set; }
}

public class SubmitComplianceAssessmentRequestValidator : AbstractValidator<SubmitComplianceAssessmentRequest>
{
    public SubmitComplianceAssessmentRequestValidator()
    {
        RuleFor(x => x.InstanceId).NotEmpty().WithMessage("Instance ID is required.");
        // Fails when Answers is null or has zero items.
        RuleFor(x => x.Answers).NotEmpty().WithMessage("At least one answer is required.");
    }
}
