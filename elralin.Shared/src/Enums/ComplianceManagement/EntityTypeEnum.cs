/*
 * Entity kinds Policy (0) or Incident (1), without display names.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum EntityTypeEnum
    {
        Policy,
        Incident
    }
}
