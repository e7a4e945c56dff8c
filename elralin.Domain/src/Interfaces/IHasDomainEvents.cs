/*
 * Exposes collected domain events as read-only and gives a way to clear them.
 */
namespace elralin.Domain.Interfaces;
public interface IHasDomainEvents
{
    IReadOnlyList<IDomainEvent> DomainEvents { get; }
    void ClearDomainEvents();
}
