/*
 * Kinds of notification deadline: individual, OCR and media, numbered 0 to 2 with Display labels.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum DeadlineTypeEnum
    {
        [Display(Name = "Individual Notification")]
        IndividualNotification = 0,

        [Display(Name = "OCR Notification")]
        OcrNotification = 1,

        [Display(Name = "Media Notification")]
        MediaNotification = 2
    }
}
