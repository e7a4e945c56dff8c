/*
 * One row of a questionnaire list: the assignment's id, a name plus first and last name, the
 * questionnaire id, the assignment time and the status.
 */
using elralin.Shared.Enums;

namespace elralin.Application.Responses
{
    public class QuestionnaireListResponse
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Guid QuestionnaireId { get; set; }
        public DateTime? AssignedAt { get; set; }
        public AssignedQuestionnaireStatusEnum Status { get; set; }
    }
}
