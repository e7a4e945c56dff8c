/*
 * HIPAA document state: Active (0, the default) or Inactive (1).
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum HipaaDocumentStatusEnum
    {
        [Display(Name = "Active")]
        Active,
        [Display(Name = "Inactive")]
        Inactive
    }
}
