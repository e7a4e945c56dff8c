/*
 * Assessment publication states; Published is 0, so an unassigned value defaults to Published, not
 * Draft.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.Training
{
    public enum AssessmentVisibilityStatusEnum
    {
        [Display(Name = "Published")]
        Published = 0,
        [Display(Name = "Draft")]
        Draft = 1,
        [Display(Name = "Archived")]
        Archived = 2,
    }
}
