/*
 * Extension that turns one learner's group of assigned training modules into a progress row. Name
 * and status come from the shared AssignedTraining, and the percentage comes from the module
 * statuses. Start and completion times are moved into the given timezone and then formatted with
 * the given date and time formats.
 */
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Shared.Extensions;
using elralin.Shared.Enums.Training;

namespace elralin.Application.Services.AdminServices.TrainingServices;

/// <summary>
/// One learner's progress row from that learner's assigned modules.
/// </summary>
public static class TrainingProgressExtension
{
    public static TrainingProgressListResponse? ProgressResponse(this IGrouping<Guid, AssignedTrainingModule> modules,
        string? timezone, string? dateFormat, string? timeFormat)
    {
        // The first module's AssignedTraining stands for the whole group, so all modules of a
        // group are taken to share it.
        var assignedTraining = modules.First().AssignedTraining;
        if (assignedTraining?.AssignedTo is null) return null;

        var total = modules.Count();
        var completed = modules.Count(m => m.Status == TrainingProgressStatus.Completed);
        // When the training has no start time, the earliest module start is used instead. Min
        // skips null starts and gives null when no module has started.
        var startedAt = ToLocal(assignedTraining.StartedAt ?? modules.Min(m => m.StartedAt), timezone);
        var completedAt = ToLocal(assignedTraining.CompletedAt, timezone);

        // The percentage uses integer division, so 2 of 3 completed gives 66. When both formats
        // are null, the combined format trims to "" and ToString falls back to its default
        // pattern.
        return new TrainingProgressListResponse
        {
            TraineeName = $"{assignedTraining.AssignedTo.FirstName} {assignedTraining.AssignedTo.LastName}".Trim(),
            Status = assignedTraining.ProgressStatus.GetDisplayName(),
            Percentage = total == 0 ? 0 : completed * 100 / total,
            StartedAt = startedAt?.ToString($"{dateFormat} {timeFormat}".Trim()),
            StartedAtDate = startedAt?.ToString(dateFormat),
            StartedAtTime = startedAt?.ToString(timeFormat),
            CompletedAt = completedAt?.ToString($"{dateFormat} {timeFormat}".Trim()),
            CompletedAtDate = completedAt?.ToString(dateFormat),
            CompletedAtTime = completedAt?.ToString(timeFormat),
        };
    }

    /// <summary>
    /// Returns the value unchanged when it is null, the timezone is blank, or the system does not
    /// know the id. SpecifyKind marks the value as UTC, so ConvertTimeFromUtc accepts it whatever
    /// Kind it was loaded with.
    /// </summary>
    private static DateTime? ToLocal(DateTime? utc, string? timezone)
    {
        if (utc is null || string.IsNullOrWhiteSpace(timezone)) return utc;
        return TimeZoneInfo.TryFindSystemTimeZoneById(timezone, out var zone)
            ? TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc.Value, DateTimeKind.Utc), zone)
            : utc;
    }
}
