/*
 * Inventory kinds: hardware is 0 and the default, and software is 1.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.ComplianceManagement
{
    public enum InventoryTypes
    {
        HardwareInventory,
        SoftwareInventory
    }
}
