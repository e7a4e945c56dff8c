/*
 * Holds the training dashboard figures as plain integer counters, each zero until set. Most come
 * as assigned and pending pairs for each item type, along with per-user counts and certification
 * counts by state, so a reader compares each pair directly.
 */
namespace elralin.Application.Responses;

public class DashboardKPIsResponse
{
    public int AssignedCompanyTrainings { get; set; }
    public int PendingCompanyTrainings { get; set; }
    public int AssignedPolicyTrinings { get; set; }
    public int PendingPolicyTrainings { get; set; }
    public int PendingPolicyReAttestation { get; set; }
    public int AssignedProceduresTrainings { get; set; }
    public int PendingProceduresTrainings { get; set; }
    public int PendingProceduresReAttestations { get; set; }
    public int AssignedCourses { get; set; }
    public int PendingCourses { get; set; }
    public int AssignedComplianceCourses { get; set; }
    public int PendingComplianceCourses { get; set; }
    public int AssignedHippaPoliciesAndProcedures { get; set; }
    public int PendingHippaPoliciesAndProcedures { get; set; }
    public int PendingHippaPoliciesAndProceduresReAttestation { get; set; }
    public int UsersWithPendingCompanyTrainings { get; set; }
    public int UsersWithPendingPolicyAttestations { get; set; }
    public int UsersWithPendingProcedureAttestations { get; set; }
    public int UsersWithPendingCourses { get; set; }
    public int UsersWithPendingPolicyReAtesstations { get; set; }
    public int UsersWithPendingProcedureReAttestations { get; set; }
    /// <summary>
    /// These two are user counts, kept apart from the certification counts further down, so the two
    /// kinds of figure need not be equal.
    /// </summary>
    public int UsersWithExpiredCertifications { get; set; }
    public int UsersWithRevokedCertifications { get; set; }
    public int AssignedLearningPaths { get; set; }
    public int PendingLearningPaths { get; set; }
    public int AssignedKnowledgeAssessments { get; set; }
    public int PendingKnowledgeAssessments { get; set; }
    /// <summary>
    /// Certifications are counted per state (active, pending, expired, revoked), and the class
    /// neither adds them up nor checks them against any other total.
    /// </summary>
    public int ActiveCertifications { get; set; }
    public int PendingCertifications { get; set; }
    public int ExpiredCertifications { get; set; }
    public int RevokedCertifications { get; set; }
    public int PendingRetakeRequests { get; set; }
    /// <summary>
    /// Vendor assessment figures close the set; as with the rest, zero is also the value of a
    /// counter that was never filled in.
    /// </summary>
    public int AssignedVendorAssessments { get; set; }
    public int MissingVendorAssessments { get; set; }
    public int OverdueVendorAssessments { get; set; }
    public int ServiceProvidersWithHighRisk { get; set; }
    public int MissingBAAs { get; set; }
}
