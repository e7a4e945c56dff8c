using elralin.Domain.Interfaces;

namespace elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;

/// <summary>
/// Domain event emitted when an assessment instance is assigned to a vendor.
/// </summary>
public record VendorAssessmentAssigned(ComplianceAssessmentInstance Instance, string RecipientEmail) : IDomainEvent
{
}
