/*
 * Carries an assessment id and the trainings to link it with, each wrapped in
 * AssessmentLinkedTrainingIds. ValidateAsync runs LinkWithTrainingRequestValidator through
 * LazyValidator and stores the outcome in ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;


namespace elralin.Application.Requests.AdminRequests;

public class LinkWithTrainingRequest : BaseRequestWithValidation
{
    public Guid AssessmentId { get; set; }
    public ICollection<AssessmentLinkedTrainingIds> Trainings { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<LinkWithTrainingRequestValidator>(this);
    }
}

public class LinkWithTrainingRequestValidator : AbstractValidator<LinkWithTrainingRequest>
{
    public LinkWithTrainingRequestValidator()
    {
  
    }
}
