/*
 * Data sensitivity levels ordered from None (0) up to HighlySensitivePHI (3), so a larger value
 * means more sensitive data. The Display names carry the full descriptions.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum DataClassificationEnum
    {
        [Display(Name = "None (no business or patient data)")]
        None,
        [Display(Name = "Business-sensitive only (no PHI/PII)")]
        BusinessSensitiveOnly,
        [Display(Name = "Standard PHI/PII")]
        StandardPHI,
        [Display(Name = "Highly sensitive PHI (e.g., behavioral health, HIV, SUD, reproductive)")]
        HighlySensitivePHI
    }
}
