/*
 * Kinds of element placed on a certificate, numbered 0 to 5, each with a Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.Training
{
    public enum CertificateCoordinateType
    {
        /// <summary>
        /// Placeholder is 0 and is therefore the value of an unset field.
        /// </summary>
        [Display(Name = "Placeholder")]
        Placeholder = 0,
        [Display(Name = "Logo")]
        Logo = 1,
        [Display(Name = "Signature")]
        Signature = 2,
        [Display(Name = "Sub Text")]
        SubText = 3,
        [Display(Name = "Presentation Phrase")]
        PresentationPhrase = 4,
        [Display(Name = "Description")]
        Description = 5
    }
}
