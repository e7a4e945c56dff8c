/*
 * HIPAA source kinds UploadedFile (0), UrlLink (1) or TextNoteOnly (2), with display names.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum HipaaSourceTypeEnum
    {
        [Display(Name = "Uploaded File")]
        UploadedFile,
        [Display(Name = "URL Link")]
        UrlLink,
        [Display(Name = "Text Note Only")]
        TextNoteOnly,
    }
}
