/*
 * Carries the answer and comment a user gives for one question of an assigned questionnaire.
 */
using elralin.Shared.Enums;

namespace elralin.Application.Requests
{
    public class AnswerAssignedQuestionRequest
    {
        public Guid Id { get; set; }
        public Guid QuestionnaireId { get; set; }
        public PublicAnswerType Answer { get; set; }
        public string Comment { get; set; }
    }
}
