/*
 * Builds a tenant's training compliance KPIs from its assigned-training rows. The rows are grouped
 * by assignee into six per-user counters, and those counters feed the tenant-wide totals. The
 * provider name decides where the grouping runs: relational SQL providers group in the database,
 * and other providers load a narrow projection and group in memory. Both paths fill the same DTO
 * with the per-user dictionary and the totals, and both set OverdueCount and DueSoonCount to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using elralin.Domain.Dtos;
using elralin.Domain.Repositories;
using elralin.Infrastructure.Data;
using elralin.Shared.Enums.Training;
using elralin.Shared.Services;

namespace elralin.Infrastructure.Data.Repositories;

/// <summary>
/// Provides compliance dashboard metrics using database queries.
/// </summary>
public partial class ComplianceDashboardRepository(AppDbContext dbContext, ITenantContext tenantContext) : IComplianceDashboardRepository
{
    /// <summary>
    /// Only rows whose TenantId equals the given tenantId are counted. A tenant with no rows gets
    /// an empty UserCounts and zero totals, apart from whatever CalculateCompletionRate returns for
    /// an empty dictionary.
    /// </summary>
    public async Task<ComplianceDashboardKPI_Dto> GetComplianceDashboardKPIAsync(Guid tenantId)
    {
        // The dictionary maps an assignee to six counts. AllTraining counts every row,
        // AssignedTraining counts NotStarted rows, OverdueTraining counts every row not Completed,
        // and the last three count Completed, SigningToBeCompleted and Signed rows.
        Dictionary<Guid, (int AllTraining, int AssignedTraining, int OverdueTraining, int CompletedTraining, int PendingSignature, int CompletedAttestation)> counts = new();

        // The test is a case-insensitive substring match, so any provider name containing "Sql"
        // anywhere, such as one containing "Sqlite", takes the grouped path. A null provider name
        // makes both checks false.
        bool isSqlProvider = dbContext.Database.ProviderName?.Contains("SqlServer", StringComparison.OrdinalIgnoreCase) == true
                             || dbContext.Database.ProviderName?.Contains("Sql", StringComparison.OrdinalIgnoreCase) == true;

        // On this path, GroupBy with conditional Count is sent to the database so that only one
        // row per user comes back, not every assignment.
        if (isSqlProvider)
        {
            // Group in DB by user and compute per-user counts
            var perUser = await dbContext.AssignedTrainings
                              .AsNoTracking()
                              .Where(at => at.TenantId == tenantId)
                              .GroupBy(at => at.AssignedToId)
                              .Select(g => new
                              {
                                  AssignedToId = g.Key,
                                  CountAll = g.Count(),
                                  CountAssigned = g.Count(x => x.Progress == TrainingProgressStatus.NotStarted),
                                  CountOverdue = g.Count(x => x.Progress != TrainingProgressStatus.Completed),
                                  CountCompleted = g.Count(x => x.Progress == TrainingProgressStatus.Completed),
                                  CountPendingSignature = g.Count(x => x.Attestation == AttestationStatusEnum.SigningToBeCompleted),
                                  CountCompletedAttestation = g.Count(x => x.Attestation == AttestationStatusEnum.Signed)
                              })
                              .ToListAsync();

            // Group keys are distinct, so ToDictionary cannot meet a duplicate key. For example, a
            // user with one NotStarted row and one Completed, Signed row maps to (2, 1, 1, 1, 0,
            // 1).
            counts = perUser.ToDictionary(
                x => x.AssignedToId,
                x => (
                    AllTraining: x.CountAll,
                    AssignedTraining: x.CountAssigned,
                    OverdueTraining: x.CountOverdue,
                    CompletedTraining: x.CountCompleted,
                    PendingSignature: x.CountPendingSignature,
                    CompletedAttestation: x.CountCompletedAttestation
                )
            );

            // The projection is built from the in-memory counts, not from the row, so any returned
            // row carries the same values. If the tenant has no rows, FirstOrDefaultAsync yields
            // null and the fallbacks below produce zeros.
            var keyMetrics = await dbContext.AssignedTrainings
                                  .AsNoTracking()
                                  .Where(at => at.TenantId == tenantId)
                                  .Select(x => new
                                  {
                                      TotalAssignments = counts.Values.Sum(c => c.AllTraining),
                                      CompletionRate = CalculateCompletionRate(counts),
                                      OverdueCount = 0,
                                      PendingAttestations = counts.Values.Sum(c => c.PendingSignature),
                                      DueSoonCount = 0
                                  })
                                  .FirstOrDefaultAsync();

            // TotalUsers is the number of distinct assignees that have at least one row for the
            // tenant.
            var metrics = new
                {
                    TotalUsers = counts.Count,
                    TotalAssignments = keyMetrics?.TotalAssignments ?? 0,
                    CompletionRate = keyMetrics?.CompletionRate ?? 0,
                    OverdueCount = keyMetrics?.OverdueCount ?? 0,
                    PendingAttestations = keyMetrics?.PendingAttestations ?? 0,
                    DueSoonCount = keyMetrics?.DueSoonCount ?? 0
                };

            // UserCounts hands the same dictionary instance to the caller along with the
            // aggregates derived from it.
            return new ComplianceDashboardKPI_Dto
            {
                UserCounts = counts,
                TotalUsers = metrics.TotalUsers,
                TotalAssignments = metrics.TotalAssignments,
                CompletionRate = metrics.CompletionRate,
                OverdueCount = metrics.OverdueCount,
                PendingAttestations = metrics.PendingAttestations,
                DueSoonCount = metrics.DueSoonCount
            };
        }
        else
        {
            // Fallback: Fetch only the required fields and aggregate in-memory for non-relational providers
            var projection = await dbContext.AssignedTrainings
                                 .AsNoTracking()
                                 .Where(at => at.TenantId == tenantId)
                                 .Select(at => new
                                 {
                                     at.AssignedToId,
                                     at.Progress,
                                     at.Attestation
                                 })
                                 .ToListAsync();

            // Aggregate in-memory
            var perUser = projection.GroupBy(p => p.AssignedToId)
                                   .Select(g => new
                                   {
                                       AssignedToId = g.Key,
                                       CountAll = g.Count(),
                                       CountAssigned = g.Count(x => x.Progress == TrainingProgressStatus.NotStarted),
                                       CountOverdue = g.Count(x => x.Progress != TrainingProgressStatus.Completed),
                                       CountCompleted = g.Count(x => x.Progress == TrainingProgressStatus.Completed),
                                       CountPendingSignature = g.Count(x => x.Attestation == AttestationStatusEnum.SigningToBeCompleted),
                                       CountCompletedAttestation = g.Count(x => x.Attestation == AttestationStatusEnum.Signed)
                                   })
                                   .ToList();

            // This builds the same per-user tuple as the database path, but it groups the
            // materialised projection with LINQ to Objects, so both providers produce identical
            // counts for the same rows.
            counts = perUser.ToDictionary(
                x => x.AssignedToId,
                x => (
                    AllTraining: x.CountAll,
                    AssignedTraining: x.CountAssigned,
                    OverdueTraining: x.CountOverdue,
                    CompletedTraining: x.CountCompleted,
                    PendingSignature: x.CountPendingSignature,
                    CompletedAttestation: x.CountCompletedAttestation
                )
            );

            // TotalAssignments sums all rows whatever their progress. For example, two users
            // with 3 and 2 rows give 5.
            var metrics = new
                {
                    TotalUsers = counts.Count,
                    TotalAssignments = counts.Values.Sum(c => c.AllTraining),
                    CompletionRate = CalculateCompletionRate(counts),
                    OverdueCount = 0,
                    PendingAttestations = counts.Values.Sum(c => c.PendingSignature),
                    DueSoonCount = 0
                };

            // The DTO has the same shape as on the database path, so callers cannot tell which
            // provider branch produced it.
            return new ComplianceDashboardKPI_Dto
            {
                UserCounts = counts,
                TotalUsers = metrics.TotalUsers,
                TotalAssignments = metrics.TotalAssignments,
                CompletionRate = metrics.CompletionRate,
                OverdueCount = metrics.OverdueCount,
                PendingAttestations = metrics.PendingAttestations,
                DueSoonCount = metrics.DueSoonCount
            };
        }
    }
}
