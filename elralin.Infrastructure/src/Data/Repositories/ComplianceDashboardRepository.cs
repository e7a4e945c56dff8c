/*
 * Builds the compliance dashboard figures for one parent account and tells connected dashboard
 * clients to refresh. The read method runs a series of EF Core queries. Each is scoped to the
 * parent, either directly by UserId or through a composed subquery. Most load only the few columns
 * they need, and the counting is then done in memory. Two of the queries are kept as unexecuted
 * queries so later queries can reuse them as subqueries. The notify method uses only the hub, and
 * neither method has to be called before the other.
 */
using elralin.Domain.Dtos;
using elralin.Domain.Repositories;
using elralin.Infrastructure.Data.Context;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Infrastructure.SignalRHub;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Enums.Training;


namespace elralin.Infrastructure.Data.Repositories;

public partial class ComplianceDashboardRepository : IComplianceDashboardRepository
{
    /// <summary>
    /// Serves every query in the read method, and the constructor rejects a null one.
    /// </summary>
    private readonly DatabaseContext _context;
    /// <summary>
    /// Used only to broadcast the update signal. It plays no part in building the figures.
    /// </summary>
    private readonly IHubContext<ComplianceDashboardHub> _hub;

    /// <summary>
    /// Throws ArgumentNullException when either dependency is missing, so no half-built repository
    /// can exist.
    /// </summary>
    public ComplianceDashboardRepository(DatabaseContext context, IHubContext<ComplianceDashboardHub> hub)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
        _hub = hub ?? throw new ArgumentNullException(nameof(hub));
    }

    /// <summary>
    /// Fills the figures the current model holds for the parent account: roadmap steps, officers,
    /// risk assessments and their open high-risk gaps, remediations, HIPAA trainings and their
    /// certificates, assets, service providers, incidents, their deadlines and breach notifications.
    /// The compliance badge figures have no source in the model and stay 0.
    /// </summary>
    public async Task<ComplianceDashboardKPI_Dto> GetComplianceDashboardDataAsync(Guid parentId)
    {
        // Read once, so overdue remediations, overdue incident deadlines, overdue breach
        // notifications and certificate expiry all share one cutoff. Remediations and deadlines
        // use a strict "<" test, while certificates use "<=", so a certificate expiring exactly at
        // the cutoff already counts as expired.
        var now = DateTime.UtcNow;

        // Only the statuses are loaded, and both roadmap figures come from this one list. For
        // example, 3 Implemented out of 8 steps gives 5 pending and a progress of Round(300m / 8,
        // 2) = 37.5. With no steps the progress is 0 instead of a division by zero.
        var roadmaps = await _context.ComplianceRoadmaps
            .Where(r => r.UserId == parentId && !r.IsDeleted)
            .Select(r => r.Status)
            .ToListAsync();
        var implementedSteps = roadmaps.Count(s => s == ComplianceStepStatusEnum.Implemented);

        // Officers belong to the parent through their role's UserId. A count of 0 is also what
        // sets the pending-assignment flag.
        var officersAssigned = await _context.ComplianceOfficers
            .CountAsync(o => o.ComplianceRole.UserId == parentId && !o.IsDeleted);

        // Not executed here. It is reused as a subquery for the high-risk gaps and for the
        // in-progress check in the result. A null AssessmentType is treated as internal.
        var internalAssessments = _context.ComplianceAssessmentInstances
            .Where(i => i.UserId == parentId && !i.IsDeleted
                && (i.AssessmentType == null || i.AssessmentType == ComplianceAssessmentType.Internal));

        // An open high-risk finding: a "No" or "I Don't Know" answer to a high-risk question of a
        // completed assessment, with no completed remediation for that question of that assessment.
        var highRiskGaps = await _context.ComplianceAssessmentAnswers
            .Where(a => !a.IsDeleted
                && (a.Answer == ComplianceAssessmentAnswerType.No || a.Answer == ComplianceAssessmentAnswerType.IDontKnow)
                && a.ComplianceAssessmentQuestion.HhsRiskRating == RiskRatingHHS.High
                && internalAssessments.Any(i => i.Id == a.ComplianceAssessmentInstanceId
                    && i.Status == ComplianceAssessmentInstanceStatus.Completed))
            .Select(a => new { a.ComplianceAssessmentInstanceId, a.ComplianceAssessmentQuestionId })
            .ToListAsync();

        // The link fields are loaded so that open high-risk gaps can be matched against completed
        // remediations in memory.
        var remediations = await _context.ComplianceRemediations
            .Where(r => r.UserId == parentId && !r.IsDeleted)
            .Select(r => new { r.Status, r.DueDate, r.LinkedAssessmentInstanceId, r.QuestionId })
            .ToListAsync();
        // Feeds both the pending-remediation count and the matching of gaps to remediations.
        var completedRemediations = remediations.Where(r => r.Status == ComplianceRemediationStatus.Completed).ToList();

        // AssetTypeId is stored as an int, so the inventory enum values below are cast before
        // comparing.
        var assets = await _context.Assets
            .Where(a => a.UserId == parentId && !a.IsDeleted)
            .Select(a => new { a.AssetTypeId, a.RiskLevel, a.SystemOwnershipType, a.HipaaAgreementStatus })
            .ToListAsync();
        var hardware = assets.Where(a => a.AssetTypeId == (int)InventoryTypes.HardwareInventory).ToList();
        var software = assets.Where(a => a.AssetTypeId == (int)InventoryTypes.SoftwareInventory).ToList();
        // Vendor systems are taken from software only. Hardware with vendor ownership never counts
        // as a vendor system.
        var vendorSystems = software.Where(a => a.SystemOwnershipType == SystemOwnershipTypeEnum.Vendor).ToList();

        // HasHipaaDocumentation is worked out in the database. A provider counts as missing an
        // agreement only when it is a business associate and has no non-deleted documentation.
        var serviceProviders = await _context.ServiceProviders
            .Where(s => s.UserId == parentId && !s.IsDeleted)
            .Select(s => new { s.IsBusinessAssociate, HasHipaaDocumentation = s.HipaaDocumentations.Any(d => !d.IsDeleted) })
            .ToListAsync();

        var incidents = await _context.Incidents
            .Where(i => i.UserId == parentId && !i.IsDeleted)
            .Select(i => new { i.Status, i.IncidentType })
            .ToListAsync();
        // Counts incidents of one type that are Open or Investigating. An open privacy incident
        // therefore also shows in OpenIncidents, so these figures overlap.
        int PendingInvestigation(IncidentTypeEnum type) => incidents.Count(i => i.IncidentType == type
            && (i.Status == IncidentStatusEnum.Open || i.Status == IncidentStatusEnum.Investigating));

        // Only the internal deadline is loaded. The length of the list gives the pending count,
        // and the deadlines earlier than the cutoff give the overdue count.
        var pendingBreachNotifications = await _context.BreachNotificationSettings
            .Where(n => n.UserId == parentId && !n.IsDeleted && !n.IsNotApplicable && n.Status == BreachNotificationStatusEnum.Pending)
            .Select(n => n.InternalDeadline)
            .ToListAsync();

        // HIPAA policies and procedures count as policies, as on the admin dashboard.
        TrainingCategoryEnum[] hipaaCategories = [TrainingCategoryEnum.HippaCourses, TrainingCategoryEnum.HippaPolicies, TrainingCategoryEnum.HippaProcedures];
        // Kept as a query and used as a subquery for trainings and certificates. It covers the
        // parent and users whose ParentId is the parent, but not users one level further down.
        var userIds = _context.Users.Where(u => u.Id == parentId || u.ParentId == parentId).Select(u => u.Id);
        // Each assignment is reduced to its user and three flags, so the split and counts below
        // need no further queries.
        var hipaaTrainings = await _context.AssignedTrainings
            .Where(at => userIds.Contains(at.AssignedToId) && hipaaCategories.Contains(at.Training.Category))
            .Select(at => new
            {
                at.AssignedToId,
                IsCourse = at.Training.Category == TrainingCategoryEnum.HippaCourses,
                Pending = at.ProgressStatus != TrainingProgressStatus.Completed,
                ReAttestation = at.AttestationStatus == AttestationStatusEnum.ReAttestationRequired
            })
            .ToListAsync();
        // Policy and procedure trainings both fall here, since only the courses category is
        // separated out.
        var policies = hipaaTrainings.Where(t => !t.IsCourse).ToList();
        var courses = hipaaTrainings.Where(t => t.IsCourse).ToList();

        // Two more queries run while this object is built: the in-progress check and the overdue
        // deadline count. A high-risk gap stays open unless a completed remediation matches both
        // its assessment instance and its question. The user counts de-duplicate by AssignedToId,
        // so one user with two pending courses gives CoursesPendingCompletion 2 but
        // UsersWithPendingHipaaCourses 1.
        return new ComplianceDashboardKPI_Dto
        {
            StepsPendingCompletion = roadmaps.Count - implementedSteps,
            RoadmapProgressPercentage = roadmaps.Count == 0 ? 0 : Math.Round(implementedSteps * 100m / roadmaps.Count, 2),
            ComplianceOfficersAssigned = officersAssigned,
            ComplianceOfficerPendingAssignment = officersAssigned == 0,
            RiskAssessmentsPendingCompletion = await internalAssessments
                .AnyAsync(i => i.Status == ComplianceAssessmentInstanceStatus.InProgress),
            HighRiskFindingsOpen = highRiskGaps.Count(g => !completedRemediations.Any(r =>
                r.LinkedAssessmentInstanceId == g.ComplianceAssessmentInstanceId && r.QuestionId == g.ComplianceAssessmentQuestionId)),
            AssignedRemediations = remediations.Count,
            RemediationsPendingCompletion = remediations.Count - completedRemediations.Count,
            OverdueRemediations = remediations.Count(r => r.Status != ComplianceRemediationStatus.Completed && r.DueDate < now),
            TotalHardwareAssets = hardware.Count,
            TotalHighRiskHardwareAssets = hardware.Count(a => a.RiskLevel == RiskLevel.High),
            TotalSoftwareSystemAssets = software.Count,
            TotalHighRiskSoftwareSystemAssets = software.Count(a => a.RiskLevel == RiskLevel.High),
            TotalSoftwareSystemVendors = vendorSystems.Count,
            SoftwareSystemVendorsMissingHipaaAgreement = vendorSystems.Count(a => a.HipaaAgreementStatus == HipaaAgreementStatusEnum.RequiredMissing),
            TotalServiceProviders = serviceProviders.Count,
            ServiceProvidersMissingHipaaAgreement = serviceProviders.Count(s => s.IsBusinessAssociate && !s.HasHipaaDocumentation),
            OpenIncidents = incidents.Count(i => i.Status == IncidentStatusEnum.Open),
            IncidentsUnderInvestigation = incidents.Count(i => i.Status == IncidentStatusEnum.Investigating),
            IncidentsPendingPrivacyInvestigation = PendingInvestigation(IncidentTypeEnum.Privacy),
            IncidentsPendingSecurityInvestigation = PendingInvestigation(IncidentTypeEnum.Security),
            IncidentsPendingComplianceReview = incidents.Count(i => i.Status == IncidentStatusEnum.PendingComplianceReview),
            OverdueIncidentActions = await _context.IncidentDeadlines
                .CountAsync(d => d.UserId == parentId && !d.IsDeleted && !d.IsCompleted && d.DeadlineDate < now),
            BreachNotificationsPending = pendingBreachNotifications.Count,
            OverdueBreachNotifications = pendingBreachNotifications.Count(d => d < now),
            AssignedPolicies = policies.Count,
            PoliciesPendingCompletion = policies.Count(t => t.Pending),
            PoliciesPendingReAttestation = policies.Count(t => t.ReAttestation),
            AssignedHipaaCourses = courses.Count,
            CoursesPendingCompletion = courses.Count(t => t.Pending),
            UsersWithPendingPolicyAttestations = policies.Where(t => t.Pending).Select(t => t.AssignedToId).Distinct().Count(),
            UsersWithPendingPolicyReAttestations = policies.Where(t => t.ReAttestation).Select(t => t.AssignedToId).Distinct().Count(),
            UsersWithPendingHipaaCourses = courses.Where(t => t.Pending).Select(t => t.AssignedToId).Distinct().Count(),
            UsersWithExpiredHipaaCertifications = await _context.AssignedTrainingCertificates
                .Where(c => userIds.Contains(c.UserId) && c.AssignedTraining.Training.Category == TrainingCategoryEnum.HippaCourses && c.ExpirationDate <= now)
                .Select(c => c.UserId).Distinct().CountAsync()
        };
    }

    /// <summary>
    /// Clients must have joined this exact group name to receive the update. The message carries no
    /// payload, so clients refetch the dashboard.
    /// </summary>
    public async Task NotifyComplianceDashboardUpdateAsync()
    {
        // Notify clients connected to the dashboard group
        await _hub.Clients.Group("ComplianceDashboardGroup")
            .SendAsync("ComplianceDashboardUpdated");
    }
}
