/*
 * Counts a user's trainings in three groups, assigned, completed and pending, each split across
 * the same six categories: company, policy, procedure, course, Hippa course and Hippa policy. All
 * eighteen counts are plain ints that default to zero. This class does not derive pending from
 * assigned minus completed.
 */
namespace elralin.Application.Responses.UserResponses.UserTrainings;

public class UserTrainingAnalyticsResponse
{
    public int AssignedCompany { get; set; }
    public int AssignedPolicy { get; set; }
    public int AssignedProcedure { get; set; }
    public int AssignedCourse { get; set; }
    public int AssignedHippaCourse { get; set; }
    public int AssignedHippaPolicy { get; set; }

    public int CompletedCompany { get; set; }
    public int CompletedPolicy { get; set; }
    public int CompletedProcedure { get; set; }
    public int CompletedCourse { get; set; }
    public int CompletedHippaCourse { get; set; }
    public int CompletedHippaPolicy { get; set; }

    public int PendingCompany { get; set; }
    public int PendingPolicy { get; set; }
    public int PendingProcedure { get; set; }
    public int PendingCourse { get; set; }
    public int PendingHippaCourse { get; set; }
    public int PendingHippaPolicy { get; set; }
}
