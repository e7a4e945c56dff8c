/*
 * Local data storage choice: None (0) or Yes (1), with descriptive display names.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum LocalDataStorageEnum
    {
        [Display(Name = "None - no persistent local data")]
        None,
        [Display(Name = "Yes - local files or exports may be stored")]
        Yes
    }
}
