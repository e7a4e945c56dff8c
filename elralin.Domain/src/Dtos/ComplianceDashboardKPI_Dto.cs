/*
 * Carries the figures for a compliance dashboard, grouped by section, as returned by
 * IComplianceDashboardRepository.GetComplianceDashboardDataAsync for a given parent id. Every
 * member is a settable auto-property with no logic. An instance whose fields are never set
 * therefore reports zero, or false for the two flags, rather than a missing value.
 */
namespace elralin.Domain.Dtos;

public class ComplianceDashboardKPI_Dto
{
    // Compliance Roadmap
    public int StepsPendingCompletion { get; set; }
    /// <summary>
    /// Held as a decimal, unlike the integer counts around it. The type places no limit on its
    /// range, so whatever fills it decides the scale.
    /// </summary>
    public decimal RoadmapProgressPercentage { get; set; }

    // Compliance Officer
    public bool ComplianceOfficerPendingAssignment { get; set; }
    public int ComplianceOfficersAssigned { get; set; }

    // Risk Assessment
    public bool RiskAssessmentsPendingCompletion { get; set; }
    public int HighRiskFindingsOpen { get; set; }

    // Assigned Remediations
    public int AssignedRemediations { get; set; }
    public int RemediationsPendingCompletion { get; set; }
    public int OverdueRemediations { get; set; }

    // Hippa/Security Policies
    public int AssignedPolicies { get; set; }
    public int PoliciesPendingCompletion { get; set; }
    public int PoliciesPendingReAttestation { get; set; }

    // Hippa Courses
    public int AssignedHipaaCourses { get; set; }
    public int CoursesPendingCompletion { get; set; }

    // Workforce Compliance
    public int UsersWithPendingPolicyAttestations { get; set; }
    public int UsersWithPendingPolicyReAttestations { get; set; }
    public int UsersWithPendingHipaaCourses { get; set; }
    public int UsersWithExpiredHipaaCertifications { get; set; }

    // Asset Management
    public int TotalHardwareAssets { get; set; }
    public int TotalHighRiskHardwareAssets { get; set; }
    public int TotalSoftwareSystemAssets { get; set; }
    public int TotalHighRiskSoftwareSystemAssets { get; set; }

    // Data Access & BAAs
    public int TotalSoftwareSystemVendors { get; set; }
    public int SoftwareSystemVendorsMissingHipaaAgreement { get; set; }
    public int TotalServiceProviders { get; set; }
    public int ServiceProvidersMissingHipaaAgreement { get; set; }

    // Incident & Breach Management - Security Incidents
    public int OpenIncidents { get; set; }
    public int IncidentsUnderInvestigation { get; set; }
    public int IncidentsPendingPrivacyInvestigation { get; set; }
    public int IncidentsPendingSecurityInvestigation { get; set; }
    public int IncidentsPendingComplianceReview { get; set; }
    public int OverdueIncidentActions { get; set; }
    public int BreachNotificationsPending { get; set; }
    public int OverdueBreachNotifications { get; set; }

    // Compliance Badge
    public int ComplianceBadgeActive { get; set; }
    public int ComplianceBadgeInactive { get; set; }
}
