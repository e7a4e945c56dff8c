/*
 * Output shape for one inventory record, with no logic of its own: identifiers, record estimate,
 * type, stored data, risk level, contact names, locations and audit fields.
 */
using System;
using System.Collections.Generic;

namespace elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance
{
    /// <summary>
    /// Inventory row as the mapper fills it from Inventory, with its type, risk level and locations.
    /// </summary>
    public class InventoryResponse
    {
        public Guid Id { get; set; }
        /// <summary>
        /// A nullable number kept beside the Guid Id.
        /// </summary>
        public int? InventoryId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? EstimatedRecords { get; set; }
        public int InventoryTypeId { get; set; }
        public string? InventoryTypeName { get; set; }
        public string? DataStored { get; set; }
        public string? RiskLevelName { get; set; }
        public string? Email { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        /// <summary>
        /// Starts as an empty list, so a row without locations has an empty list rather than null.
        /// </summary>
        public List<InventoryLocationResponse> InventoryLocations { get; set; } = new();
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        public Guid CreatedById { get; set; }
        public string? CreatedByName { get; set; }
    }
}
