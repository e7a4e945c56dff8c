/*
 * Splits breaches at 500 individuals by their labels: 499 falls under FewerThan500, and 500 falls
 * under FiveHundredOrMore.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum BreachSizeClassificationEnum
    {
        [Display(Name = "Fewer than 500 individuals affected")]
        FewerThan500 = 0,

        [Display(Name = "500 or more individuals affected")]
        FiveHundredOrMore = 1
    }
}
