namespace elralin.Shared.Abstractions;

/// <summary>
/// Marks the entity that a repository loads and saves as a whole.
/// </summary>
public interface IAggregateRoot;
