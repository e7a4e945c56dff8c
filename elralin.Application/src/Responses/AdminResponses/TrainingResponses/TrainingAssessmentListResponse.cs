/*
 * Reports trainee assessment results for a training in two shapes. Advance results nest per-module
 * scores, and each module holds its attempts; simple results list the attempts directly.
 * TrainingAssessmentListResponse returns both lists flat, and
 * TrainingAssessmentListWithVersionResponse groups each kind under a Version string. Every level
 * repeats a total score, an obtained score and a status string.
 */
namespace elralin.Application.Responses.AdminResponses.TrainingResponses;

public class TrainingAssessmentListResponse
{
    /// <summary>
    /// Both lists start as null and must be assigned before the response is serialised.
    /// </summary>
    public IList<AdvanceTrainingAssessmentListResponse> AdvanceAssessments { get; set; } = null!;
    public IList<SimpleTrainingAssessmentListResponse> SimpleAssessments { get; set; } = null!;
}

public class TrainingAssessmentListWithVersionResponse
{
    public IList<AdvanceTrainingAssessmentWithVersionListResponse> AdvanceAssessmentsWithVersion { get; set; } = null!;
    public IList<SimpleTrainingAssessmentWithVersionListResponse> SimpleAssessmentWithVersion { get; set; } = null!;
}


public class SimpleTrainingAssessmentWithVersionListResponse
{
    public string Version { get; set; } = default!;
    public IList<SimpleTrainingAssessmentListResponse> SimpleAssessments { get; set; }  = null!;
}
public class AdvanceTrainingAssessmentWithVersionListResponse
{
    /// <summary>
    /// Version has no initializer here, while the simple wrapper sets it to default!, which for a
    /// string is also null.
    /// </summary>
    public string Version { get; set; }
    public IList<AdvanceTrainingAssessmentListResponse> AdvanceAssessments { get; set; } = null!;
}
public class AdvanceTrainingAssessmentListResponse
{
    public string TraineeName { get; set; } = null!;

    public int TotalScore { get; set; }

    public int TotalObtainedScore { get; set; }

    public string Status { get; set; } = null!;
    /// <summary>
    /// Each row also has its own Version, and nothing here checks that it matches the wrapper's.
    /// </summary>
    public string Version { get; set; }
    //navigationProperties
    public ICollection<TrainingAssessmentModulesResponse> Modules { get; set; } = new List<TrainingAssessmentModulesResponse>();
}

public class SimpleTrainingAssessmentListResponse
{
    public string TraineeName { get; set; } = null!;

    public int TotalScore { get; set; }

    public int TotalObtainedScore { get; set; }

    public string Status { get; set; } = null!;
    public string Version { get; set; }

    //navigationProperties
    public ICollection<TrainingAssessmentAttemptsResponse> Attempts { get; set; } = null!;
}

public class TrainingAssessmentModulesResponse
{
    public string ModuleName { get; set; } = string.Empty;

    public int TotalScore { get; set; }

    public int ObtainedScore { get; set; }

    public string Status { get; set; } = null!;

    //NavigationProperties
    public ICollection<TrainingAssessmentAttemptsResponse> Attempts { get; set; } = null!;
}

public class TrainingAssessmentAttemptsResponse
{
    public string AssessmentName { get; set; } = string.Empty;

    public int TotalScore { get; set; }

    public int ObtainedScore { get; set; }

    /// <summary>
    /// AttemptNo numbers the attempts within a row. TimeTaken is text, and every string in this
    /// class defaults to empty rather than null.
    /// </summary>
    public int AttemptNo { get; set; }

    public string TimeTaken { get; set; } = string.Empty;

    public string Status { get; set; } = string.Empty;
}
