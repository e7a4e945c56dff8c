/*
 * Holds the fields for updating an inventory item. ValidateAsync runs
 * UpdateInventoryRequestValidator, which checks only Id, Name and Email, so the other fields pass
 * unchecked.
 */
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Messages;
using System;
using System.Collections.Generic;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;

public class UpdateInventoryRequest : BaseRequestWithValidation
{
    public Guid Id { get; set; }
    public int? InventoryId { get; set; }

    /// <summary>
    /// Starts empty, so a request that never sets Name fails the validator's NotEmpty rule.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    public string EstimatedRecords { get; set; }

    public ICollection<Guid> InventoryLocationIds { get; set; }

    public InventoryTypes InventoryType { get; set; }

    public string DataStored { get; set; }

    public RiskLevel RiskLevel { get; set; }


    public string Email { get; set; }

    public string FirstName { get; set; }

    public string LastName { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await new UpdateInventoryRequestValidator().ValidateAsync(this);
    }
}
