/*
 * Wraps one Guid id and checks it with a FluentValidation rule set, storing the outcome in
 * ValidationResult rather than throwing.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests
{
    public class GetByIdRequest(Guid id) : BaseRequestWithValidation
    {
        /// <summary>
        /// A string that does not parse as a Guid, null included, becomes Guid.Empty, which the
        /// NotEmpty rule then rejects.
        /// </summary>
        public GetByIdRequest(string id) : this(Guid.TryParse(id, out var gId) ? gId : Guid.Empty) { }

        public Guid Id { get; } = id;

        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<GetByIdRequestValidator>(this);
        }
    }

    public class GetByIdRequestValidator : AbstractValidator<GetByIdRequest>
    {
        public GetByIdRequestValidator()
        {
            RuleFor(req => req.Id)
                .NotNull()
                .NotEmpty();
        }
    }
}
