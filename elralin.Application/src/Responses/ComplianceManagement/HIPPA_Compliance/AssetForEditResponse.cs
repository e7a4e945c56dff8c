/*
 * Carries an asset's stored values in the typed form an edit screen needs: the asset type and
 * every classification are enums, and locations are only ids rather than AssetLocationResponse
 * objects. The security-control flags and the attachment list mirror AssetDetailResponse and reuse
 * its AssetAttachmentResponse type.
 */
using elralin.Shared.Enums.ComplianceManagement;
using System;
using System.Collections.Generic;

namespace elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance
{
    public class AssetForEditResponse
    {
        public Guid Id { get; set; }
        public int? InventoryId { get; set; }
        /// <summary>
        /// AssetType is the InventoryTypes enum, where the detail and list forms hold a string.
        /// </summary>
        public InventoryTypes AssetType { get; set; }
        public string AssetName { get; set; } = string.Empty;
        /// <summary>
        /// LocationIds starts as an empty list, so an asset with no locations yields an empty list
        /// rather than null.
        /// </summary>
        public List<Guid> LocationIds { get; set; } = new();

        /// <summary>
        /// Nullable enums here can be left unset. DataSensitivity, LocalDataStorage,
        /// OperationalImpact and RiskLevel are not nullable, so they always hold an enum value,
        /// which is the enum's default when never assigned.
        /// </summary>
        public HardwareTypeEnum? HardwareType { get; set; }
        public string? HardwareTypeOtherText { get; set; }
        public SoftwareSystemTypeEnum? SoftwareSystemType { get; set; }
        public string? SoftwareSystemTypeOtherText { get; set; }
        public HostingEnvironmentEnum? HostingEnvironment { get; set; }
        public string? VendorSystemOwnerName { get; set; }
        public string? VendorSystemOwnerCompany { get; set; }
        public SystemOwnershipTypeEnum? SystemOwnershipType { get; set; }
        public HipaaAgreementStatusEnum? HipaaAgreementStatus { get; set; }
        public HipaaAgreementTypeEnum? HipaaAgreementType { get; set; }
        public string? ResponsibleUserName { get; set; }
        public string? ResponsibleUserEmail { get; set; }
        public DataSensitivityEnum DataSensitivity { get; set; }
        public LocalDataStorageEnum LocalDataStorage { get; set; }
        public EstimatedRecordsEnum? EstimatedRecords { get; set; }
        public string? DataStoredDescription { get; set; }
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
        public RiskLevel RiskLevel { get; set; }
        public string? Notes { get; set; }
        /// <summary>
        /// Attachments has no initializer, so it is null until a caller assigns it.
        /// </summary>
        public List<AssetAttachmentResponse> Attachments { get; set; }
    }
}
