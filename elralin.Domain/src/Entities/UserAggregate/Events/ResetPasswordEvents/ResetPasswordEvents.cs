/*
 * Domain events for the password reset flow: the request carries the user plus a Token, while
 * success carries only the user.
 */
using System.ComponentModel.DataAnnotations;
using elralin.Domain.Interfaces;

namespace elralin.Domain.Entities.UserAggregate.Events.ResetPasswordEvents;

[Display(Name = "Password Reset Requested")]
public record PasswordResetRequested(User User, Token Token) : IDomainEvent;

[Display(Name = "Password Reset Succeeded")]
public record PasswordResetSucceeded(User User ) : IDomainEvent;
