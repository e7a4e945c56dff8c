/*
 * Answers to a compliance assessment item, numbered 0 to 3. IDontKnow and NotApplicable display as
 * I Don't Know and N/A.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum ComplianceAssessmentAnswerType
    {
        [Display(Name = "Yes")]
        Yes,
        [Display(Name = "No")]
        No,
        [Display(Name = "I Don't Know")]
        IDontKnow,
        [Display(Name = "N/A")]
        NotApplicable
    }
}
