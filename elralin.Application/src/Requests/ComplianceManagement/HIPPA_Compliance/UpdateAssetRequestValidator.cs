/*
 * Validates asset updates with FluentValidation. Id and AssetName are always checked, and further
 * rules switch on AssetType. Hardware assets need locations and a hardware type, and any
 * responsible email given must be well formed. Software assets need system type, hosting
 * environment, ownership type and record-exposure values. Any other AssetType gets only the two
 * common rules.
 */
using FluentValidation;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;

public class UpdateAssetRequestValidator:AbstractValidator<UpdateAssetRequest>
{
    public UpdateAssetRequestValidator()
    {
        RuleFor(x => x.Id).NotEmpty()
            .WithMessage("Asset Id is required.");
        RuleFor(x => x.AssetName)
            .NotEmpty().WithMessage("{PropertyName} is required.")
            .WithName("Asset Name");
        // Rules inside When run only when the condition holds, so for a software asset LocationIds
        // and HardwareType may be empty.
        When(x => x.AssetType == InventoryTypes.HardwareInventory, () =>
        {
            RuleFor(x => x.LocationIds)
                .NotEmpty().WithMessage("At least one location is required for hardware assets.");
            RuleFor(x => x.HardwareType)
                .NotNull().WithMessage("Hardware Type is required for hardware assets.");
            // The inner When skips the format check for null or empty text; a whitespace-only
            // value is still checked and fails.
            RuleFor(x => x.ResponsibleUserEmail)
                .EmailAddress(FluentValidation.Validators.EmailValidationMode.AspNetCoreCompatible)
                .When(x => !string.IsNullOrEmpty(x.ResponsibleUserEmail))
                .WithMessage("Invalid email format.")
                .WithName("Responsible User Email");
        });
        When(x => x.AssetType == InventoryTypes.SoftwareInventory, () =>
        {
            RuleFor(x => x.SoftwareSystemType)
                .NotNull()
                .WithMessage("Software System Type is required for software assets.");
            RuleFor(x => x.HostingEnvironment)
                .NotNull()
                .WithMessage("Hosting Environment is required for software assets.");
            RuleFor(x => x.SystemOwnershipType)
                .NotNull()
                .WithMessage("System Ownership Type is required for software assets.");
            RuleFor(x => x.EstimatedRecords)
                .NotNull()
                .WithMessage("Potential Record Exposure is required for software assets.");
        });
        // For hardware, EstimatedRecords is required only when LocalDataStorage is Yes; for
        // software, the block above always requires it.
        When(x => x.AssetType == InventoryTypes.HardwareInventory, () =>
        {
            RuleFor(x => x.EstimatedRecords)
                .NotNull().When(x => x.LocalDataStorage == LocalDataStorageEnum.Yes)
                .WithMessage("Potential Record Exposure is required when Local Data Storage is 'Yes' for hardware assets.");
        });
    }
}
