using elralin.Domain.Dtos;
using elralin.Domain.Repositories;
using elralin.Infrastructure.Data.Context;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Infrastructure.SignalRHub;
using elralin.Shared.Enums.ComplianceManagement;


namespace elralin.Infrastructure.Data.Repositories;

public partial class ComplianceDashboardRepository : IComplianceDashboardRepository
{
    private readonly DatabaseContext _context;
    private readonly IHubContext<ComplianceDashboardHub> _hub;

    public ComplianceDashboardRepository(DatabaseContext context, IHubContext<ComplianceDashboardHub> hub)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
        _hub = hub ?? throw new ArgumentNullException(nameof(hub));
    }

    public async Task<ComplianceDashboardKPI_Dto> GetComplianceDashboardDataAsync(Guid parentId)
    {
        // Fetch the ComplianceRole entity based on the provided ParentId
        var complianceRole = await _context.ComplianceRoles
            .FirstOrDefaultAsync(x => x.RelatedUserId == parentId);
        
        // This expects a ComplianceRole for parentId that has a non-null RelatedUserId. Otherwise
        // the dereference or the Guid cast throws.
        var userIds = new List<Guid> {
            (Guid)complianceRole.RelatedUserId
        };

        var completedAssessmentIds = await _context.RiskAssessments
        .Where(s => s.Status == RiskAssessmentStatusEnum.Completed)
        .Select(s => s.Id)
        .ToListAsync();

        // Fetch Business Associate Service Provider IDs

        var businessAssociateServiceProviderIds = await _context.ServiceProvider
        .Where(s => s.ComplianceRoleId == complianceRole.Id)
        .Select(s => s.Id)
        .ToListAsync();

        var now = DateTime.UtcNow;


        // Fetch Service Provider IDs with completed HIPAA agreements

        var serviceProvidersWithCompletedHipaaAgreement = await _context.BaasHipaaAgreements
        .Where(s => s.Status == HIPAAAgreementStatusEnum.Completed)
        .Select(s => s.ServiceProviderId)
        .Distinct()
        .ToListAsync();

        // Calculations
        var noncompliantRequirementsCount = (await _context.ComplianceRoadmaps
        .Where(s => s.Status != ComplianceStepStatusEnum.Completed)
        .Select(s => (Guid)s.ParentId)
        .Distinct()
        .CountAsync());

        var complianceRoadmaps = await GetComplianceRoadmapsAsync(userIds);
        decimal percentageComplianceExecuted = 0;
        // The non-empty check keeps the denominator above zero, so a user with no roadmaps shows
        // 0.
        if(complianceRoadmaps != null && complianceRoadmaps.Any())
        {
            // Both counts are distinct ParentIds, and the decimal cast makes the division
            // fractional. For example, 3 of 4 distinct parents completed gives 3/4*100 = 75. A
            // parent counts as completed if any one of its rows is Completed.
            percentageComplianceExecuted = (decimal)complianceRoadmaps
            .Where(s => s.Status == ComplianceStepStatusEnum.Completed)
            .DistinctBy(u => u.ParentId)
            .Count() / complianceRoadmaps.DistinctBy(u => u.ParentId).Count() * 100;
        }
        
        // There is no source for campaigns here, so this is always reported as 0.
        var activeCampaignsCount = 0;
        // The officer evidence count needs an officer row for parentId, just as the role lookups
        // need a role row.
        var officer = await _context.ComplianceOfficers.FirstOrDefaultAsync(s=> s.RelatedUserId == parentId );

        var evidenceCountDireactlyForOfficer = await _context.ComplianceRequirementEvidences.Where( s=> s.ComplianceOfficerId == officer.Id ). CountAsync();
        var evidenceCountForSP = await _context.ComplianceRequirementEvidences.Where( s=> s.ComplianceRoleId == complianceRole.Id && s.WorkforceComplianceProfileID != null ). CountAsync();
        var evidenceCountForWF = await _context.ComplianceRequirementEvidences.Where( s=> s.ComplianceRoleId == complianceRole.Id && s.ServiceProviderComplianceProfileID != null ). CountAsync();
        var evidenceCountDirectlyForSP = await _context.ComplianceRequirementEvidences.Where( s=> s.ComplianceRoleId == complianceRole.Id ). CountAsync();

        var totalEvidence = evidenceCountForSP + evidenceCountForWF + evidenceCountDireactlyForOfficer  +  evidenceCountDirectlyForSP;
        // Construct Response Object
        var response = new ComplianceDashboardKPI_Dto
        {
            PkMetaData = new PkMetaData
            {
                PrimaryKeyId = parentId,
            },
            NonCompliantRequirements = noncompliantRequirementsCount,
            PercentageComplianceExecuted = percentageComplianceExecuted,
            ActiveCampaigns = activeCampaignsCount,
            TotalAssessment = complianceRole.TotalRequirements,
            CompletedAssessment = complianceRole.CompletedRequirements,
            TotalServiceProvider = businessAssociateServiceProviderIds.Count,
            TotalHIPPAAgreement = businessAssociateServiceProviderIds.Count(id => !serviceProvidersWithCompletedHipaaAgreement.Contains(id)),
            TotalEvidence = totalEvidence,
        };

        return response;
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
