/*
 * Carries the fields for creating an inventory entry; ValidateAsync stores the validator's outcome
 * in ValidationResult, and only Name and Email have rules.
 */
using FluentValidation;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance
{

    public class CreateInventoryRequest : BaseRequestWithValidation
    {
        public int? InventoryId { get; set; }
        public string Name { get; set; } = string.Empty;  // Initialized to avoid CS8618
        /// <summary>
        /// Free text here, unlike the EstimatedRecordsEnum used by the asset requests.
        /// </summary>
        public string? EstimatedRecords { get; set; }
        /// <summary>
        /// Nullable and never checked, so no location is required.
        /// </summary>
        public ICollection<Guid>? InventoryLocationIds { get; set; }
        public InventoryTypes InventoryType { get; set; }
        public string? DataStored { get; set; }
        /// <summary>
        /// Non-nullable and unchecked, so an omitted value becomes the enum default.
        /// </summary>
        public RiskLevel RiskLevel { get; set; }
        public string? Email { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }

        public override async Task ValidateAsync()
        {
            var validator = new CreateInventoryRequestValidator();
            var val = await validator.ValidateAsync(this);
            ValidationResult = val;
        }
    }

    public class CreateInventoryRequestValidator : AbstractValidator<CreateInventoryRequest>
    {
        public CreateInventoryRequestValidator()
        {
            RuleFor(x => x.Name).NotEmpty().WithMessage("{PropertyName} is required.").WithName("name");
            // IsNullOrWhiteSpace skips null, empty and whitespace-only emails; any other text must
            // pass the loose AspNetCoreCompatible format check.
            RuleFor(x => x.Email).EmailAddress(FluentValidation.Validators.EmailValidationMode.AspNetCoreCompatible)
                .When(x => !string.IsNullOrWhiteSpace(x.Email)).WithMessage("Invalid email format.");
        }
    }
}
