using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Domain.Entities.ServiceProviderAggregate;

/// <summary>
/// An outside vendor, partner or client of the organisation. UserId is the parent (owner) account.
/// </summary>
public class ServiceProvider : BaseEntity, IAggregateRoot, IAuditableEntity
{
    public string Name { get; set; }
    public string? Website { get; set; }
    public ServiceProviderTypeEnum Type { get; set; }
    public string? ServiceProvided { get; set; }
    public string? DataStored { get; set; }
    public DataSensitivityEnum DataSensitivity { get; set; }
    public EstimatedRecordsEnum PotentialRecordsExposure { get; set; }
    /// <summary>
    /// Computed from DataSensitivity and PotentialRecordsExposure on creation; later set manually
    /// with a vendor assessment.
    /// </summary>
    public ServiceProviderRiskLevelEnum RiskLevel { get; set; }

    // Contact person
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Phone { get; set; }
    public string? CountryCode { get; set; }

    public bool IsBusinessAssociate { get; set; }
    public AgreementTypeEnum? AgreementType { get; set; }

    public Guid UserId { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }

    // Navigation properties
    public ICollection<ServiceProviderDocument> ServiceProviderDocuments { get; set; } = new List<ServiceProviderDocument>();
    public ICollection<ServiceProviderHipaaDocumentation> HipaaDocumentations { get; set; } = new List<ServiceProviderHipaaDocumentation>();
}
