/*
 * Events raised about a user's account, each carrying the User and a readable Display label.
 */
using System.ComponentModel.DataAnnotations;
using elralin.Domain.Interfaces;

namespace elralin.Domain.Entities.UserAggregate.Events.LoginEvents;

[Display(Name = "Account Locked")]
public record AccountLocked(User User) : IDomainEvent;

[Display(Name = "Account Verified")]
public record AccountVerified(User User) : IDomainEvent;
