/*
 * Holds the input for creating a compliance asset, either hardware or software: name, locations,
 * classification enums, owner contact, data exposure, security-control flags, notes and uploaded
 * files. ValidateAsync builds a CreateAssetRequestValidator and stores its outcome in the
 * inherited ValidationResult. The validator always requires a name, then adds rules by AssetType.
 * Hardware needs a location, a hardware type, a well-formed email when one is given, and an
 * estimated record count when local data storage is Yes. Software needs system type, hosting
 * environment, ownership type and estimated records. Any other AssetType gets only the name check.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance
{
    public class CreateAssetRequest : BaseRequestWithValidation
    {
        public int? InventoryId { get; set; }
        public string AssetName { get; set; } = string.Empty;
        /// <summary>
        /// Starts as an empty list, so an omitted value fails the hardware NotEmpty rule instead of
        /// being null.
        /// </summary>
        public ICollection<Guid> LocationIds { get; set; } = new List<Guid>();

        public InventoryTypes AssetType { get; set; }

        public HardwareTypeEnum? HardwareType { get; set; }
        public string? HardwareTypeOtherText { get; set; }

        public SoftwareSystemTypeEnum? SoftwareSystemType { get; set; }
        public string? SoftwareSystemTypeOtherText { get; set; }

        public HostingEnvironmentEnum? HostingEnvironment { get; set; }
        public string? VendorSystemOwnerName { get; set; }
        public string? VendorSystemOwnerCompany { get; set; }
        public SystemOwnershipTypeEnum? SystemOwnershipType { get; set; }
        public string? ResponsibleUserName { get; set; }
        public string? ResponsibleUserEmail { get; set; }

        /// <summary>
        /// These non-nullable enums take the enum's default when omitted, and no rule rejects that
        /// value.
        /// </summary>
        public DataSensitivityEnum DataSensitivity { get; set; }
        public LocalDataStorageEnum LocalDataStorage { get; set; }
        /// <summary>
        /// Nullable so NotNull can tell an omitted choice apart; it is required for software, and
        /// for hardware only when LocalDataStorage is Yes.
        /// </summary>
        public EstimatedRecordsEnum? EstimatedRecords { get; set; }
        public string? DataStoredDescription { get; set; }

        /// <summary>
        /// These flags default to false when not supplied, and no rule checks them.
        /// </summary>
        public bool IsUniqueUserAccountRequired { get; set; }
        public bool IsLeastPrivilegeEnforced { get; set; }
        public bool IsMultiFactorAuthenticationRequired { get; set; }
        public bool IsFullDiskEncryptionEnabled { get; set; }
        public bool IsAutomaticOSUpdatesEnabled { get; set; }
        public bool IsAntivirusOrEDRRunning { get; set; }
        public bool IsAutomaticScreenLockEnabled { get; set; }
        public bool IsRemoteWipeOrMDMConfigured { get; set; }
        public bool IsRestrictedPhysicalAccessEnabled { get; set; }
        public bool IsRoleBasedAccessLeastPrivilegeEnforced { get; set; }
        public bool IsSessionTimeoutAutomaticLogoutEnforced { get; set; }
        public bool IsAuditLoggingEnabled { get; set; }
        public bool IsAccessGovernedByOrganizationalPolicies { get; set; }
        public OperationalImpactEnum OperationalImpact { get; set; }

        public string? Notes { get; set; }

        public ICollection<IFormFile>? Attachments { get; set; }

        public override async Task ValidateAsync()
        {
            var validator = new CreateAssetRequestValidator();
            ValidationResult = await validator.ValidateAsync(this);
        }
    }

    public class CreateAssetRequestValidator : AbstractValidator<CreateAssetRequest>
    {
        public CreateAssetRequestValidator()
        {
            RuleFor(x => x.AssetName).NotEmpty().WithMessage("{PropertyName} is required.").WithName("Asset Name");


            When(x => x.AssetType == InventoryTypes.HardwareInventory, () =>
            {
                RuleFor(x => x.LocationIds).NotEmpty().WithMessage("At least one location is required for hardware assets.");

                RuleFor(x => x.HardwareType).NotNull().WithMessage("Hardware Type is required for hardware assets.");

                // The inner When skips the check for null or empty text, but a whitespace-only
                // email is still checked and fails; AspNetCoreCompatible mode is a loose format
                // check.
                RuleFor(x => x.ResponsibleUserEmail).EmailAddress(FluentValidation.Validators.EmailValidationMode.AspNetCoreCompatible)
                    .When(x => !string.IsNullOrEmpty(x.ResponsibleUserEmail)).WithMessage("Invalid email format.").WithName("Responsible User Email");

            });

            When(x => x.AssetType == InventoryTypes.SoftwareInventory, () =>
            {
                RuleFor(x => x.SoftwareSystemType).NotNull().WithMessage("Software System Type is required for software assets.");
                RuleFor(x => x.HostingEnvironment).NotNull().WithMessage("Hosting Environment is required for software assets.");
                RuleFor(x => x.SystemOwnershipType).NotNull().WithMessage("System Ownership Type is required for software assets.");
                RuleFor(x => x.EstimatedRecords).NotNull().WithMessage("Potential Record Exposure is required for software assets.");
            });

            When(x => x.AssetType == InventoryTypes.HardwareInventory, () =>
            {

                // For a hardware asset with LocalDataStorage Yes and EstimatedRecords null this
                // fails with the message below; with any other LocalDataStorage value a null count
                // passes.
                RuleFor(x => x.EstimatedRecords)
                    .NotNull()
                    .When(x => x.LocalDataStorage == LocalDataStorageEnum.Yes)
                    .WithMessage("Potential Record Exposure is required when Local Data Storage is 'Yes' for hardware assets.");
            });
        }
    }
}
