/*
 * A profile domain event that carries the User, with a readable Display label.
 */
using System.ComponentModel.DataAnnotations;
using elralin.Domain.Interfaces;

namespace elralin.Domain.Entities.UserAggregate.Events.ProfileEvents;

[Display(Name = "Password Changed")]
public record PasswordChanged(User User) : IDomainEvent;
