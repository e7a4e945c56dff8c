/*
 * Carries an assessment id and a training id to link. ValidateAsync runs
 * LinkKnowledgeAssessmentRequestValidator through LazyValidator and stores the outcome in
 * ValidationResult, so the call must be awaited before that property is read.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;


namespace elralin.Application.Requests.AdminRequests.TrainingRequests;

public class LinkKnowledgeAssessmentRequest : BaseRequestWithValidation
{
    public Guid AssessmentId { get; set; }
    public Guid TrainingId { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<LinkKnowledgeAssessmentRequestValidator>(this);
    }
}

public class LinkKnowledgeAssessmentRequestValidator : AbstractValidator<LinkKnowledgeAssessmentRequest>
{
    public LinkKnowledgeAssessmentRequestValidator()
    {

    }
}
