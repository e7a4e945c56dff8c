/*
 * Defines the questionnaire shapes returned to callers, each splitting questions into risk,
 * technical, process and people groups. The list form gives only ids, titles and positions. The
 * detailed form adds assignment time, status and answers as text. The public form also names who
 * assigned the questionnaire and to whom, gives the service provider, and adds each question's
 * position and comment.
 */
using elralin.Shared.Enums;

namespace elralin.Application.Responses
{
    /// <summary>
    /// Each group lists questions by id, title and Index only, with no answers.
    /// </summary>
    public class GetAllQuestionnaireResposne
    {
        public ICollection<GetAllQuestionnaireGroupResponse> RiskQuestions { get; set; }
        public ICollection<GetAllQuestionnaireGroupResponse> TechnicalQuestions { get; set; }
        public ICollection<GetAllQuestionnaireGroupResponse> ProcessQuestions { get; set; }
        public ICollection<GetAllQuestionnaireGroupResponse> PeopleQuestions { get; set; }
    }

    public class GetAllQuestionnaireGroupResponse
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public int Index { get; set; }
    }

    public class GetQuestionnaireResponse
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public DateTime? AssignedAt { get; set; }
        public AssignedQuestionnaireStatusEnum Status { get; set; }
        public ICollection<GetQuestionnaireQuestionResponse> RiskQuestions { get; set; }
        public ICollection<GetQuestionnaireQuestionResponse> TechnicalQuestions { get; set; }
        public ICollection<GetQuestionnaireQuestionResponse> ProcessQuestions { get; set; }
        public ICollection<GetQuestionnaireQuestionResponse> PeopleQuestions { get; set; }
    }

    /// <summary>
    /// Answer is text here, whereas AnswerAssignedQuestionRequest submits it as a PublicAnswerType
    /// value.
    /// </summary>
    public class GetQuestionnaireQuestionResponse
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Answer { get; set; }
    }


    /// <summary>
    /// Unlike GetQuestionnaireResponse, this form carries the assignee and assigner names, the
    /// ServiceProviderId, and each question's Index and Comment.
    /// </summary>
    public class PubQuestionnaireResponse
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string AssignedTo { get; set; }
        public string AssignedBy { get; set; }
        public DateTime? AssignedAt { get; set; }
        public AssignedQuestionnaireStatusEnum Status { get; set; }
        public Guid ServiceProviderId { get; set; }
        public ICollection<PubQuestionnaireQuestionResponse> RiskQuestions { get; set; }
        public ICollection<PubQuestionnaireQuestionResponse> TechnicalQuestions { get; set; }
        public ICollection<PubQuestionnaireQuestionResponse> ProcessQuestions { get; set; }
        public ICollection<PubQuestionnaireQuestionResponse> PeopleQuestions { get; set; }
    }

    public class PubQuestionnaireQuestionResponse
    {
        public Guid Id { get; set; }
        public int Index { get; set; }
        public string Title { get; set; }
        public string Answer { get; set; }
        public string Comment { get; set; }
    }
}
