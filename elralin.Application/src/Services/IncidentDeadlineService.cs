/*
 * Builds the deadline records for an incident after a determination and grades how close each
 * deadline is. CreateDeadlinesAsync derives one to three IncidentDeadline rows from the
 * determination date and the affected-individual count. It replaces the incident's existing rows
 * with them in one save, and RecalculateDeadlinesAsync simply reruns it. GetIncidentDeadlinesAsync
 * pairs each loaded row with a DeadlineStatus computed by GetDeadlineStatus against today's UTC
 * date. MarkDeadlineCompletedAsync flags a single row as done.
 */
using elralin.Shared.Abstractions;
using Microsoft.EntityFrameworkCore;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Services;

/// <summary>
/// Result of GetDeadlineStatus. Color is set there to Red, Yellow or Green, and DaysRemaining turns
/// negative once the deadline date has passed.
/// </summary>
public class DeadlineStatus
{
    public int DaysRemaining { get; set; }
    public string Color { get; set; } = "Green"; // "Red", "Yellow", or "Green"
    public string StatusMessage { get; set; } = string.Empty;
    public bool IsOverdue { get; set; }
}

public class IncidentDeadlineService : IAppService
{
    private readonly DatabaseContext _context;

    public IncidentDeadlineService(DatabaseContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Creates deadline records after determination is made
    /// </summary>
    public async Task CreateDeadlinesAsync(
        Guid incidentId,
        DateTime determinationDate,
        Guid parentId,
        int? affectedIndividualCount = null)
    {
        // A null, zero or negative count gives only the IndividualNotification record, 60 days
        // out. A count of 1 to 499 adds an OcrNotification due March 1 of the following year. A
        // count of 500 or more makes the OcrNotification due 60 days out and adds a
        // MediaNotification, also 60 days out. Every record stores parentId as its UserId.
        var deadlines = new List<IncidentDeadline>();

        // Reporting deadline (always applies): 60 days from determination
        var pipedaDeadline = new IncidentDeadline
        {
            IncidentId = incidentId,
            DeadlineType = DeadlineTypeEnum.IndividualNotification,
            DeadlineDate = determinationDate.AddDays(60),
            IsCompleted = false,
            AffectedIndividualCount = affectedIndividualCount,
            UserId = parentId,
            CreatedAt = DateTime.UtcNow
        };
        deadlines.Add(pipedaDeadline);

        // Annual Report Deadline (if breach affects 1+ individuals)
        if (affectedIndividualCount.HasValue && affectedIndividualCount.Value > 0)
        {
            DateTime annualReportDeadline;
            
            // For example, a count of 499 with a determination in year Y gives midnight on March 1
            // of Y+1, whatever the month. A count of 500 gives the determination date plus 60 days
            // and keeps its time of day.
            if (affectedIndividualCount.Value < 500)
            {
                // March 1 following determination date
                annualReportDeadline = new DateTime(determinationDate.Year + 1, 3, 1);
            }
            else
            {
                // 60 days from determination date
                annualReportDeadline = determinationDate.AddDays(60);
            }

            var annualReportRecord = new IncidentDeadline
            {
                IncidentId = incidentId,
                DeadlineType = DeadlineTypeEnum.OcrNotification,
                DeadlineDate = annualReportDeadline,
                IsCompleted = false,
                AffectedIndividualCount = affectedIndividualCount,
                UserId = parentId,
                CreatedAt = DateTime.UtcNow
            };
            deadlines.Add(annualReportRecord);

            // Reporting Threshold Deadline (if 500+ individuals)
            if (affectedIndividualCount.Value >= 500)
            {
                var thresholdDeadline = new IncidentDeadline
                {
                    IncidentId = incidentId,
                    DeadlineType = DeadlineTypeEnum.MediaNotification,
                    DeadlineDate = determinationDate.AddDays(60), // 60 days from determination
                    IsCompleted = false,
                    AffectedIndividualCount = affectedIndividualCount,
                    UserId = parentId,
                    CreatedAt = DateTime.UtcNow
                };
                deadlines.Add(thresholdDeadline);
            }
        }

        // Remove existing deadlines for this incident
        var existingDeadlines = await _context.IncidentDeadlines
            .Where(d => d.IncidentId == incidentId && !d.IsDeleted)
            .ToListAsync();
        // Existing non-deleted rows are removed rather than updated, and the removal and insertion
        // share the single SaveChangesAsync below. Any completion state on the old rows is
        // discarded with them.
        _context.IncidentDeadlines.RemoveRange(existingDeadlines);

        // Add new deadlines
        await _context.IncidentDeadlines.AddRangeAsync(deadlines);
        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Calculates deadline status with color and message
    /// </summary>
    public DeadlineStatus GetDeadlineStatus(DateTime deadlineDate)
    {
        var today = DateTime.UtcNow.Date;
        var deadlineDateOnly = deadlineDate.Date;
        // Only the date parts are compared, so time of day is ignored. The deadline's Date is
        // taken as stored, without any conversion to UTC.
        var daysRemaining = (deadlineDateOnly - today).Days;

        var status = new DeadlineStatus
        {
            DaysRemaining = daysRemaining,
            IsOverdue = daysRemaining < 0
        };

        // The day count maps to a status as follows: -1 or less is Red Overdue, 0 is Yellow Due
        // today, 1 to 30 is Yellow with the day count, and 31 or more is Green.
        if (daysRemaining < 0)
        {
            // Overdue - Red
            status.Color = "Red";
            status.StatusMessage = "Overdue";
        }
        else if (daysRemaining <= 30)
        {
            // Due soon (within 30 days) - Yellow
            status.Color = "Yellow";
            status.StatusMessage = daysRemaining == 0 
                ? "Due today" 
                : $"{daysRemaining} days remaining";
        }
        else
        {
            // More than 30 days - Green
            status.Color = "Green";
            status.StatusMessage = $"{daysRemaining} days remaining";
        }

        return status;
    }

    /// <summary>
    /// Gets all deadlines for an incident with their statuses
    /// </summary>
    public async Task<List<(IncidentDeadline deadline, DeadlineStatus status)>> GetIncidentDeadlinesAsync(Guid incidentId)
    {
        var deadlines = await _context.IncidentDeadlines
            .Where(d => d.IncidentId == incidentId && !d.IsDeleted)
            .OrderBy(d => d.DeadlineDate)
            .ToListAsync();

        // Statuses are computed in memory after the rows load, earliest deadline first. They
        // reflect the date at the time of the call and are never stored.
        return deadlines.Select(d => (
            deadline: d,
            status: GetDeadlineStatus(d.DeadlineDate)
        )).ToList();
    }

    /// <summary>
    /// Marks a deadline as completed
    /// </summary>
    public async Task MarkDeadlineCompletedAsync(Guid deadlineId, DateTime completedDate)
    {
        var deadline = await _context.IncidentDeadlines
            .FirstOrDefaultAsync(d => d.Id == deadlineId && !d.IsDeleted);

        // An unknown or soft-deleted Id is ignored without error. Completing a deadline that is
        // already completed overwrites its CompletedDate.
        if (deadline != null)
        {
            deadline.IsCompleted = true;
            deadline.CompletedDate = completedDate;
            deadline.UpdatedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Recalculates deadlines when determination date changes
    /// </summary>
    public async Task RecalculateDeadlinesAsync(
        Guid incidentId,
        DateTime newDeterminationDate,
        Guid parentId,
        int? affectedIndividualCount = null)
    {
        // Because this delegates to CreateDeadlinesAsync, recalculating rebuilds every deadline
        // from scratch and drops completion flags and dates already recorded.
        await CreateDeadlinesAsync(incidentId, newDeterminationDate, parentId, affectedIndividualCount);
    }
}
