/*
 * Immutable domain event record pairing a user with a training title and an optional token that
 * defaults to null.
 */
using MediatR;
using elralin.Domain.Interfaces;

namespace elralin.Domain.Entities.UserAggregate.Events.RetakeEvents;

public record RetakeRequest(User User, string trainingTitle, Token? Token = null): IDomainEvent;
