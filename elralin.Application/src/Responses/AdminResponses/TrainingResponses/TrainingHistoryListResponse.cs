/*
 * Lists the version history of a training. Each row has a version, revision type and summary,
 * re-assessment decision, publish time and publisher, status and deletion flag.
 */
using elralin.Shared.Enums.Training;

namespace elralin.Application.Responses.AdminResponses.TrainingResponses;

public class TrainingHistoryListResponse
{
    public Guid Id { get; set; }
    public string? Version { get; set; }

    public TrainingRevisionType RevisionType { get; set; }

    /// <summary>
    /// Declared nullable but initialised with null!, so it starts as null.
    /// </summary>
    public string? RevisionSummary { get; set; } = null!;

    public bool ReAssessmentDecision { get; set; }

    public string? PublishedAt { get; set; }
    public string? PublishedAtDate { get; set; }
    public string? PublishedAtTime { get; set; }

    public string? PublishedBy { get; set; }

    public TrainingStatusEnum Status { get; set; }

    public bool IsDeleted { get; set; }
}
