/*
 * Describes one asset in full for reading: its identity and locations, hardware or software
 * classification, hosting and vendor ownership, agreement status, the responsible user, the data
 * stored, a set of security-control flags, impact and risk, notes, attachments and audit fields.
 * Classification, sensitivity and risk values are held as strings here, while AssetForEditResponse
 * carries the same fields as enums. AssetAttachmentResponse entries are listed under Attachments.
 */
using elralin.Shared.Enums.ComplianceManagement;
using System;
using System.Collections.Generic;

namespace elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance
{
    public class AssetDetailResponse
    {
        public Guid Id { get; set; }
        /// <summary>
        /// InventoryId is nullable, so an asset can exist without an inventory number.
        /// </summary>
        public int? InventoryId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string AssetType { get; set; } = string.Empty;

        // Multiple locations support
        public List<AssetLocationResponse> Locations { get; set; } = new();

        public string? HardwareType { get; set; }
        public string? HardwareTypeOtherText { get; set; }
        public string? SoftwareSystemType { get; set; }
        public string? SoftwareSystemTypeOtherText { get; set; }
        public string? HostingEnvironment { get; set; }
        public string? VendorSystemOwnerName { get; set; }
        public string? VendorSystemOwnerCompany { get; set; }
        public string? SystemOwnershipType { get; set; }
        public string? HipaaAgreementStatus { get; set; }
        public string? HipaaAgreementType { get; set; }
        public string? ResponsibleUserName { get; set; }
        public string? ResponsibleUserEmail { get; set; }
        public string? EstimatedRecords { get; set; }
        public string? DataStoredDescription { get; set; }
        /// <summary>
        /// DataSensitivity, LocalDataStorage, OperationalImpact and RiskLevel are not nullable and
        /// default to an empty string, unlike the nullable text fields around them.
        /// </summary>
        public string DataSensitivity { get; set; } = string.Empty;
        public string LocalDataStorage { get; set; } = string.Empty;
        /// <summary>
        /// These flags are plain bools, so a value that was never set reads as false rather than
        /// unknown.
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
        public string OperationalImpact { get; set; } = string.Empty;
        public string RiskLevel { get; set; } = string.Empty;
        public string? RiskCalculationDetails { get; set; }
        public string? Notes { get; set; }
        /// <summary>
        /// Attachments is nullable and has no initializer, so it may be null rather than empty;
        /// check it before enumerating.
        /// </summary>
        public List<AssetAttachmentResponse>? Attachments { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        public Guid CreatedById { get; set; }
        public string? CreatedByName { get; set; }
    }

    public class AssetAttachmentResponse
    {
        public Guid Id { get; set; }
        public int Index { get; set; }
        public string FilePath { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; }
    }
}
