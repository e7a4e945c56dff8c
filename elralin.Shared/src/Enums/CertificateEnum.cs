/*
 * Certificate designs numbered 0 to 3. The Display names hold the spaced titles, such as Classic
 * Formal for ClassicFormal.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum CertificateEnum
    {
        [Display(Name = "Classic Formal")]
        ClassicFormal,
        [Display(Name = "Modern Minimal")]
        ModernMinimal,
        [Display(Name = "Educational Theme")]
        EducationalTheme,
        [Display(Name = "Corporate Template")]
        CorporateTemplate,
    }
}
