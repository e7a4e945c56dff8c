/*
 * Gives one inventory location's id and optional name.
 */
using System;

namespace elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance
{
    public class InventoryLocationResponse
    {
        public Guid Id { get; set; }
        public string? Name { get; set; }
    }
}
