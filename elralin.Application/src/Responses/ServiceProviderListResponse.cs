/*
 * One row of the service provider list, where type, risk level, agreement status and status are
 * already text rather than enums. It also carries an IsDeleted flag and optional risk assessment
 * summary text.
 */
namespace elralin.Application.Responses;

public class ServiceProviderListResponse
{
    public Guid Id { get; set; }
    public string Name { get; set; } = null!;
    public string? Website { get; set; }
    public string Type { get; set; } = null!;
    public string? ServiceProvided { get; set; }
    public string? DataStored { get; set; }
    public string RiskLevel { get; set; } = null!;
    public string? Email { get; set; }
    public string FirstName { get; set; } = null!;
    public string LastName { get; set; } = null!;
    public string? Phone { get; set; }
    public bool IsBusinessAssociate { get; set; }
    public string AgreementStatus { get; set; } = null!;
    public string Status { get; set; } = null!;
    public DateTime? AcceptedAt { get; set; }
    /// <summary>
    /// A flag on the row, so a list of these rows can hold deleted providers as well.
    /// </summary>
    public bool IsDeleted { get; set; }
    public string? RiskAssessment { get; set; }
    public string? RiskAssessmentStatus { get; set; }
    public string? AgreementType { get; set; }
}
