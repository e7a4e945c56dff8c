/*
 * Training categories numbered 0 to 6, each with a Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.Training
{
    public enum TrainingCategoryEnum
    {
        [Display(Name = "Company")]
        Company = 0,
        [Display(Name = "Policies")]
        Policies = 1,
        [Display(Name = "Procedures")]
        Procedures = 2,
        [Display(Name = "Courses")]
        Courses = 3,
        /// <summary>
        /// The three Hippa members, 4 to 6, parallel Courses, Policies and Procedures; their
        /// Display names match the identifiers without spaces.
        /// </summary>
        [Display(Name = "HippaCourses")]
        HippaCourses = 4,
        [Display(Name = "HippaPolicies")]
        HippaPolicies = 5,
        [Display(Name = "HippaProcedures")]
        HippaProcedures = 6
    }
}
