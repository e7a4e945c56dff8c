/*
 * Summarises one assigned questionnaire: when it was assigned and sent, its status as both an enum
 * and display text, its answer progress and a link for viewing it.
 */
using elralin.Shared.Enums;

namespace elralin.Application.Responses
{
    public class AssignedQuestionnaireInfo
    {
        public Guid Id { get; set; }
        public DateTime? AssignedAt { get; set; }
        public DateTime? SentAt { get; set; }
        public AssignedQuestionnaireStatusEnum Status { get; set; }
        public string StatusDisplay { get; set; }
        public int TotalQuestions { get; set; }
        public int AnsweredQuestions { get; set; }
        public string ViewLink { get; set; }
    }
}
