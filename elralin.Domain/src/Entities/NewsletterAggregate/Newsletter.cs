/*
 * Links a newsletter row to a user through UserId, with audit timestamps; the entity declares no
 * other fields of its own.
 */
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.NewsletterAggregate;

public class Newsletter : BaseEntity, IAggregateRoot, IAuditableEntity
{
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }

    //Foreign Keys
    public Guid UserId { get; set; }
    //Navigation Properties
    public User User { get; set; }
}
