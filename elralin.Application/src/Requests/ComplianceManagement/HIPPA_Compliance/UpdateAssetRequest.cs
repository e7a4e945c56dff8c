/*
 * Holds the input for updating an existing asset. It repeats the asset fields of
 * CreateAssetRequest, declared separately, and adds the asset Id and ExistingAttachmentIds
 * alongside new uploads. ValidateAsync builds a fresh UpdateAssetRequestValidator on each call and
 * overwrites the inherited ValidationResult with its outcome.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance
{
    public class UpdateAssetRequest : BaseRequestWithValidation
    {
        /// <summary>
        /// A Guid that defaults to Guid.Empty when omitted; nothing in this class checks it.
        /// </summary>
        public Guid Id { get; set; }
        public int? InventoryId { get; set; }
        public string AssetName { get; set; } = string.Empty;
        /// <summary>
        /// Starts as an empty list, so it is not null unless a caller assigns null.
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
        /// These non-nullable enums take their default value when omitted.
        /// </summary>
        public DataSensitivityEnum DataSensitivity { get; set; }
        public LocalDataStorageEnum LocalDataStorage { get; set; }
        /// <summary>
        /// Nullable, so an omitted choice stays null rather than defaulting.
        /// </summary>
        public EstimatedRecordsEnum? EstimatedRecords { get; set; }
        public string? DataStoredDescription { get; set; }

        /// <summary>
        /// Each security-control flag defaults to false when not supplied.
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

        /// <summary>
        /// New files to upload; both this and ExistingAttachmentIds may be null.
        /// </summary>
        public ICollection<IFormFile>? Attachments { get; set; }
        /// <summary>
        /// Ids of attachments already stored for the asset, kept apart from the new files in
        /// Attachments.
        /// </summary>
        public ICollection<Guid>? ExistingAttachmentIds { get; set; }

        public override async Task ValidateAsync()
        {
            var validator = new UpdateAssetRequestValidator();
            ValidationResult = await validator.ValidateAsync(this);
        }
    }
}
