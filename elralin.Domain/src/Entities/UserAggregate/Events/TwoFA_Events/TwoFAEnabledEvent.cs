using MediatR;
using elralin.Domain.Interfaces;

namespace elralin.Domain.Entities.UserAggregate.Events.TwoFA_Events;

/// <summary>
/// Both events carry the affected user and the token as one payload.
/// </summary>
public record TwoFAEnabled(User User, Token Token): IDomainEvent; // Triggered only when 2FA is enabled successfully
public record TwoFADisabled(User User, Token Token): IDomainEvent; // Triggered only when 2FA is disabled successfully
