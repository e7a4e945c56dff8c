/*
 * Answer choices Yes (0), No (1) and NotSure (2), shown as Not Sure.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum PublicAnswerType
    {
        [Display(Name = "Yes")]
        Yes,
        [Display(Name = "No")]
        No,
        [Display(Name = "Not Sure")]
        NotSure,
    }
}
