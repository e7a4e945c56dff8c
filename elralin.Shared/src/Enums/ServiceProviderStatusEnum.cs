/*
 * Service provider state: Invited (0, the default) or Accepted (1).
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum ServiceProviderStatusEnum
    {
        [Display(Name = "Invited")]
        Invited,
        [Display(Name = "Accepted")]
        Accepted
    }
}
