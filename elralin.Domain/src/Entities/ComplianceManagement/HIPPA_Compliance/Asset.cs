/*
 * Holds one compliance asset as a persisted entity: its name and type fields, who owns or answers
 * for it, how sensitive its data is, which security controls are in place, and its impact and risk
 * ratings. Its locations come through AssetLocations join rows, each holding one AssetId and one
 * LocationId. Two separate User links record the creator and the associated user.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance
{
    public class Asset : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Starts as an empty list, so a new asset can add location rows without a null check; each
        /// entry is an AssetLocations row whose AssetId points back here.
        /// </summary>
        public ICollection<AssetLocations> AssetLocations { get; set; } = new List<AssetLocations>();
        /// <summary>
        /// This is a plain nullable int with no navigation or ForeignKey attribute, so nothing in
        /// this class ties it to another row, unlike the Guid foreign keys further down.
        /// </summary>
        public int? InventoryId { get; set; }
        public int AssetTypeId { get; set; }
        public int? HardwareTypeId { get; set; }
        public string? HardwareTypeOtherText { get; set; }
        public int? SoftwareSystemTypeId { get; set; }
        public string? SoftwareSystemTypeOtherText { get; set; }
        public HostingEnvironmentEnum? HostingEnvironment { get; set; }
        public string? VendorSystemOwnerName { get; set; }
        public string? VendorSystemOwnerCompany { get; set; }
        public SystemOwnershipTypeEnum? SystemOwnershipType { get; set; }
        public HipaaAgreementStatusEnum? HipaaAgreementStatus { get; set; }
        public HipaaAgreementTypeEnum? HipaaAgreementType { get; set; }
        public string? ResponsibleUserName { get; set; }
        public string? ResponsibleUserEmail { get; set; }
        
        // Data Classification & Exposure
        public DataSensitivityEnum DataSensitivity { get; set; }
        /// <summary>
        /// DataSensitivity and LocalDataStorage are non-nullable enums, while EstimatedRecords is
        /// nullable, so the record estimate is the only one of the three that can be left unset.
        /// </summary>
        public LocalDataStorageEnum LocalDataStorage { get; set; }
        public EstimatedRecordsEnum? EstimatedRecords { get; set; }
        public string? DataStoredDescription { get; set; }
        
        // Security & Access Controls
        public bool IsUniqueUserAccountRequired { get; set; }
        /// <summary>
        /// This flag and the ones around it are non-nullable bools, so an asset saved without an
        /// answer reads as false, the same as a control reported as absent.
        /// </summary>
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
        
        // Impact & Risk Assessment
        public OperationalImpactEnum OperationalImpact { get; set; }
        /// <summary>
        /// RiskLevel is non-nullable, so every asset carries a value; if none is assigned, it holds
        /// the enum's default member.
        /// </summary>
        public RiskLevel RiskLevel { get; set; }
        public string? Notes { get; set; }
        public DateTime? UpdatedAt { get; set; }
        
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Two properties point at User, so EF Core cannot pair keys and navigations by convention
        /// alone; each ForeignKey attribute names the navigation its key fills, CreatedById for
        /// CreatedBy and UserId for User, and both Guid keys are required.
        /// </summary>
        [ForeignKey("CreatedBy")]
        public Guid CreatedById { get; set; }
        [ForeignKey("User")]
        public Guid UserId { get; set; }
        
        public User CreatedBy { get; set; }
        public User User { get; set; }
    }
}
