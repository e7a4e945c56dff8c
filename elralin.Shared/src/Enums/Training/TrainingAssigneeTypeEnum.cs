/*
 * Assignee target for a training, numbered 0 to 3; unlike PolicyAssigneeTypeEnum it has no None
 * member, so 0 means User.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.Training
{
    public enum TrainingAssigneeTypeEnum
    {
        [Display(Name = "User")]
        User = 0,
        [Display(Name = "Team")]
        Team = 1,
        [Display(Name = "Department")]
        Department = 2,
        [Display(Name = "Location")]
        Location = 3,
    }
}
