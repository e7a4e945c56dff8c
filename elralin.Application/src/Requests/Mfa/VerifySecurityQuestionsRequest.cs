/*
 * Carries answers, each tied to a UserSecurityQuestionId. The list starts empty rather than null,
 * and nothing here validates it.
 */
using System.Collections.Generic;

namespace elralin.Application.Requests.Mfa
{
    public class VerifySecurityQuestionsRequest
    {
        public List<SecurityAnswerInput> Answers { get; set; } = new List<SecurityAnswerInput>();
    }

    public class SecurityAnswerInput
    {
        public Guid UserSecurityQuestionId { get; set; }
        public string Answer { get; set; } = string.Empty;
    }
}
