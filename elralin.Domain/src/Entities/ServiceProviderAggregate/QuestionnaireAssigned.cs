/*
 * Domain event that carries an AssignedQuestionnaire together with an Email and SpId.
 */
using MediatR;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Domain.Interfaces;

namespace elralin.Domain.Entities.ServiceProviderAggregate;

public record QuestionnaireAssigned(AssignedQuestionnaire Assigned,string Email, Guid SpId) : IDomainEvent;
