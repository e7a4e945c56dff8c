namespace elralin.Shared.Abstractions;

/// <summary>
/// Marks a repository.
/// </summary>
public interface IRepository;
