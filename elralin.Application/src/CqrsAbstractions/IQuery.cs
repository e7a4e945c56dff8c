namespace elralin.Application.CqrsAbstractions;

/// <summary>
/// Marks a read request with the type of what it answers.
/// </summary>
public interface IQuery<TResponse>;
