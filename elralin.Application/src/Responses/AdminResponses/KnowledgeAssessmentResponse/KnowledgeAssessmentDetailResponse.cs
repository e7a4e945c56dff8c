/*
 * Describes knowledge assessments for admin screens at two depths.
 * KnowledgeAssessmentDetailResponse gives settings, scoring and assignees, and
 * KnowledgeAssessmentDetailWithVerisionResponse pairs it with a version string.
 * KnowledgeAssessmentFullDetailResponse adds a description, retake delay, shuffle flag and split
 * creation timestamps, plus a tree of questions in which each question holds its answers. Nothing
 * here computes values, and members marked null! start as null, so whoever builds the response
 * must assign them before it is serialised.
 */
using elralin.Shared.Enums.Training;

namespace elralin.Application.Responses.AdminResponses.KnowledgeAssessmentResponse;

public class KnowledgeAssessmentDetailWithVerisionResponse
{
    public string Version { get; set; } = null!;
    public KnowledgeAssessmentDetailResponse KnowledgeAssessmentDetailResponse { get; set; } = null!;
}

public class KnowledgeAssessmentDetailResponse
{
    public Guid Id { get; set; }

    public string Title { get; set; }  = null!;

    public TrainingAssigneeTypeEnum AssigneeType { get; set; }

    public bool IsRetakeEnabled { get; set; }

    public int MaxAttemptCount { get; set; }

    public double PassingPercentage { get; set; }

    public int TotalScore { get; set; }

    /// <summary>
    /// AssigneeDetails starts as an empty list and is not null unless it is overwritten. Assignees
    /// and Categories below start as null.
    /// </summary>
    public ICollection<KnowledgeAssessmentUserDetailResponse> AssigneeDetails { get; set; } = new List<KnowledgeAssessmentUserDetailResponse>();

    public string CreatedByName { get; set; }  = null!;
    
    public ICollection<AssigneeListNameResponse> Assignees { get; set; } = null!;

    public ICollection<GetCategoryResponse> Categories { get; set; } = null!;

}


public class KnowledgeAssessmentFullDetailResponse
{
    public Guid Id { get; set; }

    public string Title { get; set; }  = null!;
    public string Description { get; set; }  = null!;
    public string Version { get; set; }  = null!;

    public TrainingAssigneeTypeEnum AssigneeType { get; set; }

    public bool IsRetakeEnabled { get; set; }

    public int MaxAttemptCount { get; set; }

    public double PassingPercentage { get; set; }

    public int TotalScore { get; set; }

    /// <summary>
    /// RetakeDelay is text, not a number or TimeSpan, so its format is set by whatever fills it.
    /// </summary>
    public string RetakeDelay { get; set; }  = null!;

    public bool ShuffleQuestionsAns { get; set; }



    public string CreatedByName { get; set; }  = null!;


    /// <summary>
    /// The creation moment is given three times as strings: in full, as a date part and as a time
    /// part. Nothing here keeps the three consistent.
    /// </summary>
    public string CreatedAt { get; set; } = null!;

    public string CreatedAtDate { get; set; }  = null!;

    public string CreatedAtTime { get; set; } = null!;


    public ICollection<AssigneeListNameResponse> Assignees { get; set; } = null!;
    public ICollection<KnowledgeAssessmentFullDetailQuestionList> Questions { get; set; } = null!;

    public ICollection<GetCategoryResponse> Categories { get; set; } = null!;

}


public class KnowledgeAssessmentFullDetailQuestionList
{
    public Guid Id { get; set; }

    public string Title { get; set; }  = null!;

    //Defines all correct answers (accepted answers)
    //the model is same if its a radio button, as it will only store single label
    public string AcceptedAnswerLabel { get; set; }  = null!;

    /// <summary>
    /// Score is a per-question int, and nothing here checks that the question scores add up to the
    /// assessment's TotalScore.
    /// </summary>
    public int Score { get; set; }

    public int Index { get; set; }

    public QuestionTypeEnum QuestionType { get; set; }

    public ICollection<KnowledgeAssessmentFullDetailAnswersList> Answers { get; set; } = null!;
}



public class KnowledgeAssessmentFullDetailAnswersList
{
    public Guid Id { get; set; }

    public string Title { get; set; }  = null!;
    public string Label { get; set; } = null!;
}
