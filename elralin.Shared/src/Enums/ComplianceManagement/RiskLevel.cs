/*
 * Risk levels ordered Low (0), Medium (1), High (2), without display names.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum RiskLevel
    {
        Low, 
        Medium, 
        High 
    }
}
