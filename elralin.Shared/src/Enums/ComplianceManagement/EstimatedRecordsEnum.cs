/*
 * Estimate of affected record counts in two buckets around 500, with a Display label for each
 * bucket.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum EstimatedRecordsEnum
    {
        [Display(Name = "Less than 500 records")]
        LessThan500 = 0,

        [Display(Name = "More than 500 records")]
        FiveHundredOrMore = 1
    }
}
