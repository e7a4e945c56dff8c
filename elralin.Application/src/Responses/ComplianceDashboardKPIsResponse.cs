/*
 * Carries the compliance dashboard's key figures as one flat set of settable properties with no
 * behavior of its own. Most values are integer counts, one is a decimal percentage and three are
 * yes/no flags, so a consumer reads each figure directly instead of deriving it.
 */
namespace elralin.Application.Responses;

public class ComplianceDashboardKPIsResponse
{
    public int StepsPendingCompletion { get; set; }
    /// <summary>
    /// Decimal, so a fractional value such as 37.5 is kept exactly, and the class does not limit it
    /// to the range 0 through 100.
    /// </summary>
    public decimal RoadmapProgressPercentage { get; set; }
    /// <summary>
    /// A flag, not a count. It only says whether an assignment is still outstanding, while
    /// ComplianceOfficersAssigned beside it holds the number.
    /// </summary>
    public bool ComplianceOfficerPendingAssignment { get; set; }
    public int ComplianceOfficersAssigned { get; set; }
    public bool RiskAssessmentsPendingCompletion { get; set; }
    public int HighRiskFindingsOpen { get; set; }
    public int AssignedRemediations { get; set; }
    public int RemediationsPendingCompletion { get; set; }
    public int OverdueRemediations { get; set; }
    public int AssignedPolicies { get; set; }
    public int PoliciesPendingCompletion { get; set; }
    public int PoliciesPendingReAttestation { get; set; }
    public int AssignedHipaaCourses { get; set; }
    public int CoursesPendingCompletion { get; set; }
    public int UsersWithPendingPolicyAttestations { get; set; }
    public int UsersWithPendingPolicyReAttestations { get; set; }
    public int UsersWithPendingHipaaCourses { get; set; }
    public int UsersWithExpiredHipaaCertifications { get; set; }
    public int TotalHardwareAssets { get; set; }
    public int TotalHighRiskHardwareAssets { get; set; }
    public int TotalSoftwareSystemAssets { get; set; }
    public int TotalHighRiskSoftwareSystemAssets { get; set; }
    public int TotalSoftwareSystemVendors { get; set; }
    public int SoftwareSystemVendorsMissingHipaaAgreement { get; set; }
    public int TotalServiceProviders { get; set; }
    public int ServiceProvidersMissingHipaaAgreement { get; set; }

    // Incident Response / Breach Notification KPIs
    public int OpenIncidents { get; set; }
    public int IncidentsUnderInvestigation { get; set; }
    public int IncidentsPendingPrivacyInvestigation { get; set; }
    public int IncidentsPendingSecurityInvestigation { get; set; }
    public int IncidentsPendingComplianceReview { get; set; }
    public int OverdueIncidentActions { get; set; }
    public int BreachNotificationsPending { get; set; }
    public int OverdueBreachNotifications { get; set; }

    // Compliance Badge KPIs
    public int ComplianceBadgeActive { get; set; }
    public int ComplianceBadgeInactive { get; set; }
}
