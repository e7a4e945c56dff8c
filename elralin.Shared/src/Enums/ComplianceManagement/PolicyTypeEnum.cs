/*
 * Policy origin values: Created (0) or Uploaded (1).
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum PolicyTypeEnum
    {
        Created,
        Uploaded
    }
}
