/*
 * Defines immutable domain event records for account registration, invitation and verification,
 * and for assigning training, assessments and learning paths. Each implements IDomainEvent and
 * carries a DataAnnotations Display name as its human-readable label.
 */
using System.ComponentModel.DataAnnotations;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;

namespace elralin.Domain.Entities.UserAggregate.Events.RegisterAccountEvents;


[Display(Name = "User Assigned Training")]
public record AssignedTrainingToUser(AssignedTraining AssignedTraining) : IDomainEvent;

[Display(Name = "Assessment Assigned to User")]
public record AssignedKnowledgeAssessmentEvent(AssignedAssessment assignedAssessment, Guid assignedById)
: IDomainEvent;
 

/// <summary>
/// Carries both the assigner's and the assignee's ids alongside the learning path itself.
/// </summary>
[Display(Name = "User Assigned LearningPath")]
public record AssignLearningPath(LearningPath learningPath, Guid assignedById, Guid AssignedToId)
: IDomainEvent;

/// <summary>
/// Pairs the completed training with a Token.
/// </summary>
[Display(Name = "Training Completed")]
public record TrainingCompleted(AssignedTraining trainingCOmpleted, Token token) : IDomainEvent;

[Display(Name = "User Invited")]
public record UserInvited(User User, Token Token) : IDomainEvent;

[Display(Name = "User Registered")]
public record UserRegistered(User User) : IDomainEvent;

[Display(Name = "User Verification Email Sent")]
public record UserVerificationEmailSent(User User, Token Token) : IDomainEvent;
