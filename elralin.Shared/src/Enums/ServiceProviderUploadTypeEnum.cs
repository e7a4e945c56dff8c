/*
 * Upload kinds Create (0), Upload (1) and LinkAgreement (2), the last shown as Link.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum ServiceProviderUploadTypeEnum
    {
        [Display(Name = "Create")]
        Create,
        [Display(Name = "Upload")]
        Upload,
        [Display(Name = "Link")]
        LinkAgreement,
    }
}
