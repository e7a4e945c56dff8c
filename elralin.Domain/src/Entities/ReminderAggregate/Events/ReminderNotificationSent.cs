/*
 * Immutable domain event carrying the reminder's ID, target entity, recipient and message details
 * once a notification goes out.
 */
using elralin.Domain.Interfaces;
using elralin.Shared.Enums.Training;
using System;

namespace elralin.Domain.Entities.ReminderAggregate.Events;

/// <summary>
/// TrainingCategory may be omitted and then stays null, and as a record, two events with equal
/// values compare equal.
/// </summary>
public record ReminderNotificationSent(
    Guid ReminderId,
    Guid EntityId,
    string EntityName,
    string EntityType,
    string UserEmail,
    string UserName,
    string ReminderMessage,
    TrainingCategoryEnum? TrainingCategory = null
) : IDomainEvent;
