/*
 * Attestation states numbered 0 to 5, with Display labels that differ from the identifiers; the
 * default value 0 is ExpiredAttested, not Pending.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.Training
{
    public enum AttestationStatusEnum
    {
        [Display(Name = "Expired (Attested)")]
        ExpiredAttested = 0,
        [Display(Name = "Expired (Un-Attested)")]
        ExpiredUnAttested = 1,
        [Display(Name = "Acknowledge")]
        Acknowledge = 2,
        [Display(Name = "Re-Attestation Required")]
        ReAttestationRequired = 3,
        [Display(Name = "Attested")]
        Attested = 4,
        [Display(Name = "Pending")]
        Pending = 5,
    }
}
