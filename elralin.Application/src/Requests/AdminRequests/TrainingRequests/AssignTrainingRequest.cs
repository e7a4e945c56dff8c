/*
 * Carries a training id and optional user, team, department and location ids that name who
 * receives the training. ValidateAsync runs AssignTrainingRequestValidator through LazyValidator
 * and stores the outcome in ValidationResult. The validator checks only TrainingId.
 */
using FluentValidation;
using elralin.Shared.Messages;
using elralin.Shared;


namespace elralin.Application.Requests.AdminRequests.TrainingRequests
{
    public class AssignTrainingRequest : BaseRequestWithValidation
    {
        public Guid TrainingId { get; set; }
        public ICollection<Guid>? UserIds { get; set; }
        public ICollection<Guid>? TeamIds { get; set; }
        public ICollection<Guid>? DepartmentIds { get; set; }
        public ICollection<Guid>? LocationIds { get; set; }

        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<AssignTrainingRequestValidator>(this);
        }

    }
    public class AssignTrainingRequestValidator : AbstractValidator<AssignTrainingRequest>
    {
        public AssignTrainingRequestValidator()
        {
            // An unset TrainingId (Guid.Empty) fails with the message "training id is required."
            RuleFor(x => x.TrainingId)
                .NotEmpty()
                    .WithMessage("{PropertyName} is required.")
                        .WithName("training id");

        }


    }
}
