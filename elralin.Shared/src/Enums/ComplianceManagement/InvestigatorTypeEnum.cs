/*
 * Investigator roles, with All at 0 as the default, followed by three officer roles.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum InvestigatorTypeEnum
    {
        All,
        ComplianceOfficer,
        SecurityOfficer,
        PrivacyOfficer
    }
}
