/*
 * MFA prompt frequency; the 24-hour option is 0, which matches its "default" label.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums;

public enum MfaFrequencyEnum
{
    [Display(Name = "Require MFA once every 24 hours (default)")]
    OnceEvery24Hours = 0,

    [Display(Name = "Require MFA at every login")]
    EveryLogin = 1
}
