/*
 * Questionnaire categories: Risks (0) and three control kinds, technical (1), process (2) and
 * people (3), each with a display name.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum QuestionnaireTypeEnum
    {
        [Display(Name = "Risks")]
        Risks,
        [Display(Name = "Technical Controls")]
        TechnicalControls,
        [Display(Name = "Process Controls")]
        ProcessControls,
        [Display(Name = "People Controls")]
        PeopleControls
    }
}
