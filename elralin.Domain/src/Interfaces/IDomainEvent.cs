using MediatR;

namespace elralin.Domain.Interfaces;

/// <summary>
/// Something that happened to an entity; published through MediatR after the entity is saved.
/// </summary>
public interface IDomainEvent : INotification;
