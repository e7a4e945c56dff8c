/*
 * Industry of an organization, with six members from Healthcare at 0 to Other at 5; Healthcare is
 * also the default value.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum OrganizationIndustryEnum
    {
        [Display(Name = "Healthcare")]
        Healthcare = 0,

        [Display(Name = "Legal")]
        Legal = 1,

        [Display(Name = "Finance")]
        Finance = 2,

        [Display(Name = "Education")]
        Education = 3,

        [Display(Name = "Tech")]
        Tech = 4,

        [Display(Name = "Other")]
        Other = 5
    }
}
