/*
 * Asset query choices. All is 0, the default, followed by five options named after asset fields.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum GetAllAssetsRequestQueryType
    {
        All,
        InventoryId,
        AssetName,
        Type,
        Locations,
        RiskLevel
    }
}
