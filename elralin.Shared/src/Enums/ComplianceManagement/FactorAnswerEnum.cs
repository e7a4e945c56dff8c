/*
 * Three-way answer choice with labels; Yes is 0, which is also the enum's default value.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum FactorAnswerEnum
    {
        [Display(Name = "Yes")]
        Yes = 0,

        [Display(Name = "No")]
        No = 1,

        [Display(Name = "Unsure")]
        Unsure = 2
    }
}
