/*
 * Carries a list of items, each with an optional question ID, a free-text question and an answer.
 * The list starts empty, and nothing here validates it.
 */
using System.Collections.Generic;

namespace elralin.Application.Requests.Mfa
{
    public class SaveSecurityQuestionsRequest
    {
        public List<SecurityQuestionAnswerItem> Questions { get; set; } = new List<SecurityQuestionAnswerItem>();
    }

    public class SecurityQuestionAnswerItem
    {
        public Guid? QuestionId { get; set; }
        public string CustomQuestion { get; set; }
        public string Answer { get; set; } = string.Empty;
    }
}
