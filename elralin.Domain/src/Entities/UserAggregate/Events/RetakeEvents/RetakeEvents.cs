/*
 * Domain events reporting whether a retake request for a named training was accepted or declined.
 */
using System.ComponentModel.DataAnnotations;
using elralin.Domain.Interfaces;

namespace elralin.Domain.Entities.UserAggregate.Events.RetakeEvents;

/// <summary>
/// Token defaults to null, so either retake event can be raised without one.
/// </summary>
[Display(Name = "Retake Request Accepted")]
public record RetakeRequestAccept(User User, string trainingTitle, Token Token = null) : IDomainEvent;


[Display(Name = "Retake Request Declined")]
public record RetakeRequestDeclined(User User, string trainingTitle, Token Token = null) : IDomainEvent;
