/*
 * Summarizes an asset for list rows: a subset of the AssetDetailResponse fields, with
 * classification and risk held as text, plus locations and audit fields.
 */
using System;
using System.Collections.Generic;

namespace elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance
{
    public class AssetResponse
    {
        public Guid Id { get; set; }
        public int? InventoryId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string AssetType { get; set; } = string.Empty;

        public List<AssetLocationResponse> Locations { get; set; } = new();
        public string? HardwareType { get; set; }
        public string? HardwareTypeOtherText { get; set; }
        public string? ResponsibleUserName { get; set; }
        public string? SoftwareSystemType { get; set; }
        public string? SoftwareSystemTypeOtherText { get; set; }
        /// <summary>
        /// With Newtonsoft.Json, this attribute writes HostingEnvironment as null even when
        /// serializer settings ignore nulls, so the key is present in every serialized row; the
        /// other nullable fields follow the serializer's settings.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Include)]
        public string? HostingEnvironment { get; set; }
        public string? VendorSystemOwnerName { get; set; }
        public string? SystemOwnershipType { get; set; }
        public string? HipaaAgreementStatus { get; set; }
        public string RiskLevel { get; set; } = string.Empty;
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        public Guid CreatedById { get; set; }
        public string? CreatedByName { get; set; }
    }
}
