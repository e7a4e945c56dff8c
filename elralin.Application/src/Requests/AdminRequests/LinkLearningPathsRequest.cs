/*
 * Carries one assessment id and the learning path ids to link it with, each wrapped in
 * LinkLearningPathLearningIds. ValidateAsync runs LinkLearningPathsRequestValidator through
 * LazyValidator and stores the outcome in ValidationResult.
 */
using elralin.Shared;
using elralin.Shared.Messages;
using FluentValidation;

namespace elralin.Application.Requests.AdminRequests
{
    public class LinkLearningPathsRequest : BaseRequestWithValidation
    {
        public Guid AssessmentId { get; set; }
        public ICollection<LinkLearningPathLearningIds> LearningIds { get; set; }

        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<LinkLearningPathsRequestValidator>(this);
        }

    }
    public class LinkLearningPathsRequestValidator : AbstractValidator<LinkLearningPathsRequest>
    {
        public LinkLearningPathsRequestValidator()
        {
            // Only AssessmentId is checked, so a null or empty LearningIds still passes.
            RuleFor(x => x.AssessmentId)
                .NotEmpty()
                    .WithMessage("The {PropertyName} is required.");

        }
    }
    public class LinkLearningPathLearningIds 
    {
        public Guid LearningPathId { get; set; }
    }
}
