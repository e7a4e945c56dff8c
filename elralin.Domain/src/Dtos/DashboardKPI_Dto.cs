/*
 * Holds integer counts for a dashboard, grouped by section, and most sections pair an assigned
 * total with a pending one. The same type is returned by
 * IDashboardRepository.GetDashboardDataAsync, keyed by a parent id, and by
 * IUserDashboardRepository.GetDashboardDataAsync, keyed by a user id, so one shape serves both.
 * All members are plain auto-properties that default to zero.
 */
namespace elralin.Domain.Dtos;

public class DashboardKPI_Dto
{
    // User Trainings
    public int AssignedCompanyTrainings { get; set; }
    public int PendingCompanyTrainings { get; set; }

    //Policies
    public int AssignedPolicyTrinings { get; set; }
    public int PendingPolicyTrainings { get; set; }
    public int PendingPolicyReAttestation { get; set; }

    //Procedures
    public int AssignedProceduresTrainings { get; set; }
    public int PendingProceduresTrainings { get; set; }
    public int PendingProceduresReAttestations { get; set; }

    //Courses
    public int AssignedCourses { get; set; }
    public int PendingCourses { get; set; }

    //Compliance Courses
    public int AssignedComplianceCourses { get; set; }
    public int PendingComplianceCourses { get; set; }

    //HippaPolicies&Procedures
    public int AssignedHippaPoliciesAndProcedures { get; set; }
    public int PendingHippaPoliciesAndProcedures { get; set; }
    public int PendingHippaPoliciesAndProceduresReAttestation { get; set; }

    //Workforce Compliance
    public int UsersWithPendingCompanyTrainings { get; set; }
    public int UsersWithPendingPolicyAttestations { get; set; }
    public int UsersWithPendingProcedureAttestations { get; set; }
    public int UsersWithPendingCourses { get; set; }
    public int UsersWithPendingPolicyReAtesstations { get; set; }
    public int UsersWithPendingProcedureReAttestations { get; set; }
    public int UsersWithExpiredCertifications { get; set; }
    public int UsersWithRevokedCertifications { get; set; }

    //LearningPaths
    public int AssignedLearningPaths { get; set; }
    public int PendingLearningPaths { get; set; }

    //KnowledgeTesting
    public int AssignedKnowledgeAssessments { get; set; }
    public int PendingKnowledgeAssessments { get; set; }

    //Certification
    public int ActiveCertifications { get; set; }
    public int PendingCertifications { get; set; }
    public int ExpiredCertifications { get; set; }
    public int RevokedCertifications { get; set; }
    public int PendingRetakeRequests { get; set; }

    //Vendor Assessments
    public int AssignedVendorAssessments { get; set; }
    public int MissingVendorAssessments { get; set; }
    public int OverdueVendorAssessments { get; set; }
    public int ServiceProvidersWithHighRisk { get; set; }
    public int MissingBAAs { get; set; }
}
