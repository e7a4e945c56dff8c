/*
 * Counts, for each of six category and status filters, how many distinct users have at least one
 * matching assigned-training item. The record carries only the four fields the filters read. Each
 * counter is an independent query over the same materialised list and counts user ids, not rows,
 * so a user matching a filter several times counts once. An empty input gives six zeros.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using elralin.Shared.Enums.Training;

namespace elralin.Infrastructure.Data.Repositories;

/// <summary>
/// Helper class for computing per-user training compliance counters.
/// </summary>
internal static class DashboardCategoryCountHelper
{
    /// <summary>
    /// Item used for counting: category, progress, attestation state and assigned user.
    /// </summary>
    public record AssignedTrainingComplianceItem(
        TrainingCategoryEnum Category,
        TrainingProgressStatus Progress,
        AttestationStatusEnum Attestation,
        Guid AssignedToId);

    /// <summary>
    /// Compute per-user counts given an enumerable of assigned training items.
    /// </summary>
    public static (
        int AssignedNotStarted,
        int AssignedInProgress,
        int AssignedCompleted,
        int ExpiredNotStarted,
        int ExpiredInProgress,
        int ExpiredCompleted)
        GetUserComplianceCounts(IEnumerable<AssignedTrainingComplianceItem> list)
    {
        // The input is enumerated six times below, so it is materialised once to keep a lazy
        // source from being re-evaluated on every counter.
        var assigned = list.ToList();

        // Each filter reads only Category together with Progress or Attestation. For example, user
        // A with two unfinished AdHoc items and user B with one gives AssignedInProgress = 2.
        // ExpiredNotStarted counts users with an unfinished AutoAssignmentRule item, and
        // ExpiredCompleted counts users with a RoleBased item awaiting signature.
        return (
            AssignedNotStarted: assigned
                .Where(x => x.Category == TrainingCategoryEnum.None && x.Progress == TrainingProgressStatus.NotStarted)
                .Select(x => x.AssignedToId)
                .Distinct()
                .Count(),
            AssignedInProgress: assigned
                .Where(x => x.Category == TrainingCategoryEnum.AdHoc && x.Progress != TrainingProgressStatus.Completed)
                .Select(x => x.AssignedToId)
                .Distinct()
                .Count(),
            AssignedCompleted: assigned
                .Where(x => x.Category == TrainingCategoryEnum.RoleBased && x.Progress != TrainingProgressStatus.Completed)
                .Select(x => x.AssignedToId)
                .Distinct()
                .Count(),
            ExpiredNotStarted: assigned
                .Where(x => x.Category == TrainingCategoryEnum.AutoAssignmentRule && x.Progress != TrainingProgressStatus.Completed)
                .Select(x => x.AssignedToId)
                .Distinct()
                .Count(),
            ExpiredInProgress: assigned
                .Where(x => x.Category == TrainingCategoryEnum.AdHoc && x.Attestation == AttestationStatusEnum.SigningToBeCompleted)
                .Select(x => x.AssignedToId)
                .Distinct()
                .Count(),
            ExpiredCompleted: assigned
                .Where(x => x.Category == TrainingCategoryEnum.RoleBased && x.Attestation == AttestationStatusEnum.SigningToBeCompleted)
                .Select(x => x.AssignedToId)
                .Distinct()
                .Count()
        );
    }
}
