/*
 * The dashboard figures come from one pass. First the organisation's user ids are resolved. Then
 * narrow projections of trainings, assessments, certificates and vendor data are loaded into
 * memory, and local functions and LINQ counts turn them into figures. Learning paths and retake
 * requests are the exceptions: each is counted by its own database query while the DTO is built.
 * Service-provider figures are filtered by the parent id alone, not by the user list.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using elralin.Domain.Dtos;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Repositories;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Data.Repositories.Common;
using elralin.Infrastructure.SignalRHub;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Enums.Training;

namespace elralin.Infrastructure.Data.Repositories;

/// <summary>
/// The admin dashboard's figures for one organisation (the parent user and the users under it),
/// counted from assigned trainings, assessments, learning paths, certificates, retake requests,
/// service providers and their vendor assessments. Figures the model holds nothing for (revoked
/// certificates, pending learning paths, overdue vendor assessments) stay 0.
/// </summary>
public class DashboardRepository(DatabaseContext context, IHubContext<DashboardHub> hub)
    : EfRepository<User>(context), IDashboardRepository
{
    public async Task<DashboardKPI_Dto> GetDashboardDataAsync(Guid parentId)
    {
        // Captured once, so the expired and active certificate counts use the same instant. A
        // certificate expiring exactly at now counts as expired (<= now), not active (> now).
        var now = DateTime.UtcNow;
        // Holds the parent and its direct children only, one level deep. If parentId matches no
        // user, the list is empty and every user-based figure below is 0.
        var userIds = await context.Users
            .Where(u => u.Id == parentId || u.ParentId == parentId)
            .Select(u => u.Id)
            .ToListAsync();

        // Loaded into memory once, so that the local functions below count without any further
        // query.
        var trainings = await context.AssignedTrainings
            .Where(at => userIds.Contains(at.AssignedToId))
            .Select(at => new { at.AssignedToId, at.Training.Category, at.ProgressStatus, at.AttestationStatus })
            .ToListAsync();

        // Counts assignments, not users: one user with two Company trainings adds 2. Several
        // categories can be passed to sum them, as the Hippa policies and procedures figures do.
        int Assigned(params TrainingCategoryEnum[] categories) => trainings.Count(t => categories.Contains(t.Category));
        // Any progress status other than Completed counts as pending.
        int Pending(params TrainingCategoryEnum[] categories) =>
            trainings.Count(t => categories.Contains(t.Category) && t.ProgressStatus != TrainingProgressStatus.Completed);
        int ReAttestation(params TrainingCategoryEnum[] categories) =>
            trainings.Count(t => categories.Contains(t.Category) && t.AttestationStatus == AttestationStatusEnum.ReAttestationRequired);
        // Counts distinct users. For example, user A with 2 pending Company trainings and user B
        // with 1 give Pending = 3 but UsersPending = 2.
        int UsersPending(TrainingCategoryEnum category) =>
            trainings.Where(t => t.Category == category && t.ProgressStatus != TrainingProgressStatus.Completed).Select(t => t.AssignedToId).Distinct().Count();
        int UsersReAttestation(TrainingCategoryEnum category) =>
            trainings.Where(t => t.Category == category && t.AttestationStatus == AttestationStatusEnum.ReAttestationRequired).Select(t => t.AssignedToId).Distinct().Count();

        // Only assessments with no AssignedTrainingModuleId count, so assessments tied to a
        // training module are left out.
        var assessments = await context.AssignedAssessments
            .Where(aa => userIds.Contains(aa.UserId) && aa.AssignedTrainingModuleId == null)
            .Select(aa => aa.ProgressStatus)
            .ToListAsync();

        var certificates = await context.AssignedTrainingCertificates
            .Where(c => userIds.Contains(c.UserId))
            .Select(c => new { c.UserId, c.IssueDate, c.ExpirationDate })
            .ToListAsync();
        // Only certificates with an expiration date at or before now are expired; a null
        // expiration never expires.
        var expired = certificates.Where(c => c.ExpirationDate != null && c.ExpirationDate <= now).ToList();

        // Deleted providers are excluded. Each remaining provider is checked against the two id
        // lists below.
        var serviceProviders = await context.ServiceProviders
            .Where(sp => sp.UserId == parentId && !sp.IsDeleted)
            .Select(sp => new { sp.Id, sp.RiskLevel, sp.IsBusinessAssociate })
            .ToListAsync();
        // Ids of providers that have at least one live agreement, used for the MissingBAAs check.
        var withAgreement = await context.Agreements
            .Where(a => a.UserId == parentId && !a.IsDeleted)
            .Select(a => a.ServiceProviderId)
            .ToListAsync();
        // A provider can appear more than once here. AssignedVendorAssessments counts instances,
        // while MissingVendorAssessments counts providers with none.
        var vendorAssessed = await context.ComplianceAssessmentInstances
            .Where(i => i.UserId == parentId && !i.IsDeleted && i.AssessmentType == ComplianceAssessmentType.Vendor)
            .Select(i => i.ServiceProviderId)
            .ToListAsync();

        // Certificates split by IssueDate. A null IssueDate is pending. An issued certificate with
        // no expiration, or one expiring after now, is active.
        return new DashboardKPI_Dto
        {
            AssignedCompanyTrainings = Assigned(TrainingCategoryEnum.Company),
            PendingCompanyTrainings = Pending(TrainingCategoryEnum.Company),
            AssignedPolicyTrinings = Assigned(TrainingCategoryEnum.Policies),
            PendingPolicyTrainings = Pending(TrainingCategoryEnum.Policies),
            PendingPolicyReAttestation = ReAttestation(TrainingCategoryEnum.Policies),
            AssignedProceduresTrainings = Assigned(TrainingCategoryEnum.Procedures),
            PendingProceduresTrainings = Pending(TrainingCategoryEnum.Procedures),
            PendingProceduresReAttestations = ReAttestation(TrainingCategoryEnum.Procedures),
            AssignedCourses = Assigned(TrainingCategoryEnum.Courses),
            PendingCourses = Pending(TrainingCategoryEnum.Courses),
            AssignedComplianceCourses = Assigned(TrainingCategoryEnum.HippaCourses),
            PendingComplianceCourses = Pending(TrainingCategoryEnum.HippaCourses),
            AssignedHippaPoliciesAndProcedures = Assigned(TrainingCategoryEnum.HippaPolicies, TrainingCategoryEnum.HippaProcedures),
            PendingHippaPoliciesAndProcedures = Pending(TrainingCategoryEnum.HippaPolicies, TrainingCategoryEnum.HippaProcedures),
            PendingHippaPoliciesAndProceduresReAttestation = ReAttestation(TrainingCategoryEnum.HippaPolicies, TrainingCategoryEnum.HippaProcedures),
            UsersWithPendingCompanyTrainings = UsersPending(TrainingCategoryEnum.Company),
            UsersWithPendingPolicyAttestations = UsersPending(TrainingCategoryEnum.Policies),
            UsersWithPendingProcedureAttestations = UsersPending(TrainingCategoryEnum.Procedures),
            UsersWithPendingCourses = UsersPending(TrainingCategoryEnum.Courses),
            UsersWithPendingPolicyReAtesstations = UsersReAttestation(TrainingCategoryEnum.Policies),
            UsersWithPendingProcedureReAttestations = UsersReAttestation(TrainingCategoryEnum.Procedures),
            UsersWithExpiredCertifications = expired.Select(c => c.UserId).Distinct().Count(),
            AssignedLearningPaths = await context.UserLearnings.CountAsync(ul => userIds.Contains(ul.UserId)),
            AssignedKnowledgeAssessments = assessments.Count,
            PendingKnowledgeAssessments = assessments.Count(s => s != TrainingProgressStatus.Completed),
            ActiveCertifications = certificates.Count(c => c.IssueDate != null && (c.ExpirationDate == null || c.ExpirationDate > now)),
            PendingCertifications = certificates.Count(c => c.IssueDate == null),
            ExpiredCertifications = expired.Count,
            PendingRetakeRequests = await context.RetakeTrainingAssesments
                .CountAsync(r => r.Status == RetakeStatus.Pending && r.UserId != null && userIds.Contains(r.UserId.Value)),
            AssignedVendorAssessments = vendorAssessed.Count,
            MissingVendorAssessments = serviceProviders.Count(sp => !vendorAssessed.Contains(sp.Id)),
            ServiceProvidersWithHighRisk = serviceProviders.Count(sp => sp.RiskLevel == ServiceProviderRiskLevelEnum.High),
            MissingBAAs = serviceProviders.Count(sp => sp.IsBusinessAssociate && !withAgreement.Contains(sp.Id))
        };
    }

    /// <summary>
    /// Broadcasts the "dashboard updated" event to the dashboard group.
    /// </summary>
    public async Task NotifyDashboardUpdateAsync()
    {
        // The group name must match the one DashboardHub adds connections to. The message carries
        // no arguments.
        await hub.Clients.Group("DashboardGroup").SendAsync("DashboardUpdated");
    }
}
