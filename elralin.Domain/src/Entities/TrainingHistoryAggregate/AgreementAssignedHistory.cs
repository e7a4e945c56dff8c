/*
 * Record tying an agreement id to an email address, with the id of its source assignment and its
 * creation and update times.
 */
using elralin.Shared.Abstractions;
using System.Text.Json.Serialization;

namespace elralin.Domain.Entities.TrainingHistoryAggregate;
public class AgreementAssignedHistory : BaseEntity, IAggregateRoot, IAuditableEntity
{
    public Guid SourceAgreementAssignedId { get; set; }
    public Guid AgreementId { get; set; }
    public string Email { get; set; }

    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
