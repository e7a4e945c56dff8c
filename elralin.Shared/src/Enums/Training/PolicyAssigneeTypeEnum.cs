/*
 * Who a policy is assigned to; None is 0, so an unassigned value means no assignee type.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.Training
{
    public enum PolicyAssigneeTypeEnum
    {
        [Display(Name = "None")]
        None = 0,
        [Display(Name = "User")]
        User = 1,
        [Display(Name = "Team")]
        Team = 2,
        [Display(Name = "Department")]
        Department = 3,
    }
}
