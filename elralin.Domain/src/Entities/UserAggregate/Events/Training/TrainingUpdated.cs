/*
 * Domain event record carrying one AssignedTraining; record equality compares that single value.
 */
using MediatR;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Interfaces;

namespace elralin.Domain.Entities.UserAggregate.Events.Training;

public record TrainingUpdated(AssignedTraining AssignedTraining): IDomainEvent;
