using elralin.Domain.Interfaces;

namespace elralin.Domain.Entities.ServiceProviderAggregate;

/// <summary>
/// Domain event emitted when an agreement is sent to a service provider's recipient.
/// </summary>
public record AgreementAssigned(Agreement Agreement, string Email) : IDomainEvent;
