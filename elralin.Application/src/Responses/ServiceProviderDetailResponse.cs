/*
 * Full view of one service provider: contact, data sensitivity, risk and agreement details, plus
 * its documents, HIPAA documentation and vendor assessments. Some enums carry a Name string beside
 * them for display, and the nested collections reuse other response types.
 */
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Responses;

public class ServiceProviderDetailResponse
{
    public Guid Id { get; set; }
    public string Name { get; set; } = null!;
    public string? Website { get; set; }
    public ServiceProviderTypeEnum Type { get; set; }
    public string? ServiceProvided { get; set; }
    public string? DataStored { get; set; }
    public DataSensitivityEnum DataSensitivity { get; set; }
    public string? DataSensitivityName { get; set; }
    public EstimatedRecordsEnum? PotentialRecordsExposure { get; set; }
    public string? PotentialRecordsExposureName { get; set; }
    public ServiceProviderRiskLevelEnum RiskLevel { get; set; }
    public string? Email { get; set; }
    public string FirstName { get; set; } = null!;
    public string LastName { get; set; } = null!;
    public string? Phone { get; set; }
    public string? CountryCode { get; set; }
    /// <summary>
    /// Defaults to false, and Status defaults to Invited, so a provider built without those values
    /// reads as an invited non-associate.
    /// </summary>
    public bool IsBusinessAssociate { get; set; } = false;
    public AgreementTypeEnum? AgreementType { get; set; }
    public string? AgreementTypeName { get; set; }
    public ServiceProviderStatusEnum Status { get; set; } = ServiceProviderStatusEnum.Invited;
    public DateTime? AcceptedAt { get; set; }
    public string? ServiceProviderDocPath { get; set; }
    /// <summary>
    /// All three collections are nullable, so any of them may come as null rather than empty.
    /// </summary>
    public ICollection<ServiceProviderDetailDocumentsResponse>? ServiceProviderDocuments { get; set; }
    public ICollection<HipaaDocumentationResponse>? HipaaDocumentations { get; set; }
    public List<VendorAssessmentInfo>? VendorAssessments { get; set; }
}
