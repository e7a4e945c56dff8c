/*
 * Selects which criterion a compliance officer query uses; All sits at 0, so an unset value equals
 * All, and the other four name specific criteria.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum ComplianceOfficerQueryTypeEnum
    {
        [Display(Name = "All")]
        All = 0,

        [Display(Name = "Role Type")]
        RoleType = 1,

        [Display(Name = "Description")]
        Description = 2,

        [Display(Name = "Primary Officer")]
        PrimaryOfficer = 3,

        [Display(Name = "Secondary Officer")]
        SecondaryOfficer = 4
    }
}
