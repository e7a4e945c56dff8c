/*
 * Base for every entity: it assigns a new Guid id at construction, carries a soft-delete flag, and
 * holds domain events in a private list that callers read through a read-only wrapper until they
 * clear it.
 */
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities;

public abstract class BaseEntity : IEntityKey<Guid>, IHasDomainEvents
{

    public Guid Id { get; private init; } = Guid.NewGuid();
    public IReadOnlyList<IDomainEvent> DomainEvents => _domainEvents.AsReadOnly();
    
    public void AddDomainEvent(IDomainEvent domainEvent) => _domainEvents.Add(domainEvent);

    public void ClearDomainEvents() => _domainEvents.Clear();

    public bool IsDeleted { get; set; }

    private readonly List<IDomainEvent> _domainEvents = new List<IDomainEvent>();
    
    protected BaseEntity() { }
    
}
