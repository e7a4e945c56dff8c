/*
 * Shapes a learning path's trainings for an admin detail view. Each training lists its assessments
 * with total and obtained scores, attempt count, time taken as text and a status string.
 */
namespace elralin.Application.Responses.AdminResponses
{
    public class AdminLearningPathDetailTrainingList
    {
        public Guid id { get; set; }
        public string Title { get; set; }
        public string Status { get; set; }
        public ICollection<AdminLearningPathDetailTrainingAssessmentList> Assessments { get; set; }
    }

    public class AdminLearningPathDetailTrainingAssessmentList
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public int TotalScore { get; set; }
        public int ObtainedScore { get; set; }
        public int Attempt { get; set; }
        public string TimeTaken { get; set; }
        public string Status { get; set; }
    }
}
