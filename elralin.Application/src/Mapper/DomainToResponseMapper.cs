/*
 * Scoring helpers in a partial AutoMapper profile turn asset attributes into small integers. Each
 * is private, static and pure, with no shared state, so they can be called in any order. Enum
 * lookups give 0 to 2 points for sensitivity, device storage, record volume and operational
 * impact. The safeguards check returns 0, -3 or -6 depending on how many security controls an
 * asset has.
 */
using AutoMapper;
using elralin.Domain.Entities.AdminPanel.OrganizationManagement;
using elralin.Domain.Entities.ComplianceManagement;
using elralin.Domain.Entities.ComplianceManagement.GDPR_Compliance;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.ComplianceManagement.VendorAgreement;
using elralin.Domain.Entities.EmployeeManagement;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Responses.AdminPanel;
using elralin.Shared.Responses.AdminPanel.OrganizationManagement;
using elralin.Shared.Responses.ComplianceManagement.DPIA_Compliance;
using elralin.Shared.Responses.ComplianceManagement.GDPR_Compliance;
using elralin.Shared.Responses.ComplianceManagement.HIPPA_Compliance;

namespace elralin.Application.Mapper
{
    public partial class DomainToResponseMapper : Profile
    {
        // ------------------------------------------------------------------ //
        //  SCORING METHODS                                                    //
        // ------------------------------------------------------------------ //

        private static int GetDataSensitivityScore(DataSensitivityEnum dataSensitivity)
        {
            // SensitivePersonalInformation and any unlisted value both score 1, so only highly
            // sensitive data reaches 2.
            switch (dataSensitivity)
            {
                case DataSensitivityEnum.SensitivePersonalInformation: return 1;
                case DataSensitivityEnum.HighlySensitivePersonalInformation: return 2;
                default: return 1;
            }
        }

        private static int GetLocalStorageScore(LocalDataStorageEnum localDataStorage)
        {
            // Only temporary cached device storage scores 1; no device storage and any unlisted
            // value score 0.
            switch (localDataStorage)
            {
                case LocalDataStorageEnum.NoDeviceLevelStorage: return 0;
                case LocalDataStorageEnum.TemporaryCachedDeviceLevelStorage: return 1;
                default: return 0;
            }
        }

        private static int GetRecordExposureScore(EstimatedRecordsEnum? estimatedRecords)
        {
            // A missing estimate scores 1, the same as fewer than 1000 records.
            if (!estimatedRecords.HasValue) return 1;
            switch (estimatedRecords.Value)
            {
                case EstimatedRecordsEnum.LessThan1000Records: return 1;
                case EstimatedRecordsEnum.MoreThan1000Records: return 2;
                default: return 1;
            }
        }

        /// <summary>
        /// The result is never positive, so adding it can only lower a total or leave it unchanged.
        /// </summary>
        private static int GetSafeguardsAdjustment(Asset asset)
        {
            // AssetTypeId 1 is judged on a six-item access-control checklist; every other id uses
            // an eight-item device checklist.
            if (asset.AssetTypeId == 1)
            {
                // Lacking any of MFA, role-based least privilege, audit logging or policy
                // governance gives 0 before any counting.
                if (!asset.IsMultiFactorAuthenticationRequired || !asset.IsRoleBasedAccessLeastPrivilegeEnforced ||
                    !asset.IsAuditLoggingEnabled || !asset.IsAccessGovernedByOrganizationalPolicies)
                    return 0;

                // Past the gate, four controls are already true, so met ranges from 4 to 6. For
                // example, unique accounts present but no session timeout gives met = 5, which
                // rules out -6.
                int met = 0;
                if (asset.IsUniqueUserAccountRequired) met++;
                if (asset.IsRoleBasedAccessLeastPrivilegeEnforced) met++;
                if (asset.IsMultiFactorAuthenticationRequired) met++;
                if (asset.IsSessionTimeoutAutomaticLogoutEnforced) met++;
                if (asset.IsAuditLoggingEnabled) met++;
                if (asset.IsAccessGovernedByOrganizationalPolicies) met++;

                if (met == 6 && asset.OperationalImpact == OperationalImpactEnum.StandardBusinessUse)
                    return -6;
                // MFA and role-based access are already guaranteed here, so this reduces to
                // industry-specific impact. LifeCriticalMission always yields 0.
                if (met >= 4 && asset.IsMultiFactorAuthenticationRequired &&
                    asset.IsRoleBasedAccessLeastPrivilegeEnforced &&
                    asset.OperationalImpact == OperationalImpactEnum.IndustrySpecificWorkflows)
                    return -3;
                return 0;
            }
            else
            {
                // A device needs disk encryption and MFA, plus least privilege or antivirus/EDR,
                // so met is at least 3 after this gate.
                if (!asset.IsFullDiskEncryptionEnabled || !asset.IsMultiFactorAuthenticationRequired ||
                    (!asset.IsLeastPrivilegeEnforced && !asset.IsAntivirusOrEDRRunning))
                    return 0;

                int met = 0;
                if (asset.IsUniqueUserAccountRequired) met++;
                if (asset.IsLeastPrivilegeEnforced) met++;
                if (asset.IsMultiFactorAuthenticationRequired) met++;
                if (asset.IsFullDiskEncryptionEnabled) met++;
                if (asset.IsAutomaticOSUpdatesEnabled) met++;
                if (asset.IsAntivirusOrEDRRunning) met++;
                if (asset.IsAutomaticScreenLockEnabled) met++;
                if (asset.IsRemoteWipeOrMDMConfigured) met++;

                // Seven of eight controls with standard business use falls through to 0, because
                // the -3 rule needs industry-specific impact.
                if (met == 8 && asset.OperationalImpact == OperationalImpactEnum.StandardBusinessUse)
                    return -6;
                if (met >= 5 && asset.IsFullDiskEncryptionEnabled && asset.IsMultiFactorAuthenticationRequired &&
                    asset.OperationalImpact == OperationalImpactEnum.IndustrySpecificWorkflows)
                    return -3;
                return 0;
            }
        }

        private static int GetOperationalImpactScore(OperationalImpactEnum operationalImpact)
        {
            // The score rises with impact, from 0 to 2; an unlisted value scores 0.
            switch (operationalImpact)
            {
                case OperationalImpactEnum.StandardBusinessUse: return 0;
                case OperationalImpactEnum.IndustrySpecificWorkflows: return 1;
                case OperationalImpactEnum.LifeCriticalMission: return 2;
                default: return 0;
            }
        }
    }
}
